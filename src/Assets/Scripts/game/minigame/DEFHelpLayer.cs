/*
 * Shows three hero demos with captions, placed 300 units left of the centre, at the centre and 300
 * units right of it. Each caption sits 20 units below its movie. The first two loop a fixed frame
 * range. The third runs a chain of callbacks: play at04 to A once, loop A to reA, add an effect
 * after 0.3 s, and when the effect ends finish the movie and start over. HeroLogic.ProcessHead is
 * called after each animation change.
 */
using UnityEngine;
using BBGamelib;

namespace game.minigame
{
	public class DEFHelpLayer : CCLayerRGBA
	{
		const int Z_LABEL = 100;
		
		public DEFHelpLayer()
		{
			showHelp1();
			showHelp2();
			showHelp3();
		}

		void showHelp1()
		{
			Vector2 size = CCDirector.sharedDirector.winSize;
            
			BBFlashMovie mc = Flash.GetMovie(Flash.MONSTERS, "zhujie");
			int a = mc.getFrame("mov");
			// Ends one frame before the "magic" label, so the loop stays inside the mov section.
			int b = mc.getFrame("magic") - 1;
			mc.loop = true;
			mc.gotoAndPlay(a, b);
			mc.view.position = new Vector2(size.x / 2f - 300, size.y / 2f);
			addChild(mc.view);
			
			game.map.HeroLogic.ProcessHead(mc, false);

			CCLabelTTF label = new CCLabelTTF("1.Move up and down.", "fonts/DTLNobelT-Bold.otf", 20);
			label.position = mc.view.position + new Vector2(0, -20);
			addChild(label, Z_LABEL);
		}
		
		void showHelp2()
		{
			Vector2 size = CCDirector.sharedDirector.winSize;
			
			BBFlashMovie mc = Flash.GetMovie(Flash.MONSTERS, "zhujie");
			int a = mc.getFrame("attack01");
			int b = mc.getFrame("at04") - 1;
			mc.loop = true;
			mc.gotoAndPlay(a, b);
			mc.view.position = new Vector2(size.x / 2f, size.y / 2f);
			addChild(mc.view);
			
			game.map.HeroLogic.ProcessHead(mc, false);
			
			CCLabelTTF label = new CCLabelTTF("2.Click to attack.", "fonts/DTLNobelT-Bold.otf", 20);
			label.position = mc.view.position + new Vector2(0, -20);
			addChild(label, Z_LABEL);
		}
		
		void showHelp3()
		{
			Vector2 size = CCDirector.sharedDirector.winSize;
			
			BBFlashMovie mc = Flash.GetMovie(Flash.MONSTERS, "zhujie");
			mc.view.position = new Vector2(size.x / 2f + 300, size.y / 2f);
			addChild(mc.view);
			
			help3HeroAtkStart(mc);

			CCLabelTTF label = new CCLabelTTF("3.Press to power attack.", "fonts/DTLNobelT-Bold.otf", 20);
			label.position = mc.view.position + new Vector2(0, -20);
			addChild(label, Z_LABEL);
		}
		
		void help3HeroAtkStart(BBFlashMovie mc)
		{
			mc.loop = false;
			mc.gotoAndPlay("at04", "A", help3HeroAtkLoop);
			game.map.HeroLogic.ProcessHead(mc, false);
		}
		
		void help3HeroAtkLoop(BBFlashMovie mc)
		{
			mc.loop = true;
			mc.gotoAndPlay("A", "reA");
			mc.view.runAction(CCSequence.Actions(new CCDelayTime(0.3f),
                   new CCCallBlockO<BBFlashMovie>(help3HeroAtkPrepared, mc)));
			game.map.HeroLogic.ProcessHead(mc, false);
		}
		
		void help3HeroAtkPrepared(BBFlashMovie mc)
		{
			BBFlashMovie sfx = Flash.GetMovie(Flash.BATTLE, "zhujie_il");
			sfx.loop = false;
			sfx.view.position = new Vector2(80, 0);
			// The end callback only receives the effect movie, so userObject carries the hero
			// movie for it to find.
			sfx.view.userObject = mc;
			mc.view.addChild(sfx.view, Z_LABEL);
			sfx.play(help3HeroAtkSfxEnd);
		}
		
		void help3HeroAtkSfxEnd(BBFlashMovie sfx)
		{
			BBFlashMovie mc = sfx.view.userObject as BBFlashMovie;
			sfx.view.removeFromParent();
			mc.loop = false;
			// Plays the rest of the movie once and then calls help3HeroAtkStart again, which
			// closes the cycle.
			mc.gotoAndPlay(mc.currentFrame, mc.totalFrames - 1, help3HeroAtkStart);
		}
	}
}
