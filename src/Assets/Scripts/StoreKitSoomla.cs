/*
 * Implements StoreKit on top of Soomla. init registers the StoreAssets catalogue and hooks the
 * store events. After that, buying, balance reads and balance overwrites go through Soomla's
 * inventory, keyed by the IDs StoreAssets builds. Balance changes and cancelled purchases are sent
 * on as named NSNotificationCenter notifications, so game code listens there instead of on Soomla.
 */
using UnityEngine;

using BBGamelib;
using Soomla.Store;

public class StoreKitSoomla : StoreKit {

	public StoreKitSoomla() {
	}
    
	public void buy(int pack) {
		string itemId = StoreAssets.PackIndexToId(pack);

		CCDebug.Log("buy:{0}", itemId);
		StoreInventory.BuyItem(itemId);
	}

	public int getDiamondsNum() {
		return StoreAssets.CURRENCY.GetBalance();
	}

	public void setDiamonds(int num) {
		// This takes the whole current balance away and then gives num, so the balance ends at
		// num. Each step may fire its own balance-changed notification.
		int hasNum = getDiamondsNum();

		StoreInventory.TakeItem(StoreAssets.CURRENTCY_ID, hasNum);
		StoreInventory.GiveItem(StoreAssets.CURRENTCY_ID, num);
	}

	public void init() {
		SoomlaStore.Initialize(new StoreAssets());
		       
		// Plain assignment replaces any handler already stored in these StoreEvents fields.
		StoreEvents.OnCurrencyBalanceChanged = OnCurrencyBalanceChanged;
		StoreEvents.OnMarketPurchaseCancelled = onMarketPurchaseCancelled;
		StoreEvents.OnItemPurchaseStarted = OnItemPurchaseStarted;
		StoreEvents.OnItemPurchased = OnItemPurchased;
	}

	void OnCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded) {
		NSNotificationCenter.defaultCenter.postNotification("StoreKit.EVENT_CURRENCY_CHANGED", this);
	}

	void onMarketPurchaseCancelled(PurchasableVirtualItem pvi) {
		CCDebug.Log("StoreKitSoomla:onMarketPurchaseCancelled:{0}", pvi);
		NSNotificationCenter.defaultCenter.postNotification("StoreKit.EVENT_PURCHASE_CANCEL", this);
	}

	void OnItemPurchaseStarted(PurchasableVirtualItem pvi) {
		CCDebug.Log("StoreKitSoomla:OnItemPurchaseStarted:{0}", pvi);
	}

	void OnItemPurchased(PurchasableVirtualItem pvi, string payload) {
		CCDebug.Log("StoreKitSoomla:OnItemPurchased:{0} payload{1}", pvi, payload);
	}
}
