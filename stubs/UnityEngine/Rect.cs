// Stand-in for UnityEngine (not the real engine): Rect with real edge arithmetic.
using System;

namespace UnityEngine {
/// <summary>
/// Stores a corner and a signed size, from which every edge property is derived.
/// </summary>
public struct Rect {
	float _x;
	float _y;
	float _width;
	float _height;

	public Rect(float x, float y, float width, float height) {
		_x = x;
		_y = y;
		_width = width;
		_height = height;
	}

	public Vector2 position {
		get { return new Vector2(_x, _y); }
		set { _x = value.x; _y = value.y; }
	}

	public Vector2 size {
		get { return new Vector2(_width, _height); }
		set { _width = value.x; _height = value.y; }
	}

	public Vector2 center {
		get { return new Vector2(_x + _width / 2, _y + _height / 2); }
		set { _x = value.x - _width / 2; _y = value.y - _height / 2; }
	}

	public float xMin {
		get { return _x; }
		set { float oldMax = xMax; _x = value; _width = oldMax - value; }
	}

	public float yMin {
		get { return _y; }
		set { float oldMax = yMax; _y = value; _height = oldMax - value; }
	}

	public float xMax {
		get { return _x + _width; }
		set { _width = value - _x; }
	}

	public float yMax {
		get { return _y + _height; }
		set { _height = value - _y; }
	}

	public Vector2 min {
		get { return new Vector2(xMin, yMin); }
		set { xMin = value.x; yMin = value.y; }
	}

	public Vector2 max {
		get { return new Vector2(xMax, yMax); }
		set { xMax = value.x; yMax = value.y; }
	}

	// A rect with a negative width or height (a mirrored one) still contains the points between its edges.
	public bool Contains(Vector2 point) {
		// Unity's Contains(Vector2) does not swap reversed edges; only its allowInverse overload
		// does.
		float left = Math.Min(xMin, xMax);
		float right = Math.Max(xMin, xMax);
		float bottom = Math.Min(yMin, yMax);
		float top = Math.Max(yMin, yMax);
		return point.x >= left && point.x < right && point.y >= bottom && point.y < top;
	}
}
}
