/*
 * Plays one comic intro, chosen by index, advancing one frame per touch over a background
 * stretched to the window. A touch on the last frame stops touches and starts a transaction that
 * runs goMap. goMap opens the map for intro 1, presents Home for intro 2 and does nothing for any
 * other index. The story sprites and flash are released in onExit.
 */
using UnityEngine;

using BBGamelib;

namespace game.home {
public class Story : CCLayer {
	private const string IMAGE = "images/manhua";
	private const string FLASH = "flashs/manhua-swf.bytes";

	private BBFlashMovie _introMovie;
	private int _introIndex;

	private readonly Vector2 wsize = CCDirector.sharedDirector.winSize;

	public Story(int introIndex) {
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);

		nameInHierarchy = "story";
		isTouchEnabled = true;
		touchMode = kCCTouchesMode.OneByOne;

		_introIndex = introIndex;
		
		addBg();
		addIntro(introIndex);
		
		PPTransaction.EndTransaction(this);
	}

	public static CCScene Scene(int introIndex) {
		Story layer = new Story(introIndex);
		CCScene scene = new CCScene();
		scene.addChild(layer);
		scene.nameInHierarchy = "scene";

		return scene;
	}
	
	public override void onExit() {
		CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
		
		Flash.RemoveFlashCache(FLASH);

		base.onExit();
	}

	void addBg() {
		CCSprite bg = new CCSprite("images/bg-intro.jpg");
		bg.scaleX = wsize.x / bg.contentSize.x;
		bg.scaleY = wsize.y / bg.contentSize.y;
		bg.position = wsize * 0.5f;
		addChild(bg);
	}

	void addIntro(int introIndex) {
		// Intro 1 uses the movie named "manhua1" in the flash file.
		_introMovie = Flash.GetMovie(FLASH, string.Format("manhua{0}", introIndex));
		_introMovie.gotoAndStop(0);

		_introMovie.view.position = wsize * 0.5f;
		addChild(_introMovie.view);
	}

	public override bool ccTouchBegan(UITouch touch) {
		// With 5 frames, touches step from frame 0 to frame 4, and the touch on frame 4 ends the
		// story.
		if (_introMovie.currentFrame < _introMovie.totalFrames - 1) {
			PPSound.Sound("ui-open-spellsbook");
			_introMovie.gotoAndStop(_introMovie.currentFrame + 1);
		}
		else {
			// Touches are disabled first, so further taps cannot start a second transaction.
			isTouchEnabled = false;

			PPTransaction.StartTransaction(goMap);
		}
		// Returning true claims every touch, whichever branch ran.
		return true;
	}
	
	void goMap() {
		if (_introIndex == 1) {
			CCDirector.sharedDirector.replaceScene(game.map.MapMain.Scene(false));
		}
		else if (_introIndex == 2) {
			CCDirector.sharedDirector.presentScene(Home.Scene());
		}
	}
}

}
