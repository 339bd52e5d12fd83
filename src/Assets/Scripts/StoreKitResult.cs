/// <summary>
/// Bundles a pack index with an error message and arbitrary data.
/// </summary>
public class StoreKitResult {
	public int pack;
	public string error;
	public object data;
}
