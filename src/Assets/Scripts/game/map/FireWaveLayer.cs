/*
 * Runs a grid of looping wave movies over the visible tiles, with random start delays and random
 * hiding. The three factories choose the movie, the delay and visibility seeds, and the tile size.
 * showView recycles tiles that have left the window and starts a movie on each newly visible water
 * tile. Each movie plays once, then its end callback queues a replay after a new random delay, so
 * tiles keep cycling.
 */
using System;

using UnityEngine;

using BBGamelib;

namespace game.map
{
	public class FireWaveLayer : WaveLayer
	{
		/// <summary>
		/// The random delay multiplier is drawn from 1 up to but not including _delaySeed.
		/// </summary>
		private int _delaySeed;
		private int _visibleSeed;
		
		protected FireWaveLayer (MapLogic map,Vector2 randomRange,string flash,string mc,int delaySeed,int visibleSeed,float waveWidth,float waveHeight)
			:base(map,randomRange,flash,mc,waveWidth,waveHeight)
		{
			_delaySeed = delaySeed;
			_visibleSeed = visibleSeed;
		}
		
		public static FireWaveLayer FireCave(MapLogic map)
		{
			return new FireWaveLayer(map,new Vector2(60f,70f),Flash.WAVE_CAVE,"ROCKA",20,20,450f,DEFAULT_WAVE_HEIGHT);
		}
		
		public static FireWaveLayer FireWave(MapLogic map)
		{
			return new FireWaveLayer(map,new Vector2(60f,70f),Flash.WAVE_FIRE,"ROCKA",20,20,DEFAULT_WAVE_WIDTH,DEFAULT_WAVE_HEIGHT);
		}

		public static FireWaveLayer FireAir(MapLogic map)
		{
			return new FireWaveLayer(map,new Vector2(60f,70f),Flash.WAVE_FIRE,"QI",50,20,DEFAULT_WAVE_WIDTH,350f);
		}

		public override void showView (Rect rect)
		{
			float minX = rect.xMin - _offset.x;
			float minY = rect.yMin - _offset.y;
			float maxX = rect.xMax - _offset.x;
			float maxY = rect.yMax - _offset.y;
			
			// The window is shifted by _offset and divided by the tile size to get the visible
			// tile range. The scan reaches four tiles further so tiles just left behind are found
			// and recycled.
			int startRow = Mathf.FloorToInt(minY / _tileSize.y);
			int startCol = Mathf.FloorToInt(minX / _tileSize.x);
			int endRow = Mathf.FloorToInt(maxY / _tileSize.y);
			int endCol = Mathf.FloorToInt(maxX / _tileSize.x);
			
			int minRow = Math.Max(startRow - 4,0);
			int maxRow = Math.Min(endRow + 4,_waves.Length - 1);
			int minCol = Math.Max(startCol - 4,0);
			int maxCol = Math.Min(endCol + 4,_waves[0].Length - 1);
			int index = 0;
			for (int row = minRow; row <= maxRow; row++) {
				for (int col = minCol; col <= maxCol; col++) {
					BBFlashMovie tile = _waves[row][col];
					
					if(row < startRow || row > endRow || col < startCol || col > endCol){
						if(tile != null){
							_waves[row][col] = null;
							recycleTileSprite(tile);
						}
						continue;
					}
					
					Vector2 pos = getTilePosition(row,col);
					bool landed = isOnLanded(pos);
					// Tiles whose centre lies on land get no movie.
					if(landed) continue;
					
					if(tile == null){
						tile = takeTileSprite();
						tile.view.nameInHierarchy = string.Format("{0:00}, {1:00}",row,col);
						_waves[row][col] = tile;

						// index rises with each new tile in this pass, so a batch appears
						// staggered. For example, the third new tile (index 2) with a roll of 5
						// waits 0.1 * (2 + 5) = 0.7.
						float delay = 0.1f * (index++ + UnityEngine.Random.Range(1,_delaySeed));
						playTile(tile,row,col,delay);
					}
				}		
			}
		}
		
		/// <summary>
		/// Runs a delay action on the tile's view, then calls the virtual playTile for the same
		/// cell.
		/// </summary>
		private void playTile (BBFlashMovie tile,int row,int col,float delay)
		{
			CCDelayTime delayAction = new CCDelayTime(delay);
			CCCallFunc playAction = new CCCallFunc(tile,()=>{playTile(tile,row,col);});
			tile.view.runAction(CCSequence.Actions(delayAction,playAction));
		}
		
		protected virtual void playTile(BBFlashMovie tile,int row,int col)
		{
			// Each play rerolls visibility: a roll of _visibleSeed or more shows the tile, so with
			// 20 about 80 of 100 plays are visible. The end callback queues the next play after
			// 0.05 times a fresh roll.
			tile.view.visible = UnityEngine.Random.Range(0,100) >= _visibleSeed;
			tile.view.position = getTilePosition(row,col);
			tile.loop = false;
			tile.play(a=>{
				float delay = 0.05f * UnityEngine.Random.Range(1,_delaySeed);
				playTile(tile,row,col,delay);
			});
		}
	}
}
