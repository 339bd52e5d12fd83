// Stand-in for Soomla.Store (billing, not rebuilt): the store's item types.
using System;

namespace Soomla.Store {
public interface IStoreAssets {
	int GetVersion();
	VirtualCurrency[] GetCurrencies();
	VirtualGood[] GetGoods();
	VirtualCurrencyPack[] GetCurrencyPacks();
	VirtualCategory[] GetCategories();
}

public class VirtualCurrency {
	string _name;
	string _description;
	string _itemId;

	public VirtualCurrency(string name, string description, string itemId) {
		_name = name;
		_description = description;
		_itemId = itemId;
	}

	internal string itemId {
		get { return _itemId; }
	}

	public int GetBalance() {
		return StoreInventory.balanceOf(_itemId);
	}

	public override string ToString() {
		return _itemId;
	}
}

public abstract class PurchaseType {
}

public class PurchaseWithMarket : PurchaseType {
	string _productId;
	double _price;

	public PurchaseWithMarket(string productId, double price) {
		_productId = productId;
		_price = price;
	}
}

public abstract class PurchasableVirtualItem {
	string _name;
	string _description;
	string _itemId;
	PurchaseType _purchaseType;

	protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) {
		_name = name;
		_description = description;
		_itemId = itemId;
		_purchaseType = purchaseType;
	}

	internal string itemId {
		get { return _itemId; }
	}

	internal PurchaseType purchaseType {
		get { return _purchaseType; }
	}

	public override string ToString() {
		return _itemId;
	}
}

public class VirtualCurrencyPack : PurchasableVirtualItem {
	int _currencyAmount;
	string _currencyItemId;

	public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
		: base(name, description, itemId, purchaseType) {
		_currencyAmount = currencyAmount;
		_currencyItemId = currencyItemId;
	}
}

/// <summary>
/// VirtualGood and VirtualCategory have empty bodies here, while Soomla's classes carry an item id
/// and name, and a category also lists the ids of its goods.
/// </summary>
public class VirtualGood {
}

public class VirtualCategory {
}
}
