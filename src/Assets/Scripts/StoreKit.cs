/*
 * Holds the pack tables that the store code shares, and the StoreKit interface that store back
 * ends implement.
 */
using UnityEngine;

using BBGamelib;

public struct StoreKitProduct {
	public const int GOLD_PER_DIAMON = 100;
	public const int PACK_NUM = 7;

	/// <summary>
	/// These two arrays run in parallel, with PACK_NUM entries each, and index i in one belongs
	/// with index i in the other.
	/// </summary>
	public readonly static int[] DIAMONDS = {10,50,110,165,230,300,500};
	public readonly static float[] PRICES = {0.99f, 4.99f, 9.99f, 14.99f, 19.99f, 20.99f, 39.99f};

	public int pack;
	public int diamond;
	public float price;

	public StoreKitProduct(int pack) {
		this.pack = pack;
		diamond = DIAMONDS[pack];
		price = PRICES[pack];
	}
}

public interface StoreKit {
	void init();
	void buy(int pack);
	int getDiamondsNum();
	void setDiamonds(int num);
}
