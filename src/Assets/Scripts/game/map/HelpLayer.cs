/*
 * Shows the map's help overlays: each step adds an arrow icon and a caption at fixed positions
 * relative to the window size. The base layer shows all four steps at once when it enters.
 * HelpLayerStepByStep instead shows them one per touch, hiding and pausing the map and UI parts
 * not being explained, and restores them all on the fifth touch before removing itself.
 */
using UnityEngine;

using BBGamelib;

using game.model;


namespace game.map {
/*
 * --------------------------------
 * HelpLayer
 * --------------------------------
 */

public class HelpLayer: CCLayer {
	/// <summary>
	/// Shared caption size for every step.
	/// </summary>
	const byte FONT_SIZE = 18;
	/// <summary>
	/// Window size is read once, when the layer is constructed.
	/// </summary>
	protected Vector2 wsize = CCDirector.sharedDirector.winSize;
	public HelpLayer() {
	
	}

	public override void onEnter() {
		base.onEnter();

		showSteps();
	}

	protected virtual void showSteps() {
		step1();
		step2();
		step3();
		step4();
	}

	protected virtual void step1() {
		BBFlashMovie ico = Flash.GetMovie(Flash.UI_MAIN, "sm01");
		ico.gotoAndStop(0);

		ico.view.rotation = -90;
		ico.view.position = new Vector2(120, wsize.y - 120);
		addChild(ico.view);


		CCLabelTTF label = new CCLabelTTF("Information of your hero.\nYou can tap here for more detail.", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
		label.horizontalAlignment = CCTextAlignment.Center;
		label.anchorPoint = new Vector2(.5f, 1);
		// The caption hangs below the rotated arrow, offset by the icon's bounds.
		label.position = ico.view.position + new Vector2(25, ico.bounds.xMin);

		addChild(label);
	}

	protected virtual void step2() {
		BBFlashMovie ico = Flash.GetMovie(Flash.UI_MAIN, "sm01");
		ico.gotoAndStop(0);

		ico.view.rotation = 90;
		ico.view.position = new Vector2(wsize.x / 2 - 270, 109);
		addChild(ico.view);


		CCLabelTTF label = new CCLabelTTF("Lead your army to fight the evil.", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
		label.horizontalAlignment = CCTextAlignment.Center;
		label.anchorPoint = new Vector2(.5f, 0f);
		label.position = ico.view.position + new Vector2(0, -ico.bounds.xMin);
		
		addChild(label);
	}

	protected virtual void step3() {
		BBFlashMovie ico = Flash.GetMovie(Flash.UI_MAIN, "sm01");
		ico.gotoAndStop(0);
		
		ico.view.position = new Vector2(wsize.x - 226, wsize.y - 50);
		addChild(ico.view);


		CCLabelTTF label = new CCLabelTTF("World Map", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
		label.horizontalAlignment = CCTextAlignment.Right;
		label.anchorPoint = new Vector2(1, .5f);
		label.position = ico.view.position + new Vector2(ico.bounds.xMin - 10, 0);
		
		addChild(label);
	}

	protected virtual void step4() {
		BBFlashMovie ico = Flash.GetMovie(Flash.UI_MAIN, "sm02");
		ico.gotoAndStop(0);
		
		ico.view.position = new Vector2(wsize.x - 142, wsize.y - 147);
		addChild(ico.view);


		CCLabelTTF label = new CCLabelTTF("Clock of the week \nYou get money every week.", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
		label.horizontalAlignment = CCTextAlignment.Center;
		label.anchorPoint = new Vector2(.5f, 1);
		// Centered below the arrow and shifted 40 units left, toward the clock.
		label.position = ico.view.position + new Vector2(-40, -ico.bounds.yMax);
		
		addChild(label);
	}

}

/*
 * --------------------------------
 * -- HelpLayerStepByStep --
 * --------------------------------
 */

public class HelpLayerStepByStep: HelpLayer {

	MapLogic _mapLogic;
	MapUI _ui;
	
	/// <summary>
	/// Index of the step now shown; only ccTouchBegan advances it.
	/// </summary>
	int _currentStep;
	
	public HelpLayerStepByStep(MapLogic map, MapUI ui) {
		_mapLogic = map;
		_ui = ui;
	}

	/// <summary>
	/// Starts with everything but the help hidden and the map and clock timers paused; then only
	/// step 1 is shown.
	/// </summary>
	protected override void showSteps() {
		MapUtils.TurnOff(_mapLogic.view);
		MapUtils.TurnOff(_ui.clock);
		turnOffUILink();

		Cocos2dUtils.PauseTimersForHierarchy(_mapLogic.view);
		Cocos2dUtils.PauseTimersForHierarchy(_ui.clock);

		_currentStep = 1;
		step1();
	}

	/// <summary>
	/// Clears the previous step's icon and caption, hides the hero info and shows only the UI links
	/// being explained.
	/// </summary>
	protected override void step2() {
		removeAllChildrenAndCleanup(true);
		MapUtils.TurnOff(_ui.heroInfo);
		MapUtils.TurnOff(_ui.heroInfoLabelsLayer);
		turnOnUILink();

		base.step2();
	}

	/// <summary>
	/// Shows the clock again for the step that points at it.
	/// </summary>
	protected override void step3() {
		removeAllChildrenAndCleanup(true);
		turnOffUILink();
		MapUtils.TurnOn(_ui.clock);

		base.step3();
	}

	void turnOffUILink() {
		MapUtils.TurnOff(_ui.uiLink.view);
		MapUtils.TurnOff(_ui.uiLinkLabelsLayer);
	}
	void turnOnUILink() {
		MapUtils.TurnOn(_ui.uiLink.view);
		MapUtils.TurnOn(_ui.uiLinkLabelsLayer);
	}

	/// <summary>
	/// Claims single touches at priority 500 so each tap advances the tutorial.
	/// </summary>
	public override void onEnter() {
		base.onEnter();
		
		isTouchEnabled = true;
		touchPriority = 500;
		touchMode = kCCTouchesMode.OneByOne;
	}

	/// <summary>
	/// Each touch moves to the next step. The base step4 is called without clearing, so step 3's
	/// callout stays beside it. Touch 5 re-enables and resumes everything that showSteps turned off
	/// and paused, then removes the layer; every touch is claimed.
	/// </summary>
	public override bool ccTouchBegan(UITouch touch) {
		++_currentStep;
		switch(_currentStep) {
		case 2:
			step2();
			break;
		case 3:
			step3();
			break;
		case 4:
			step4();
			break;
		case 5:
			MapUtils.TurnOn(_mapLogic.view);
			MapUtils.TurnOn(_ui.heroInfo);
			MapUtils.TurnOn(_ui.heroInfoLabelsLayer);
			turnOnUILink();
			Cocos2dUtils.ResumeTimersForHierarchy(_mapLogic.view);
			Cocos2dUtils.ResumeTimersForHierarchy(_ui.clock);

			removeFromParent();
			break;
		}

		return true;
	}


}

}
