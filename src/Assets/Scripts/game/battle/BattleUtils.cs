/*
 * Converts between pixels and a grid whose cells are half of MapUtils.TileSize. With 32x32
 * half-tiles, pixel (70, 40) floors to column 2, row 1, and Grid2x2ToPixels(1, 2) returns (64,
 * 32).
 */
using UnityEngine;
namespace game.battle {
	public class BattleUtils {

		static Vector2 _TileSize2x2 = MapUtils.TileSize / 2;
		public static Vector2 TileSize2x2 { get { return _TileSize2x2;} }

		public static Grid PixelsToGrid2x2(Vector2 pixels) {
			int col = Mathf.FloorToInt(pixels.x / _TileSize2x2.x);
			int row = Mathf.FloorToInt(pixels.y / _TileSize2x2.y);
			return new Grid(row, col);
		}

		public static Vector2 Grid2x2ToPixels(int row, int col) {
			return new Vector2(col * _TileSize2x2.x, row * _TileSize2x2.y);
		}
	}
}
