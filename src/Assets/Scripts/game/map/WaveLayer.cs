/*
 * Covers the map with looping wave animations laid out on a coarse grid of wave-sized cells,
 * separate from the map tiles. showView activates cells inside the window, skips cells whose whole
 * footprint is land, and releases cells in a 4-cell margin around it. New waves start with a
 * staggered delay at a randomly jittered spot. Released movies fade out before joining
 * _waveCahces, from which takeTileSprite reuses them.
 */
using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using System.Timers;
using BBGamelib;
using UnityEngine;
using System.Linq;

namespace game.map
{
	///<summary>
	/// Class to Wave Layer
	///</summary>
	public class WaveLayer : MapLayer
	{
		protected const float DEFAULT_WAVE_WIDTH = 700f; //moive with
		protected const float DEFAULT_WAVE_HEIGHT = 300f;//movie height

		private MapLogic _map;

		protected List<BBFlashMovie> _waveCahces;
		protected BBFlashMovie[][] _waves;

		/// <summary>
		/// _offset shifts the window before it is mapped to cells; it stays zero here.
		/// </summary>
		protected Vector2 _offset;

		protected Vector2 _tileSize;
		protected Vector2 _randomRange;
		protected string _waveFlash;
		protected string _mcName;

		protected float _waveWidth;
		protected float _waveHeight;

		public WaveLayer (MapLogic mapLogc, Vector2 randomRange, string waveFlash, string mcName,
							float waveWidth = DEFAULT_WAVE_WIDTH, float waveHeight = DEFAULT_WAVE_HEIGHT)
		{
			_map = mapLogc;
			_waveCahces = new List<BBFlashMovie> ();
			_randomRange = randomRange;
			_tileSize = new Vector2 (waveWidth, waveHeight);
			_waveFlash = waveFlash;
			_mcName = mcName;

			var map = mapLogc.model;
			var pixels = MapUtils.GridToPixels (map.rows, map.cols);
			// The grid is rounded up to cover the whole map. A 2000×1000 px map with 700×300 waves
			// gets 3 columns and 4 rows, with a content size of 2100×1200.
			int rows = Mathf.CeilToInt (pixels.y / waveHeight);
			int cols = Mathf.CeilToInt (pixels.x / waveWidth);
			_waves = new BBFlashMovie[rows][];
			for (int i=0; i<rows; i++) {
				_waves [i] = new BBFlashMovie[cols];
			}

			_waveCahces = new List<BBFlashMovie> ();
			var size = new Vector2 (cols * waveWidth, rows * waveHeight);

			_offset = new Vector2 (0, 0);
			nameInHierarchy = "Wave";
			contentSize = size;
			_waveWidth = waveWidth;
			_waveHeight = waveHeight;
		}

		/* Properties */

		/* public methods */
		// ========================================
		// MARK: - Public methods
		// ========================================

