// Stand-in for UnityEngine (not the real engine): Mathf and a repeatable Random.
using System;

namespace UnityEngine {
public static class Mathf {
	public static float Abs(float f) {
		return Math.Abs(f);
	}

	public static int Abs(int value) {
		return Math.Abs(value);
	}

	public static float Acos(float f) {
		return (float)Math.Acos(f);
	}

	public static float Asin(float f) {
		return (float)Math.Asin(f);
	}

	public static float Sqrt(float f) {
		return (float)Math.Sqrt(f);
	}

	public static float Pow(float f, float p) {
		return (float)Math.Pow(f, p);
	}

	// Zero counts as positive; the only caller zeroes that axis itself.
	public static float Sign(float f) {
		return f >= 0 ? 1f : -1f;
	}

	public static int CeilToInt(float f) {
		return (int)Math.Ceiling(f);
	}

	public static int FloorToInt(float f) {
		return (int)Math.Floor(f);
	}

	public static int RoundToInt(float f) {
		return (int)Math.Round(f);
	}

	public static float Max(float a, float b) {
		return a > b ? a : b;
	}

	public static int Max(int a, int b) {
		return a > b ? a : b;
	}

	public static float Min(float a, float b) {
		return a < b ? a : b;
	}

	public static int Min(int a, int b) {
		return a < b ? a : b;
	}
}

public static class Random {
	// A fixed seed, so that runs are repeatable.
	static System.Random _random = new System.Random(20140801);

	public static int Range(int min, int max) {
		if (max <= min) {
			return min;
		}
		return _random.Next(min, max);
	}

	public static float Range(float min, float max) {
		float t = _random.Next(0, (1 << 24) + 1) / (float)(1 << 24);
		return min + (max - min) * t;
	}
}
}
