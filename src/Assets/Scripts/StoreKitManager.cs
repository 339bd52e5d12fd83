/*
 * Lazily created singleton wrapping the StoreKit that StoreKitFactory builds. init forwards only
 * once, buy logs the pack's diamonds and forwards, and the diamond count is read and written
 * through the wrapped object.
 */
using BBGamelib;

public class StoreKitManager {
	private static StoreKitManager _instance;

	public static StoreKitManager Instance {
		get {
			if (_instance == null) {
				_instance = new StoreKitManager();
			}
			return _instance;
		}
	}

	private StoreKit _storeKit;
	private bool _isInited;

	private StoreKitManager() {
		_storeKit = StoreKitFactory.BuildStoreKit();
		_isInited = false;
	}

	/// <summary>
	/// Repeated calls return at once, so the wrapped init runs at most once.
	/// </summary>
	public void init() {
		if (_isInited) {
			return;
		}
		_isInited = true;
		_storeKit.init();
	}

	public void buy(int pack) {
		CCDebug.Log("StoreKitManager:buy:{0}", StoreKitProduct.DIAMONDS[pack]);
		_storeKit.buy(pack);
	}

	public int getDiamondsNum() {
		return _storeKit.getDiamondsNum();
	}

	public void setDiamonds(int num) {
		_storeKit.setDiamonds(num);
	}
}
