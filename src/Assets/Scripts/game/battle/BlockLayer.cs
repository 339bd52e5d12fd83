/*
 * Lays out decoration sprites from a tile grid. MapGenerator.GenerateBlocks1248 turns the tiles
 * into block codes, and each nonzero code becomes a two-digit padded sprite name, so code 5
 * becomes tree_05.png, placed at that cell's pixel position. Cells with code zero stay empty.
 */
using UnityEngine;
using BBGamelib;
using game.model;

namespace game.battle {
	public class BlockLayer : CCNodeRGBA {

		/// <summary>
		/// This parameterless form only enables color cascading; BlockLayerToSea's constructor runs
		/// it implicitly.
		/// </summary>
		public BlockLayer() {
			cascadeColorEnabled = true;
		}

		public BlockLayer(byte[][] tiles, Theme theme, bool isCityWar) {
			isCityWar = false;
			contentSize = MapUtils.GridToPixels(tiles.Length, tiles[0].Length);
			cascadeColorEnabled = true;
			anchorPoint = new Vector2(0.5f, 0.5f);

			byte[][] blocks = MapGenerator.GenerateBlocks1248(tiles);

			for (int row = 0; row<blocks.Length; row++) {
				for (int col = 0; col<blocks[row].Length; col++) {
					if (col > Mathf.RoundToInt(tiles.Length/2f)+1 && isCityWar) {
						continue;
					}
					byte block = blocks[row][col];
					if (block == 0) continue;

					CCSprite sp = new CCSprite("tree_" + string.Format("{0:00}", block) + ".png");
					sp.position = MapUtils.GridToPixels(row, col);
					addChild(sp);
				}
			}
		}
	}
}
