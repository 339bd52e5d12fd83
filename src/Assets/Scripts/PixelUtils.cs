using UnityEngine;

public static class PixelUtils {
	// the engine draws 100 pixels per Unity unit
	public const float PIXELS_PER_UNIT = 100;

	public static Vector2 PointFrom(float x, float y) {
		return new Vector2(x, y);
	}

	/// <summary>
	/// For example, (1.5, 2) units become (150, 200) pixels.
	/// </summary>
	public static Vector2 UnitsToPixels(this Vector2 units) {
		return units * PIXELS_PER_UNIT;
	}
}
