/*
 * Builds the battlefield ground from a screen-filling grid of base tiles. Randomly placed overlay
 * tiles go on top, each sprite chosen by a corner bitmask.
 */
using System;
using BBGamelib;
using game.model;
using UnityEngine;

namespace game.battle
{
	public class LandLayer : CCNodeRGBA
	{
		public LandLayer(Theme theme)
		{
			this.cascadeColorEnabled = true;
			
			var winSize = CCDirector.sharedDirector.winSize;
			var TileSize = MapUtils.TileSize;
			var hTileSize = TileSize*0.5f;
			int rows = Mathf.CeilToInt(winSize.y / TileSize.y);
			int cols = Mathf.CeilToInt(winSize.x / TileSize.x);
			contentSize = MapUtils.GridToPixels(rows, cols);
			anchorPoint = new Vector2(0.5f, 0.5f);
			
			for ( int i = 0; i < rows; ++i ) {
				for ( int j = 0; j < cols; ++j ) {
					var t = new CCSprite(string.Format("land_15.png", 0));
					t.position = MapUtils.GridToPixels(i, j) + hTileSize;
					
					addChild(t);
				}
			}
			
			int landRow = rows - 1;
			if ( Resolution.Type == kResolution.k1024x768 ) {
				--landRow;
			}
			
			var landTiles = new byte[landRow][];
			for ( int i = landTiles.Length-1; i >= 0; --i ) {
				landTiles[i] = new byte[cols];
			}

			// Each cell has a 40% chance (r of 60..99) to start a 2x2 patch. Its four cells each
			// receive one distinct bit: 1, 2, 4 or 8.
			for ( int i = 0; i < landRow-1; ++i ) {
				for ( int j = 0; j < cols-1; ++j ) {
					var r = UnityEngine.Random.Range(0,100);
					if ( r >= 60 ) {
						landTiles[i][j] += 1;
						landTiles[i][j+1] += 2;
						landTiles[(i+1)][j] += 4;
						landTiles[(i+1)][j+1] += 8;
					}
				}
			}
			for ( int i = 0; i < landTiles.Length; ++i ) {
				for ( int j = 0; j < landTiles[i].Length; ++j ) {
					var types = landTiles[i][j];
					if ( types != 0 ) {
						// A cell gets each bit from at most one patch, so the mask runs 1..15. For
						// example, patches starting at the cell itself and at the cell to its left
						// give 1+2 = 3, which selects landB_03.png. The sprite is slightly
						// enlarged to hide seams.
						var t = new CCSprite(string.Format("landB_{0:00}.png", landTiles[i][j]));
						t.position = MapUtils.GridToPixels(i, j) + hTileSize;
						t.scale = 1.02f;
						
						addChild(t, 1);
					}
				}
			}
		}
		
		
	};
}
