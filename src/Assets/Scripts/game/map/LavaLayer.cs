using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BBGamelib;

using game.model;

namespace game.map
{
	/// <summary>
	/// Shows a pooled animated sprite on every cell whose flag is 0xf while that cell is in the
	/// visible window. showView walks the window plus a margin, recycles sprites outside the
	/// window, and takes sprites for uncovered cells. The factories choose the movie shared by all
	/// sprites. Taken sprites start their own delayed replay loop, and recycled ones are only
	/// hidden.
	/// </summary>
	public class LavaLayer : MapLayer
	{
		protected byte[][] _flags;
		protected List<LavaSprite> _tileCaches;
		/// <summary>
		/// Rows are allocated lazily in showView. A cell holds a sprite only while it is inside the
		/// window.
		/// </summary>
		protected LavaSprite[][] _tiles;
		private string _sptFlash;
		private string _sptMc;
		
		private LavaLayer (byte[][] flags,string sptFlash,string sptMc)
		{
			_flags = flags;
			_tileCaches = new List<LavaSprite>();
			_tiles = new LavaSprite[flags.Length][];
			_sptFlash = sptFlash;
			_sptMc = sptMc;
			
			Vector2 size = MapUtils.GridToPixels(flags.Length,flags[0].Length);
			contentSize = size;
			cascadeColorEnabled = true;
		}

		public static LavaLayer Lava (byte[][] flags)
		{
			return new LavaLayer(flags,Flash.WAVE_FIRE,"ROCKA");
		}

		public static LavaLayer Desert (byte[][] flags)
		{
			return new LavaLayer(flags,Flash.WAVE_DESERT,"SNOW");
		}
		
		public override void showView (Rect window)
		{
			Grid min = pixelsToGrid(window.min);
			Grid max = pixelsToGrid(window.max);
			
			// The scan reaches three cells past the window so sprites just left behind are found
			// and recycled. Only the exact window, with its lower row from fixMinRow, keeps
			// sprites.
			int minRow = Math.Max(min.row - 3,0);
			int maxRow = Math.Min(max.row + 3,_flags.Length - 1);
			int minCol = Math.Max(min.col - 3,0);
			int maxCol = Math.Min(max.col + 3,_flags[0].Length - 1);
			
			int realMinRow = fixMinRow(min);
			
			for (int row = minRow; row <= maxRow; row++) {
				if(_tiles[row] == null){
					_tiles[row] = new LavaSprite[_flags[0].Length];
				}
				for (int col = minCol; col <= maxCol; col++) {
					LavaSprite tile = _tiles[row][col];
					byte flag = _flags[row][col];
					
					if(row < realMinRow || row > max.row || col < min.col || col > max.col){
						if(tile != null){
							_tiles[row][col] = null;
							recycleTileSprite(tile);
						}
						continue;
					}
					
					// Only fully set cells (0xf) get a sprite. Other cells inside the window are
					// left empty.
					if(tile == null && flag == 0xf){
						tile = takeTileSprite();
						tile.nameInHierarchy = string.Format("{0:00}, {1:00}",col,row);
						tile.position = getTilePosition(row,col);
						_tiles[row][col] = tile;
					}
				}
			}
		}

		protected virtual Vector2 getTilePosition(int row,int col){
			Vector2 tileSize = MapUtils.TileSize;
			Vector2 pos = MapUtils.GridToPixels(row,col) + tileSize * 0.5f;
			return pos;
		}
		
		private Grid pixelsToGrid(Vector2 pos){
			return MapUtils.PixelsToGrid(pos);
		}

		/// <summary>
		/// A subclass can override this to move the lower row bound of the kept area. Here it is
		/// the window's own row.
		/// </summary>
		protected virtual int fixMinRow(Grid min){
			return min.row;
		}
		
		/// <summary>
		/// Takes the oldest recycled sprite before creating a new one. New sprites are added as
		/// children once, and every taken sprite starts its delayed play loop.
		/// </summary>
		private LavaSprite takeTileSprite(){
			LavaSprite spt;
			if(!_tileCaches.Any()){
				spt = new LavaSprite(_sptFlash,_sptMc);
				addChild(spt);
			}else{
				spt = _tileCaches[0];
				_tileCaches.RemoveAt(0);
			}
			
			spt.playWithDelay();
			return spt;
		}
		
		/// <summary>
		/// Recycled sprites stay children of the layer and are only hidden until taken again.
		/// </summary>
		private void recycleTileSprite(LavaSprite spt){
			_tileCaches.Add(spt);
			spt.hide();
		}
	}
}
