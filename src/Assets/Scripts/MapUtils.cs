/*
 * Maps grid cells to pixel positions and back for 100×100 tiles, and tints colour-capable nodes
 * grey (off) or white (on).
 */
using UnityEngine;
using BBGamelib;

public static class MapUtils {
	private static readonly Vector2 _TileSize = new Vector2(100, 100);
	private static readonly Color32 GREY = new Color32(150, 150, 150, 255);

	public static Vector2 TileSize {
		get { return _TileSize; }
	}

	public static Vector2 GridToPixels(Grid grid) {
		return GridToPixels(grid.row, grid.col);
	}

	/// <summary>
	/// Returns the tile's corner, with col giving x and row giving y: row 2, col 3 gives (300,
	/// 200).
	/// </summary>
	public static Vector2 GridToPixels(int row, int col) {
		return new Vector2(col * _TileSize.x, row * _TileSize.y);
	}

	/// <summary>
	/// Flooring sends negative coordinates to negative cells: (-1, 50) gives row 0, col -1.
	/// </summary>
	public static Grid PixelsToGrid(Vector2 pixels) {
		int col = Mathf.FloorToInt(pixels.x / _TileSize.x);
		int row = Mathf.FloorToInt(pixels.y / _TileSize.y);
		return new Grid(row, col);
	}

	public static void TurnOff(CCRGBAProtocol node) {
		TurnOff(node, GREY);
	}

	public static void TurnOff(CCRGBAProtocol node, Color32 color) {
		node.color = color;
	}

	public static void TurnOn(CCRGBAProtocol node) {
		node.color = Color.white;
	}
}
