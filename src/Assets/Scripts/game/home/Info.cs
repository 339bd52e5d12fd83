/*
 * Shows the logo on a white background, then loads the home assets, initialises the SNS and store
 * managers, and cross-fades into a Home layer added to the same scene. The splash layer fades out
 * and removes itself, and the background goes back to black once Home has faded in.
 */
using UnityEngine;

using BBGamelib;
using game.model;

namespace game.home {
public class Info : CCLayerRGBA {
	public Info() {
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile("images/loading");
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile("images/ui_blue");

		Camera.main.backgroundColor = Color.white;
		
		cascadeOpacityEnabled = true;

		CCSprite sp = new CCSprite("images/logo.png");
		sp.opacityModifyRGB = false;
		sp.opacity = 0;
		sp.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
		addChild(sp);
		
		var delay = new CCDelayTime(2.5f);
		// CCSpawn runs the 0.7 s fade and the 2.5 s delay together, so onFadeFinished fires 2.5 s
		// after the start.
		var act = CCSequence.Actions(CCSpawn.Actions(new CCFadeIn(0.7f), delay),
		                             new CCCallBlock(onFadeFinished));

		sp.runAction(act);
	}
	
	public static CCScene Scene() {
		Info layer = new Info();
		CCScene scene = new CCScene();
		scene.addChild(layer, 1);
		scene.nameInHierarchy = "scene";
		return scene;
	}
	
	void onFadeFinished() {
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(Home.IMAGE);

		Flash.PreLoadFlash(Flash.UI_BLUE);

		PPSound.SOUND_FLAG = DataManager.Instance.setting.soundFlag;

		//调用SDK初始化
		SNSManager.Instance.init();
		StoreKitManager.Instance.init();

		var scene = new Home();
		// Home joins the splash's parent scene, so both layers are on screen during the 0.2 s
		// fade-in and the 0.4 s fade-out.
		parent.addChild(scene);
		scene.cascadeOpacityEnabled = true;
		scene.opacity = 0;
		scene.runAction(CCSequence.Actions(
			new CCFadeIn(0.2f),
			new CCCallBlock(onHomeFadeFinished)
			));
		runAction(CCSequence.Actions(
			new CCFadeOut(0.4f),
			new CCRemove()
			));

        // This label is built, added and removed straight away, so it never stays in the scene.
        CCLabelTTF ttftemp = new CCLabelTTF("★ABCDEFGHIJK123% " + "\n", "fonts/DTLNobelT-Bold.otf", 16);
        ttftemp.anchorPoint = new Vector2(0, 0);
        addChild(ttftemp, 100);
        ttftemp.removeFromParent();

	}
	
	void onHomeFadeFinished()
	{
		Camera.main.backgroundColor = Color.black;
	}
}

}
