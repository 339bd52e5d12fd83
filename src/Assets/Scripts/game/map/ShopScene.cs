/*
 * Runs a shop screen where the hero's diamonds buy resurrection scrolls and diamond packs are
 * bought through StoreKitManager. A scroll purchase changes and saves the hero at once. A pack
 * purchase only starts a store request, and the on-screen counts catch up through the
 * currency-changed notification, which the layer listens for only between onEnter and onExit.
 * Leaving passes exit to PPTransaction.StartTransaction; exit pops the scene and then runs the
 * callback given to Scene.
 */
using UnityEngine;

using BBGamelib;
using game.model;

namespace game.map {
// the shop: diamond packs for money, resurrection scrolls for diamonds
public class ShopScene : CCLayerRGBA {
	private const string FONT = "fonts/DTLNobelT-Bold.otf";

	// a resurrection scroll costs the smallest diamond pack (StoreKitProduct.DIAMONDS[0] = 10)
	public const int SCROLL_PRICE = 10;

	/// <summary>
	/// Called by exit after the scene is popped; may be null.
	/// </summary>
	private GoSceneCallback _onExit;
	private CCLabelTTF _diamondLabel;
	private CCLabelTTF _scrollLabel;

	public ShopScene(GoSceneCallback onExit) {
		_onExit = onExit;

		// A colour set on this layer also tints its children.
		cascadeColorEnabled = true;

		Vector2 winSize = CCDirector.sharedDirector.winSize;

		CCLabelTTF title = new CCLabelTTF("SHOP", FONT, 32);
		title.position = new Vector2(winSize.x / 2, winSize.y - 40);
		addChild(title);

		_scrollLabel = new CCLabelTTF("", FONT, 24);
		// Anchored at its left edge, 40 points in from the left. The diamond label below is
		// anchored at its right edge, 40 in from the right, so both grow toward the middle as
		// their numbers get longer.
		_scrollLabel.anchorPoint = new Vector2(0, 0.5f);
		_scrollLabel.position = new Vector2(40, winSize.y - 40);
		addChild(_scrollLabel);

		_diamondLabel = new CCLabelTTF("", FONT, 24);
		_diamondLabel.anchorPoint = new Vector2(1, 0.5f);
		_diamondLabel.position = new Vector2(winSize.x - 40, winSize.y - 40);
		addChild(_diamondLabel);

		// Both labels must exist before this call, since it writes to each.
		updateLabels();

		// resurrection scroll
		BBFlashMovie scroll = Flash.GetMovie(Flash.ITEMS, "juanzhou");
		scroll.gotoAndStop(0);
		scroll.view.position = new Vector2(winSize.x / 2 - 200, winSize.y - 160);
		addChild(scroll.view);

		CCLabelTTF scrollDesc = new CCLabelTTF("Resurrection scroll: revives your whole army in a lost battle.", FONT, 18);
		scrollDesc.anchorPoint = new Vector2(0, 0.5f);
		scrollDesc.position = new Vector2(winSize.x / 2 - 120, winSize.y - 120);
		addChild(scrollDesc);

		CCLabelTTF costLabel = new CCLabelTTF(string.Format("COST: {0} DIAMONDS", SCROLL_PRICE), FONT, 18);
		costLabel.anchorPoint = new Vector2(0, 0.5f);
		costLabel.position = new Vector2(winSize.x / 2 - 120, winSize.y - 155);
		addChild(costLabel);

		BBFlashMovie buyScroll = Flash.GetMovie(Flash.UI_BLUE, "btn");
		buyScroll.gotoAndStop(0);
		buyScroll.view.position = new Vector2(winSize.x / 2 + 200, winSize.y - 200);
		addChild(buyScroll.view);

		CCLabelTTF buyScrollLabel = new CCLabelTTF("BUY SCROLL", FONT, 18);
		buyScrollLabel.position = buyScroll.bounds.center;
		// Added to the button's view at z 100, so the text draws over the button art and moves
		// with it.
		buyScroll.view.addChild(buyScrollLabel, 100);

		BBUITouch scrollTouch = BBUITouch.AddTouchEndToNode(buyScroll.view, onBuyScroll);
		scrollTouch.touchPriority = 600;
		scrollTouch.touchBounds = buyScroll.bounds;

		// diamond packs
		for (int pack = 0; pack < StoreKitProduct.PACK_NUM; pack++) {
			int row = pack / 4;
			int col = pack % 4;
			// Four packs to a row: columns sit at 1/5 to 4/5 of the width, and each row is 150
			// points below the one before. For example, pack 5 gives row 1 and col 1, so x is 2/5
			// of the width and y is half the height minus 150.
			Vector2 pos = new Vector2(winSize.x * (col + 1) / 5, winSize.y * 0.5f - row * 150);
			addPack(new StoreKitProduct(pack), pos);
		}

		// exit
		BBFlashMovie exit = Flash.GetMovie(Flash.UI_BLUE, "exit");
		exit.play();
		exit.view.position = new Vector2(winSize.x - 80, 80);
		addChild(exit.view, 10);

		CCLabelTTF exitLabel = new CCLabelTTF("EXIT", FONT, 20);
		exitLabel.position = exit.bounds.center;
		exit.view.addChild(exitLabel, 100);

		BBUITouch exitTouch = BBUIOneShotEndTouch.AddTouchEndToNode(exit.view, onExitTouched, 600);
		exitTouch.touchBounds = exit.bounds;
	}

