/*
 * Builds the home screen: a mirrored background, an animated title, new-game and continue buttons
 * laid out by whether a save exists, and a sound toggle. Both start paths go through onStartGame.
 * It disables the buttons, moves the title up and the buttons down, and runs the chosen
 * continuation once the title's move ends. onNewgame2 resets and saves the hero and opens story 1.
 * onContinue2 opens story 1 or the map, depending on a hero flag. The home sprite sheet and the
 * title flash are released just before the scene is replaced.
 */
using UnityEngine;

using BBGamelib;
using game.model;

namespace game.home {
public class Home : CCLayerRGBA {
	public const string IMAGE = "images/home";
	private const string FLASH = "flashs/logo_exp-swf.bytes";

	private BBFlashMovie _titleFlash;
	private CCNodeRGBA _title;
	private CCSprite _newgameBtn;
	private CCSprite _continueBtn;
	private CCSprite _musicsOnBtn;
	private CCSprite _musicsOffBtn;
	private BBUITouch _newgameTouch;
	private BBUITouch _continueTouch;

	/// <summary>
	/// Read once, when the layer is built. All layout below is in these window units.
	/// </summary>
	private readonly Vector2 wsize = CCDirector.sharedDirector.winSize;

	public Home() {
		PPSound.BGM_HOME();
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);

		addBg();
		addTitle();
		addBtns();
		addMusics();

		cascadeColorEnabled = true;
	}
	
	public static CCScene Scene() {
		Home layer = new Home();
		CCScene scene = new CCScene();
		scene.addChild(layer);
		scene.nameInHierarchy = "scene";

		return scene;
	}

	void addBg() {
		CCSprite bg = new CCSprite("loading.jpg");
		CCSprite bg1 = new CCSprite("loading.jpg");
		addChild(bg);
		addChild(bg1);
		
		// The two halves meet at the centre of the screen: bg is anchored by its right edge and
		// the mirrored bg1 by its left. Each is scaled to half the width and the full height, so
		// with a 1024-wide window and a 512-wide image, scaleX is 1024/2/512 = 1.
		bg.anchorPoint = new Vector2(1, 0.5f);
		bg1.anchorPoint = new Vector2(0, 0.5f);
		bg.scaleX = wsize.x / 2 / bg.contentSize.x;
		bg.scaleY = wsize.y / bg.contentSize.y;
		bg1.scaleX = wsize.x / 2 / bg1.contentSize.x;
		bg1.scaleY = wsize.y / bg1.contentSize.y;
		bg1.flipX = true;

		bg.position = new Vector2(wsize.x/2, wsize.y/2);
		bg1.position = new Vector2(wsize.x/2, wsize.y/2);
	}

	void addTitle() {
	    _titleFlash = Flash.GetMovie(FLASH, "logo");
	    _titleFlash.play();

	    addChild(_titleFlash.view);
		_title = _titleFlash.view;
		_title.position = new Vector2(wsize.x/2, wsize.y * 0.75f);
	}

	void addBtns() {
		_newgameBtn = new CCSprite("btn-newgame.png");
		addChild(_newgameBtn);

		// The home buttons use priority 600, while the confirm dialog uses 499 for its backing and
		// 400 for its buttons.
		_newgameTouch = BBUITouch.AddTouchBeganToNode(_newgameBtn, onNewgame);
		_newgameTouch.touchPriority = 600;

		// On a first run only New Game shows, at 40% of the height. Otherwise Continue sits at 45%
		// and New Game sits 100 units below it.
		if (DataManager.Instance.isFirstRun)
		{
			_newgameBtn.position = new Vector2(wsize.x/2, wsize.y*0.4f);
		}
		else
		{
			_continueBtn = new CCSprite("btn-continue.png");
			_continueBtn.position = new Vector2(wsize.x/2, wsize.y*0.45f);
			addChild(_continueBtn);

			_continueTouch = BBUIOneShotEndTouch.AddTouchEndToNode(_continueBtn, onContinue, 600);

			_newgameBtn.position = _continueBtn.position - new Vector2(0, 100);

			// Continue is tinted red once the hero's revolution is above zero.
			if (DataManager.Instance.hero.revolution > 0) {
				_continueBtn.color = (Color32)Color.red;
			}
		}

	}

