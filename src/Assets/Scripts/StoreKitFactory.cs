/// <summary>
/// Returns a new Soomla-backed StoreKitSoomla on every call.
/// </summary>
public class StoreKitFactory {
    public static StoreKit BuildStoreKit() {	
		StoreKit result = new StoreKitSoomla();
		return result;
	}
}
