/// <summary>
/// Global switches for debug output and for drawing the virtual board, both off by default.
/// </summary>
public static class Config {
	public static bool DEBUG = false;
	public static bool SHOW_VIRTUAL_BOARD = false;
}
