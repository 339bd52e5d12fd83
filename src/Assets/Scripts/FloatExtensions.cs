/*
 * Extension-method forms of FloatUtils.Big and FloatUtils.Small for float values.
 */
using BBGamelib;

public static class FloatExtensions {
	public static bool Big(this float a, float b) {
		return FloatUtils.Big(a, b);
	}

	public static bool Small(this float a, float b) {
		return FloatUtils.Small(a, b);
	}
}
