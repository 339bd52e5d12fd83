/*
 * Spawns short one-shot effect movies at random cells of the visible window every few seconds.
 * update adds up time and, once per interval, rolls a chance. It then gathers the cells in the
 * window whose flag is 0xf, leaving out the cell used last time, and places a movie from takeLava
 * on one of them with a small pixel jitter. Movies are pooled: takeLava creates up to MaxLava of
 * them, and onLavaEnd hands finished ones back for reuse. showView only stores the window that
 * update reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BBGamelib;

using game.model;

namespace game.map
{
	public class DesertWaveLayer : MapLayer
	{
		private const float LavaInterval = 3f;
		private const int LavaChanche = 30;
		private const int MaxLava = 8;
		
		private Rect _window;
		private byte[][] _flags;
		private int _lavaCount = 0;
		private List<BBFlashMovie> _lavaCaches;
		/// <summary>
		/// Primed with the interval instead of zero, so the timer starts full rather than empty.
		/// </summary>
		private float _lavaElapsed = LavaInterval;
		/// <summary>
		/// Holds the cell chosen last time. The next scan skips it once and clears it, so the same
		/// cell is not chosen twice in a row while it stays in the window.
		/// </summary>
		private Grid _pridGrid = Grid.NULL_GRID;
		
		public DesertWaveLayer (byte[][] flags)
		{
			_flags = flags;
			_lavaCaches = new List<BBFlashMovie>();
			
			Vector2 size = MapUtils.GridToPixels(flags.Length,flags[0].Length);
			contentSize = size;
			cascadeColorEnabled = true;
			
			// Registers update with the scheduler. Before showView is first called, _window is
			// still the default empty rect.
			scheduleUpdateWithPriority(0);
		}

		public override void showView (Rect window)
		{
			_window = window;
		}
		
		public override void update (float dt)
		{
			_lavaElapsed += dt;
			if(FloatUtils.EB(_lavaElapsed,LavaInterval)){
				_lavaElapsed = 0f;
				// Random.Range with ints excludes the upper bound and yields 0 to 99, so values 0
				// to 30 go on: an attempt is made on 31 of 100 intervals.
				if(UnityEngine.Random.Range(0,100) > LavaChanche) return;
				
				// Window corners are converted to cells and clamped to the flag grid, so a window
				// partly off the map scans only valid cells.
				Grid min = pixelsToGrid(_window.min);
				Grid max = pixelsToGrid(_window.max);
				
				int minRow = Math.Max(min.row,0);
				int maxRow = Math.Min(max.row,_flags.Length - 1);
				int minCol = Math.Max(min.col,0);
				int maxCol = Math.Min(max.col,_flags[0].Length - 1);
				
				List<Grid> avalibles = new List<Grid>();
				int avalibleCount = 0;
				for (int row = minRow; row <= maxRow; row++) {
					for (int col = minCol; col <= maxCol; col++) {
						byte flag = _flags[row][col];
						if(flag == 0xf){
							Grid tmp = new Grid(row,col);
							if(tmp == _pridGrid){
								_pridGrid = Grid.NULL_GRID;
							}else{
								avalibles.Add(new Grid(row,col));
								avalibleCount++;
							}
						}
					}
				}
				
				if(avalibleCount > 0){
					BBFlashMovie lava = takeLava();
					if(lava != null){
						Grid g = avalibles[UnityEngine.Random.Range(0,avalibleCount)];
						_pridGrid = g;
						// The integer overload gives a jitter of -10 to 9 pixels on each axis
						// around the tile centre.
						Vector2 pos = getTilePosition(g.row,g.col) + new Vector2(UnityEngine.Random.Range(-10,10),UnityEngine.Random.Range(-10,10));
						lava.view.position = pos;
					}
				}
			}
		}
		
		/// <summary>
		/// Reuses the oldest finished movie if there is one. Otherwise it creates one, up to
		/// MaxLava, and returns null at the cap so update skips this tick. Every returned movie is
		/// already playing, with onLavaEnd as its end callback.
		/// </summary>
		BBFlashMovie takeLava ()
		{
			if(!_lavaCaches.Any()){
				if(_lavaCount >= MaxLava) return null;
				
				_lavaCount++;
				BBFlashMovie lava = Flash.GetMovie(Flash.WAVE_DESERT,"SNOW");
				lava.loop = false;
				addChild(lava.view,1);
				lava.play(onLavaEnd);
				return lava;
			}else{
				BBFlashMovie lava = _lavaCaches[0];
				_lavaCaches.RemoveAt(0);
				lava.play(onLavaEnd);
				return lava;
			}
		}
		
		/// <summary>
		/// Puts a finished movie back in the pool. Its view stays a child of the layer.
		/// </summary>
		private void onLavaEnd (BBFlashMovie lava)
		{
			_lavaCaches.Add(lava);
		}

		protected Grid pixelsToGrid(Vector2 pos){
			return MapUtils.PixelsToGrid(pos);
		}
		
		protected virtual Vector2 getTilePosition(int row,int col){
			Vector2 tileSize = MapUtils.TileSize;
			Vector2 pos = MapUtils.GridToPixels(row,col) + tileSize * 0.5f;
			return pos;
		}
	}
}
