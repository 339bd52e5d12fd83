// Stand-in for Soomla.Store (billing, not rebuilt): a real currency balance saved in store.txt; real-money purchases never complete.
using System;
using System.Collections.Generic;
using System.IO;

namespace Soomla.Store {
public static class SoomlaStore {
	public static void Initialize(IStoreAssets storeAssets) {
		StoreInventory.initialize(storeAssets);
	}
}

public static class StoreEvents {
	public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
	public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
	public static Action<PurchasableVirtualItem> OnItemPurchaseStarted;
	public static Action<PurchasableVirtualItem, string> OnItemPurchased;
}

public static class StoreInventory {
	const string FILE = "store.txt";

	static Dictionary<string, VirtualCurrency> _currencies = new Dictionary<string, VirtualCurrency>();
	static Dictionary<string, PurchasableVirtualItem> _items = new Dictionary<string, PurchasableVirtualItem>();
	static Dictionary<string, int> _balances = new Dictionary<string, int>();

	// No market is reached: a pack sold for real money is answered as cancelled and gives nothing.
	public static void BuyItem(string itemId) {
		PurchasableVirtualItem item;
		// An unknown item id returns here without a word or an event, while Soomla's
		// StoreInventory throws VirtualItemNotFoundException for it.
		if (!_items.TryGetValue(itemId, out item)) {
			return;
		}
		if (StoreEvents.OnItemPurchaseStarted != null) {
			StoreEvents.OnItemPurchaseStarted(item);
		}
		Console.WriteLine("[store] purchase cancelled {0}", itemId);
		if (StoreEvents.OnMarketPurchaseCancelled != null) {
			StoreEvents.OnMarketPurchaseCancelled(item);
		}
	}

	public static void TakeItem(string itemId, int amount) {
		change(itemId, -amount);
	}

	public static void GiveItem(string itemId, int amount) {
		change(itemId, amount);
	}

	internal static int balanceOf(string itemId) {
		int balance;
		_balances.TryGetValue(itemId, out balance);
		return balance;
	}

	/// <summary>
	/// Only currencies and currency packs are registered; the version, goods and categories of the
	/// assets are never read, whereas Soomla keeps every item the assets give.
	/// </summary>
	internal static void initialize(IStoreAssets storeAssets) {
		_currencies.Clear();
		_items.Clear();
		_balances.Clear();
		foreach (VirtualCurrency currency in storeAssets.GetCurrencies()) {
			_currencies[currency.itemId] = currency;
		}
		foreach (VirtualCurrencyPack pack in storeAssets.GetCurrencyPacks()) {
			_items[pack.itemId] = pack;
		}
		string file = filePath();
		if (!File.Exists(file)) {
			return;
		}
		foreach (string line in File.ReadAllLines(file)) {
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			int balance;
			if (words.Length == 2 && int.TryParse(words[1], out balance)) {
				_balances[words[0]] = balance;
			}
		}
	}

	static void change(string itemId, int amount) {
		int balance = balanceOf(itemId) + amount;
		_balances[itemId] = balance;
		save();
		VirtualCurrency currency;
		if (_currencies.TryGetValue(itemId, out currency) && StoreEvents.OnCurrencyBalanceChanged != null) {
			StoreEvents.OnCurrencyBalanceChanged(currency, balance, amount);
		}
	}

	static void save() {
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, int> pair in _balances) {
			lines.Add(pair.Key + " " + pair.Value);
		}
		string file = filePath();
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
		File.WriteAllLines(file, lines);
	}

	static string filePath() {
		return Path.Combine(UnityEngine.Application.persistentDataPath, FILE);
	}
}
}
