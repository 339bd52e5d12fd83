/*
 * Fills a sea-battle block layer. Each nonzero tile gets one of two prop movies, chosen at random
 * and frozen on frame 0. Adding half a tile to the cell corner centres the movie in its cell.
 */
using System;
using UnityEngine;
using BBGamelib;

namespace game.battle {
	public class BlockLayerToSea : BlockLayer {
		public BlockLayerToSea(byte[][] tiles) {
			contentSize = MapUtils.GridToPixels(tiles.Length, tiles[0].Length);
			anchorPoint = new Vector2(0.5f, 0.5f);
			
			for (int row = 0; row<tiles.Length; row++) {
				for (int col = 0; col<tiles[row].Length; col++) {
					byte block = tiles[row][col];
					if (block == 0) continue;

					// The integer Range excludes its upper bound, so t1 is 0 or 1 with equal odds.
					int t1 = UnityEngine.Random.Range(0, 2);
					string mname;
					if (t1 == 0) {
						mname = "tong";
					} else {
						mname = "sabao";
					}
					BBFlashMovie movie = Flash.GetMovie(Flash.SEAWAR, mname);
					movie.gotoAndStop(0);
					movie.view.position = MapUtils.GridToPixels(row, col) + MapUtils.TileSize * 0.5f;
					addChild(movie.view);
				}
			}
		}
	}
}