	void addMusics() {
		_musicsOnBtn = new CCSprite("music-on.png");
		_musicsOnBtn.position = new Vector2(60, 60);
		addChild(_musicsOnBtn);
	
	    _musicsOffBtn = new CCSprite("music-off.png");
		_musicsOffBtn.position = _musicsOnBtn.position;
		addChild(_musicsOffBtn);
		
		// Both icons share one position, and exactly one of them is visible, matching the saved
		// sound flag.
		_musicsOnBtn.visible = DataManager.Instance.setting.soundFlag;
		_musicsOffBtn.visible = !_musicsOnBtn.visible;

		var touch = BBUITouch.AddTouchEndToNode(_musicsOnBtn, onMusicBtn);
		touch.touchPriority = 600;

		touch = BBUITouch.AddTouchEndToNode(_musicsOffBtn, onMusicBtn);
		touch.touchPriority = 600;
	}

	void onNewgame() {
		PPSound.SoundBtn();

		// Starting over when a save exists asks for confirmation first, because onNewgame2 resets
		// the hero data.
		if (!DataManager.Instance.isFirstRun)
		{
			// Home is switched off while the dialog is open, and onDialogClosed switches it back
			// on.
			MapUtils.TurnOff(this);


			BBFlashMovie dialog = Flash.GetMovie(Flash.UI_BLUE, "zhaorowushi");
			dialog.gotoAndStop(0);
			dialog.view.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
			// This touch has no callback. It only covers the dialog's bounds at priority 499.
			BBUITouch touch = BBUITouch.AddTouchEndToNode(dialog.view);
			touch.touchBounds = dialog.bounds;
			touch.touchPriority = 499;

			var layer = new DialogLayerNoEvent(onDialogClosed);
			layer.addChild(dialog.view);


			CCLabelTTF descLabel = new CCLabelTTF("		Are you sure you want to start a new game? All data  will be reset.", "fonts/DTLNobelT-Bold.otf", 20);
			descLabel.dimensions = new Vector2(380, 100);
			descLabel.position = new Vector2(0, 60);
			dialog.view.addChild(descLabel, 100);

			CCLabelTTF yesLabel = new CCLabelTTF("YES", "fonts/DTLNobelT-Bold.otf", 20);
			// The YES and NO labels sit on the movie's own "wushi" and "zhaomu" instances, and
			// their touch bounds come from those instances.
			yesLabel.position = dialog.getChildByInstanceName("wushi").view.position;
			dialog.view.addChild(yesLabel, 100);

			CCLabelTTF noLabel = new CCLabelTTF("NO", "fonts/DTLNobelT-Bold.otf", 20);
			noLabel.position = dialog.getChildByInstanceName("zhaomu").view.position;
			dialog.view.addChild(noLabel, 100);

			// The dialog layer is the callback argument, which both handlers cast back to CCNode
			// and remove.
			var yesTouch = BBUITouch.AddTouchEndToNode(yesLabel, onNewgameStart, layer);
			yesTouch.touchPriority = 400;
			yesTouch.touchBounds = dialog.getChildByInstanceName("wushi").bounds;

			var noTouch = BBUITouch.AddTouchEndToNode(noLabel, onNewGameCancel, layer);
			noTouch.touchPriority = 400;
			noTouch.touchBounds = dialog.getChildByInstanceName("zhaomu").bounds;

			addChild(layer, 100);
		}
		else {
			onStartGame(onNewgame2);
		}
	}

	void onDialogClosed()
	{
		MapUtils.TurnOn(this);
	}

	void onNewGameCancel(object dialogObj)
	{
		CCNode dialog = (CCNode)dialogObj;
		dialog.removeFromParent();
	}

