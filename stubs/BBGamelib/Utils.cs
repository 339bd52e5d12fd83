// Stand-in for BBGamelib (not the real engine): small helpers for points, rects, rotation, float comparison, asserts and the log.
using System;
using System.Globalization;
using UnityEngine;

namespace BBGamelib {
public static class ccUtils {
	// A string that is not of the form "{x,y}" gives the zero point.
	public static Vector2 PointFromString(string s) {
		if (s == null)
			return Vector2.zero;
		string[] parts = s.Trim().TrimStart('{').TrimEnd('}').Split(',');
		float x, y;
		if (parts.Length != 2
			|| !float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			|| !float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			return Vector2.zero;
		return new Vector2(x, y);
	}

	public static string PointToString(Vector2 p) {
		return "{" + p.x.ToString(CultureInfo.InvariantCulture) + "," + p.y.ToString(CultureInfo.InvariantCulture) + "}";
	}

	// Rects that only touch at an edge count as intersecting.
	public static bool RectIntersectsRect(Rect a, Rect b) {
		return !(a.xMax < b.xMin || b.xMax < a.xMin || a.yMax < b.yMin || b.yMax < a.yMin);
	}

	public static float CC_RADIANS_TO_DEGREE(float radians) {
		return radians * 180f / (float)Math.PI;
	}

	public static float CC_DEGREES_TO_RADIANS(float degrees) {
		return degrees * (float)Math.PI / 180f;
	}
}

public struct CGAffineTransform {
	private float _a, _b, _c, _d;

	// Counter-clockwise for a positive angle, with y pointing up.
	public static CGAffineTransform MakeRotation(float radians) {
		CGAffineTransform t = new CGAffineTransform();
		float cos = (float)Math.Cos(radians);
		float sin = (float)Math.Sin(radians);
		t._a = cos;
		t._b = sin;
		t._c = -sin;
		t._d = cos;
		return t;
	}

	public static Vector2 CGPointApplyAffineTransform(Vector2 p, CGAffineTransform t) {
		return new Vector2(t._a * p.x + t._c * p.y, t._b * p.x + t._d * p.y);
	}
}

public static class FloatUtils {
	private const float EPSILON = 0.0001f;

	public static bool EQ(float a, float b) {
		return Math.Abs(a - b) <= EPSILON;
	}

	public static bool Small(float a, float b) {
		return a < b - EPSILON;
	}

	public static bool Big(float a, float b) {
		return a > b + EPSILON;
	}

	public static bool EB(float a, float b) {
		return a >= b - EPSILON;
	}

	public static bool ES(float a, float b) {
		return a <= b + EPSILON;
	}
}

public static class NSUtils {
	public static void Assert(bool cond, string fmt, params object[] args) {
		if (!cond)
			Console.Error.WriteLine("Assert failed: " + CCDebug.Format(fmt, args));
	}
}

public static class CCDebug {
	public static void Log(string fmt, params object[] args) {
		Console.Error.WriteLine(Format(fmt, args));
	}

	public static void Error(string fmt, params object[] args) {
		Console.Error.WriteLine("Error: " + Format(fmt, args));
	}

	// A message whose placeholders don't match its arguments is written as it stands.
	internal static string Format(string fmt, object[] args) {
		if (fmt == null)
			return string.Empty;
		if (args == null || args.Length == 0)
			return fmt;
		try {
			return string.Format(fmt, args);
		}
		catch (FormatException) {
			return fmt;
		}
	}
}

}