		public override void showView (Rect rect)
		{
			float minX = rect.xMin - _offset.x;
			float minY = rect.yMin - _offset.y;
			float maxX = rect.xMax - _offset.x;
			float maxY = rect.yMax - _offset.y;

			// Cells come from floor division by wave size; for example, x 1500 with width 700
			// falls in column 2.
			int minRow = Mathf.FloorToInt (minY / _tileSize.y); 
			int minCol = Mathf.FloorToInt (minX / _tileSize.x);
			int maxRow = Mathf.FloorToInt (maxY / _tileSize.y); 
			int maxCol = Mathf.FloorToInt (maxX / _tileSize.x);

			int minRowCache = Math.Max (minRow - 4, 0);
			int maxRowCache = Math.Min (maxRow + 4, _waves.Length - 1);
			int minColCache = Math.Max (minCol - 4, 0);
			int maxColCache = Math.Min (maxCol + 4, _waves [0].Length - 1);

			int index = 0;


			for (int row = minRowCache; row <= maxRowCache; row++) {
				for (int col = minColCache; col <= maxColCache; col++) {
					var tile = _waves [row] [col];
					// Margin cells outside the window are released. Cells beyond the margin are
					// not visited.
					if (row < minRow || row > maxRow || col < minCol || col > maxCol) {
						if (tile != null) {
							//move the tile into the cache.
							_waves [row] [col] = null;
							recycleTileSprite (tile);
						}
						continue;
					}

					var pos = getTilePosition (row, col);

					// The land test uses the cell's jittered centre.
					bool isOnLand = this.isOnLanded (pos);
					//空岛区域不加载浪花
					if (isOnLand == true) {
						continue;
					}

					if (tile == null) {
						tile = takeTileSprite ();
						tile.view.nameInHierarchy = string.Format ("{0:00}, {1:00}", row, col);
						tile.view.position = getTilePosition (row, col);
						_waves [row] [col] = tile;

						var _row = row;
						var _col = col;
						// index counts waves created in this call, so the nth one starts n × 0.1 s
						// later.
						float delayTime = index++ * 0.1f;

						var delayAction = new CCDelayTime (delayTime);
						var callAction = new CCCallFunc (tile, () => {
							// The play callback draws a new jittered position, so the wave moves
							// to a fresh spot.
							tile.play ((_) => {
								tile.view.position = getTilePosition (_row, _col);
							});
						});
						tile.view.runAction (CCSequence.Actions (delayAction, callAction));
						tile.loop = true;
					}

				}
			}
		}

		protected bool isOnLanded (Vector2 pos)
		{
			// Every map grid cell under a wave-sized box around pos is checked. The result is land
			// only if all of them are land; any water cell makes it false.
			var minX = pos.x - _waveWidth / 2.0f;
			var maxX = pos.x + _waveWidth / 2.0f;

			var miny = pos.y - _waveHeight / 2.0f;
			var maxY = pos.y + _waveHeight / 2.0f;

			var posMin = MapUtils.PixelsToGrid (new Vector2 (minX, miny));
			var posMax = MapUtils.PixelsToGrid (new Vector2 (maxX, maxY));

			bool isOnLand = true;
			for (int row = posMin.row; row <= posMax.row; ++row) {
				for (int col = posMin.col; col <= posMax.col; ++ col) {
					if (!_map.isOnLand (new Grid (row, col))) {
						isOnLand = false;
						break;
					}
				}
			}

			return isOnLand;
		}

		protected Vector2 getTilePosition (int row, int col)
		{
			// The position is the cell centre plus uniform jitter. Row 1, col 2 with 700×300 waves
			// gives (1750, 450) ± _randomRange.
			var pos = new Vector2 (col * _tileSize.x, row * _tileSize.y)
							+ _tileSize * 0.5f
							+ new Vector2 (UnityEngine.Random.Range (-_randomRange.x, _randomRange.x),
											UnityEngine.Random.Range (-_randomRange.y, _randomRange.y));
			
			return pos;
		}

		protected virtual BBFlashMovie takeTileSprite ()
		{
			BBFlashMovie spt;
			if (_waveCahces.Any () == false) {
				spt = createTileSprite ();
			} else {
				spt = _waveCahces [0];
				_waveCahces.RemoveAt (0);
				// A reused movie is rewound and shown; its view is already a child of this layer.
				spt.gotoAndStop (0);//重置 加快显示
				spt.view.visible = true;
			}
			return spt;
		}

		protected virtual BBFlashMovie createTileSprite ()
		{
			//创建浪花 addChild到本Node
			var waveMovie = Flash.GetMovie (_waveFlash, _mcName);
			// Each movie is parented here once; recycling only hides it.
			addChild (waveMovie.view);
			return waveMovie;
		}

		protected virtual void recycleTileSprite (BBFlashMovie spt)
		{
			// The slot is cleared at once, but the movie joins the pool only after the 0.15 s
			// fade, with full opacity restored for its next use.
			spt.view.runAction (CCSequence.Actions (new CCFadeOut (0.15f), new CCCallBlock (() => {
				spt.stop ();
				spt.view.visible = false;
				spt.view.opacity = 255; //恢复到2P的值
				_waveCahces.Add (spt);
			})));
		}
	}
}