	void onNewgameStart(object dialogObj)
	{
		PPSound.SoundBtn();

		CCNode dialog = (CCNode)dialogObj;
		dialog.removeFromParent();

		onStartGame(onNewgame2);
	}

	void onNewgame2()
	{
		// _continueTouch stays null on a first run, because Continue is only built when a save
		// exists.
		if(_continueTouch != null)
		{
			_continueTouch.isTouchEnabled = false;
		}

		if(_newgameTouch != null)
		{
			_newgameTouch.isTouchEnabled = false;
		}

		PPSound.Sound("ui-tran-close");

		// After this, the home sprite frames and the title flash are gone from the caches, so
		// nothing on this layer should be rebuilt.
		releaseResources();

		// After the reset, the start-story flag is cleared and saved, because story 1 is opened
		// right here.
		DataManager.Instance.reset();
		DataManager.Instance.hero.isShowStartStory = false;
		DataManager.Instance.saveHero();

		CCDirector.sharedDirector.replaceScene(Story.Scene(1));
	}

	void onContinue()
	{
		PPSound.SoundBtn();

		onStartGame(onContinue2);

		_newgameTouch.isTouchEnabled = false;
	}

	void onContinue2()
	{
		PPSound.Sound("ui-tran-close");

		releaseResources();

		// The flag sends the player to story 1 once. This method clears it but does not save it.
		if(DataManager.Instance.hero.isShowStartStory)
		{
			DataManager.Instance.hero.isShowStartStory = false;
			CCDirector.sharedDirector.replaceScene(Story.Scene(1));
		}
		else
		{
			CCDirector.sharedDirector.replaceScene(game.map.MapMain.Scene(false));
		}
	}

	/// <summary>
	/// func runs from the title's action sequence, about 0.5 s after this call, so the scene change
	/// waits for the exit animation.
	/// </summary>
	void onStartGame(System.Action func)
	{
		_newgameTouch.isTouchEnabled = false;
		if(_continueTouch != null)
		{
			_continueTouch.isTouchEnabled = false;
		}

		// The target y is wsize.y - yMin + 50, which puts the title's bottom edge 50 units above
		// the screen top. With yMin = -80, y = wsize.y + 130 and the bottom edge is at wsize.y +
		// 50.
		_title.runAction(CCSequence.Actions(
			new CCEaseBackIn(new CCMoveTo(0.5f, 
			                              new Vector2(wsize.x / 2,
			            wsize.y - _titleFlash.bounds.yMin + 50))),
			                             new CCCallBlock(func)));

		// The buttons drop by half the screen height plus 200, which is 584 units on a 768-high
		// window. Continue moves from about 346 to about -238.
		_newgameBtn.runAction((new CCEaseBackIn(
			new CCMoveBy(0.5f, new Vector2(0, -wsize.y / 2 - 200)))));
		if(_continueBtn != null)
		{
			_continueBtn.runAction((new CCEaseBackIn(
				new CCMoveBy(0.5f, new Vector2(0, -wsize.y / 2 - 200)))));
		}

		_musicsOnBtn.runAction(new CCFadeOut(0.3f));
		_musicsOffBtn.runAction(new CCFadeOut(0.3f));
	}

	void onMusicBtn() {
		// A tap flips the flag, then updates the icons, PPSound's global flag and the music, and
		// persists the setting.
		DataManager.Instance.setting.soundFlag = !DataManager.Instance.setting.soundFlag;

		_musicsOnBtn.visible = DataManager.Instance.setting.soundFlag;
		_musicsOffBtn.visible = !_musicsOnBtn.visible;
		PPSound.SOUND_FLAG = DataManager.Instance.setting.soundFlag;

		if(!DataManager.Instance.setting.soundFlag)
		{
			PPSound.StopBgm();
		}
		else
		{
			PPSound.BGM_HOME();
		}

		DataManager.Instance.saveSetting();
	}

	void releaseResources() {
		CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
		
		Flash.RemoveFlashCache(FLASH);

		// Unloads assets that are no longer referenced once the cache entries above have been
		// dropped.
		Resources.UnloadUnusedAssets();
	}
}

}
