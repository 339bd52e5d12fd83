/*
 * Draws a grid of tile sprites from a byte flag table, creating only the tiles near the visible
 * window and pooling the rest. init must run before showView. showView takes sprites through
 * takeTileSprite and hands off-window ones to recycleTileSprite, which keeps a per-flag pool of
 * hidden sprites still attached to the layer. Subclasses can change tile placement, the lowest
 * shown row and sprite creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BBGamelib;
using UnityEngine;

namespace game.map
{
	///<summary>
	/// Class to Tiled Layer
	///</summary>
	public class TiledLayer : MapLayer
	{
		protected byte[][] _flags;

		protected CCNode[][] _tiles;

		protected string _nameFmt;

		//the cache for each tile
		protected List<CCNode>[] _tileCaches;

		public TiledLayer ()
		{
		}

		/* Properties */
		/* public methods */
		public byte[][] flags {
			get { return _flags;}
		}

		public virtual void init (byte[][] flags, string nameFmt)
		{
			_flags = flags;
			_nameFmt = nameFmt;
			// There is one pool per flag value, so flags must lie in 0..15.
			_tileCaches = new List<CCNode>[16];
			_tiles = new CCNode[flags.Length][];
			var size = MapUtils.GridToPixels (flags.Length, flags [0].Length);
			contentSize = size;
			cascadeColorEnabled = true;
		}

		public override void showView (Rect window)
		{
			var min = pixelsToGrid (window.min);
			var max = pixelsToGrid (window.max);

			// The scan covers a 3-tile margin around the window. For example, window rows 5..8
			// scan rows 2..11.
			int minRow = Math.Max (min.row - 3, 0);
			int maxRow = Math.Min (max.row + 3, _flags.Length - 1);
			int minCol = Math.Max (min.col - 3, 0);
			int maxCol = Math.Min (max.col + 3, _flags [0].Length - 1);

			// Rows below fixedMin are recycled like off-window ones; a subclass can lower it to
			// keep more rows shown.
			int fixedMin = fixMinRow (min);
			//add
			for (int row=minRow; row<=maxRow; row++) {
				if (_tiles [row] == null)
					_tiles [row] = new CCNode[_flags [0].Length];
				for (int col=minCol; col<=maxCol; col++) {
					var spt = _tiles [row] [col];
					byte flag = _flags [row] [col];

					if (row < fixedMin || row > max.row || col < min.col || col > max.col) {
						if (spt != null) {
							//move the sprite into the cache.
							_tiles [row] [col] = null;
							recycleTileSprite (flag, spt);
						}
						continue;
					}

					// Flag 0 means no tile. A pooled sprite keeps its parent, so only a newly
					// created one is added as a child.
					if (spt == null && flag != 0) {
						//add the node to runing context.
						spt = takeTileSprite (flag);
						spt.nameInHierarchy = string.Format ("{0:00}, {1:00}", col, row);
						spt.position = getTilePosition (row, col);
						if (spt.parent == null) {
							addChild (spt);
						}
						_tiles [row] [col] = spt;
					}
				}
			}
		}

		protected virtual Vector2 getTilePosition (int row, int col)
		{
			var tsize = MapUtils.TileSize;
			var pos = MapUtils.GridToPixels (row, col) + tsize * 0.5f;
			return pos;
		}

		protected virtual int fixMinRow (Grid min)
		{
			return min.row;
		}

		protected Grid pixelsToGrid (Vector2 pos)
		{
			return MapUtils.PixelsToGrid (pos);
		}

		private CCNode takeTileSprite (byte flag)
		{
			var caches = _tileCaches [flag];
			CCNode spr;
			if (caches == null || !caches.Any ()) {
				spr = createSprite (flag);
			} else {
				spr = caches [0];
				caches.RemoveAt (0);
				spr.visible = true;
			}
			return spr;
		}

		private void recycleTileSprite (byte flag, CCNode spt)
		{
			var caches = _tileCaches [flag];
			if (caches == null) {
				caches = new List<CCNode> ();
				_tileCaches [flag] = caches;
			} else {
				// Each pool holds at most 10 sprites; extra ones are detached instead.
				int maxCahce = 10;
				if (caches.Count >= maxCahce) {
					spt.removeFromParent ();
					return;
				}
			}

			caches.Add (spt);
			spt.visible = false;
		}

		protected virtual CCNode createSprite (byte flag)
		{
			// _nameFmt receives the flag as {0}, giving one image per flag value.
			var sptName = string.Format (_nameFmt, flag);
			var sptTile = new CCSprite (sptName);
			sptTile.scale = 1.02f;
			return sptTile;
		}
	}
}
