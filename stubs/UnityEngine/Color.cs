// Stand-in for UnityEngine (not the real engine): Color and Color32 value types.
using System;

namespace UnityEngine {
public struct Color {
	public float r;
	public float g;
	public float b;
	public float a;

	public Color(float r, float g, float b, float a) {
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public static Color red {
		get { return new Color(1, 0, 0, 1); }
	}

	public static Color white {
		get { return new Color(1, 1, 1, 1); }
	}

	public static Color black {
		get { return new Color(0, 0, 0, 1); }
	}

	public static implicit operator Color32(Color c) {
		return new Color32(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a));
	}

	static byte toByte(float f) {
		return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255);
	}
}

public struct Color32 {
	public byte r;
	public byte g;
	public byte b;
	public byte a;

	public Color32(byte r, byte g, byte b, byte a) {
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}
}
}
