/// <summary>
/// Change bundleVersion when a release should reset those flags in older saves.
/// </summary>
public static class BundleInfo {
	// the version stamped into saves; a save of another version resets the SNS and rate flags
	public const string bundleVersion = "1.0";
}
