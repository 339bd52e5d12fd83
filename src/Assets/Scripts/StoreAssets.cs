/*
 * Defines the store catalogue given to Soomla: one diamond currency and seven currency packs, with
 * no goods and no categories. Each pack is built from one index into StoreKitProduct's DIAMONDS
 * and PRICES tables, so the diamond amount, the price and the market product ID of a pack all come
 * from the same row. PackIndexToId turns a pack index back into that product ID.
 */
using Soomla.Store;

public class StoreAssets : IStoreAssets {
	public static VirtualCurrency CURRENCY = new VirtualCurrency("Diamond", "Diamond", CURRENTCY_ID);
	/// <summary>
	/// As a const, this is already available to the CURRENCY initializer above, even though it is
	/// declared later.
	/// </summary>
	public const string CURRENTCY_ID = "diamond";

	//virtual currency pack
	public static VirtualCurrencyPack DIAMONDS_10 = BuildCurrencyPack(0);
	public static VirtualCurrencyPack DIAMONDS_50 = BuildCurrencyPack(1);
	public static VirtualCurrencyPack DIAMONDS_110 = BuildCurrencyPack(2);
	public static VirtualCurrencyPack DIAMONDS_165 = BuildCurrencyPack(3);
	public static VirtualCurrencyPack DIAMONDS_230 = BuildCurrencyPack(4);
	public static VirtualCurrencyPack DIAMONDS_300 = BuildCurrencyPack(5);
	public static VirtualCurrencyPack DIAMONDS_500 = BuildCurrencyPack(6);
		
	public int GetVersion()
    {
        return 0;
    }
    public VirtualCurrency[] GetCurrencies()
    {
        return new VirtualCurrency[]{CURRENCY};
    }
    public VirtualGood[] GetGoods()
    {
        return new VirtualGood[]{};
    }
    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
		return new VirtualCurrencyPack[]{
			DIAMONDS_10, DIAMONDS_50, DIAMONDS_110,
				DIAMONDS_165, DIAMONDS_230, DIAMONDS_300, DIAMONDS_500};
    }
    public VirtualCategory[] GetCategories()
    {
		return new VirtualCategory[]{};
    }

	static VirtualCurrencyPack BuildCurrencyPack(int pack)
	{
		// Index 2 gives 110 diamonds at 9.99, the name "110 Diamonds" and the ID "diamonds_110".
		// An index outside 0 to 6 throws.
		int diamond = StoreKitProduct.DIAMONDS[pack];
		float price = StoreKitProduct.PRICES[pack];

		string name = string.Format("{0} Diamonds", diamond);
		string productId = PackIndexToId(pack);
		
		var result = new VirtualCurrencyPack(name, name, productId, 
		                                       diamond, CURRENTCY_ID, 
		                                       new PurchaseWithMarket(productId, price));
		return result;
	}

	/// <summary>
	/// The ID depends only on the diamond count, so buy gets back exactly the ID that
	/// BuildCurrencyPack registered for the same index.
	/// </summary>
	public static string PackIndexToId(int pack) {
		int diamond = StoreKitProduct.DIAMONDS[pack];

		string productId = string.Format("diamonds_{0}", diamond);
		return productId;
	}
}
