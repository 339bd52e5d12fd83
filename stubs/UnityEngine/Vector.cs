// Stand-in for UnityEngine (not the real engine): Vector2 and Vector3 value types with real arithmetic.
using System;

namespace UnityEngine {
public struct Vector2 {
	// Positions moved step by step toward a target must compare equal to it, so == allows a small distance.
	const float EQUAL_DISTANCE = 1e-3f;

	public float x;
	public float y;

	public Vector2(float x, float y) {
		this.x = x;
		this.y = y;
	}

	public static Vector2 zero {
		get { return new Vector2(0, 0); }
	}

	public static float Distance(Vector2 a, Vector2 b) {
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		return (float)Math.Sqrt(dx * dx + dy * dy);
	}

	public static Vector2 operator +(Vector2 a, Vector2 b) {
		return new Vector2(a.x + b.x, a.y + b.y);
	}

	public static Vector2 operator -(Vector2 a, Vector2 b) {
		return new Vector2(a.x - b.x, a.y - b.y);
	}

	public static Vector2 operator -(Vector2 a) {
		return new Vector2(-a.x, -a.y);
	}

	public static Vector2 operator *(Vector2 a, float d) {
		return new Vector2(a.x * d, a.y * d);
	}

	public static Vector2 operator *(float d, Vector2 a) {
		return new Vector2(a.x * d, a.y * d);
	}

	public static Vector2 operator /(Vector2 a, float d) {
		return new Vector2(a.x / d, a.y / d);
	}

	public static bool operator ==(Vector2 a, Vector2 b) {
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		return dx * dx + dy * dy < EQUAL_DISTANCE * EQUAL_DISTANCE;
	}

	public static bool operator !=(Vector2 a, Vector2 b) {
		return !(a == b);
	}
}

public struct Vector3 {
	public float x;
	public float y;
	public float z;

	public Vector3(float x, float y, float z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero {
		get { return new Vector3(0, 0, 0); }
	}
}
}