	public static CCScene Scene(object unused, GoSceneCallback onExit) {
		// the only caller (BattleFailDialog) passes null as the first argument
		ShopScene layer = new ShopScene(onExit);

		CCScene scene = new CCScene();
		scene.addChild(layer);
		scene.nameInHierarchy = "scene";

		PPTransaction.EndTransaction(scene);
		return scene;
	}

	public override void onEnter() {
		base.onEnter();

		// Registered here and dropped in onExit, so store notifications reach the layer only while
		// it is on screen. The names must match the strings the store posts exactly.
		NSNotificationCenter.defaultCenter.addObserver(this, onCurrencyChanged, "StoreKit.EVENT_CURRENCY_CHANGED");
		NSNotificationCenter.defaultCenter.addObserver(this, onPurchaseCancel, "StoreKit.EVENT_PURCHASE_CANCEL");
	}

	public override void onExit() {
		NSNotificationCenter.defaultCenter.removeObserver(this);

		base.onExit();
	}

	private void addPack(StoreKitProduct product, Vector2 position) {
		BBFlashMovie icon = Flash.GetMovie(Flash.UI_BLUE, "diamond");
		icon.gotoAndStop(product.pack);
		icon.view.position = position + new Vector2(0, 60);
		addChild(icon.view);

		BBFlashMovie btn = Flash.GetMovie(Flash.UI_BLUE, "btn");
		btn.gotoAndStop(0);
		btn.view.position = position;
		addChild(btn.view);

		// For example, 10 diamonds at 0.99 reads "10 DIAMONDS $0.99"; the price always shows two
		// decimals.
		CCLabelTTF label = new CCLabelTTF(string.Format("{0} DIAMONDS ${1:0.00}", product.diamond, product.price), FONT, 18);
		label.position = btn.bounds.center;
		btn.view.addChild(label, 100);

		// The product rides along with the touch and comes back to onBuyPack as an object, which
		// is cast back there.
		BBUITouch touch = BBUITouch.AddTouchEndToNode(btn.view, onBuyPack, product);
		touch.touchPriority = 600;
		touch.touchBounds = btn.bounds;
	}

	private void updateLabels() {
		HeroModel hero = DataManager.Instance.hero;
		_diamondLabel.text = string.Format("DIAMONDS: {0}", hero.diamond);
		_scrollLabel.text = string.Format("SCROLLS: {0}", hero.resurrectScrollsNum);
	}

	private void showTip(string text) {
		CCLabelTTF tip = new CCLabelTTF(text, FONT, 24);
		tip.color = Color.red;
		tip.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 120);
		addChild(tip, 1000);
		// The tip stays 1.5 seconds, fades over 0.3 and then removes itself; tips shown together
		// overlap at the same spot.
		tip.runAction(CCSequence.Actions(new CCDelayTime(1.5f), new CCFadeOut(0.3f), new CCRemove()));
	}

	/// <summary>
	/// Only starts a purchase for the pack index and changes no diamonds here; the labels refresh
	/// when a currency-changed notification arrives.
	/// </summary>
	private void onBuyPack(object productObj) {
		StoreKitProduct product = (StoreKitProduct)productObj;

		PPSound.SoundBtn();
		StoreKitManager.Instance.buy(product.pack);
	}

	private void onBuyScroll() {
		HeroModel hero = DataManager.Instance.hero;
		// Exactly 10 diamonds is enough and leaves 0; for example, 25 becomes 15 with one more
		// scroll.
		if (hero.diamond < SCROLL_PRICE) {
			PPSound.SoundBtn();
			showTip("NOT ENOUGH DIAMONDS");
			return;
		}

		PPSound.SoundBuy();
		hero.diamond -= SCROLL_PRICE;
		hero.resurrectScrollsNum++;
		// Saved after both changes, so the stored hero gets the new diamond and scroll counts
		// together.
		DataManager.Instance.saveHero(hero);

		updateLabels();
	}

	private void onCurrencyChanged(NSNotification no) {
		updateLabels();
	}

	private void onPurchaseCancel(NSNotification no) {
		showTip("PURCHASE CANCELLED");
	}

	private void onExitTouched() {
		PPSound.SoundBtn();
		PPTransaction.StartTransaction(exit);
	}

	private void exit() {
		// The scene is popped before the callback runs; a null callback is skipped.
		CCDirector.sharedDirector.popScene();

		if (_onExit != null) {
			_onExit();
		}
	}
}
}
