using UnityEngine;

public static class MathUtils {
	public static float Random() {
		float r = UnityEngine.Random.Range(0f, 1f);
		// Range(float, float) may return its max; fold it back so the value stays below 1
		return r >= 1f ? 0f : r;
	}

	// separating-axis test: exact for convex polygons; polygons that only touch do not intersect
	public static bool IsPolygonIntersect(Vector2[] a, Vector2[] b) {
		return !hasSeparatingAxis(a, b) && !hasSeparatingAxis(b, a);
	}

	/// <summary>
	/// Tests each edge normal of polygon as an axis. Zero-length edges from repeated vertices are
	/// skipped. The &lt;= test counts touching as separated.
	/// </summary>
	static bool hasSeparatingAxis(Vector2[] polygon, Vector2[] other) {
		for (int i = 0; i < polygon.Length; i++) {
			Vector2 p1 = polygon[i];
			Vector2 p2 = polygon[(i + 1) % polygon.Length];
			// The normal is not normalized. Both polygons project on the same vector, so the
			// comparison still holds.
			Vector2 axis = new Vector2(p1.y - p2.y, p2.x - p1.x);
			if (axis.x == 0 && axis.y == 0) {
				continue;
			}

			float minA, maxA, minB, maxB;
			project(polygon, axis, out minA, out maxA);
			project(other, axis, out minB, out maxB);

			if (maxA <= minB || maxB <= minA) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Min and max dot products with axis. An empty polygon leaves MaxValue and MinValue.
	/// </summary>
	static void project(Vector2[] polygon, Vector2 axis, out float min, out float max) {
		min = float.MaxValue;
		max = float.MinValue;
		for (int i = 0; i < polygon.Length; i++) {
			float d = polygon[i].x * axis.x + polygon[i].y * axis.y;
			if (d < min) {
				min = d;
			}
			if (d > max) {
				max = d;
			}
		}
	}
}
