/*
 * Builds the on-screen battle display for a DEF minigame: a pause button in the top-right corner,
 * a row of heart icons for the remaining life, and a clock showing elapsed time. The hearts are
 * rebuilt on each DEFData life-changed notification, and life at or below zero calls gameover on
 * DEFMain. The clock changes only after start schedules update, and pause and resume stop and
 * restart that schedule. Tapping pause freezes DEFMain and shows a DEFPause dialog, and closing
 * the dialog unfreezes it.
 */
using System;
using BBGamelib;
using UnityEngine;

namespace game.minigame
{
	public class DEFUI : CCNodeRGBA
	{
		private DEFMain _main;
		CCNodeRGBA _lifeLayer;
		CCLabelTTF _timeLabel;
		
		public DEFUI (DEFMain main)
		{
			_main = main;
			// Lets colour and opacity changes on this node pass down to its child nodes.
			cascadeColorEnabled = true;
			
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			BBFlashMovie flashPause = Flash.GetMovie(Flash.UI_BATTLE, "shuoming");
			flashPause.view.position = winSize - new Vector2(40, 40);
			flashPause.play ();
			addChild(flashPause.view);
			BBUITouch touchPause = BBUITouch.AddTouchEndToNode(flashPause.view, onPauseTouch);
			touchPause.touchPriority = 600;
			// The touch only counts inside the pause movie's bounds.
			touchPause.touchBounds = flashPause.bounds;

			_lifeLayer = new CCNodeRGBA();
			_lifeLayer.cascadeColorEnabled = true;
			addChild(_lifeLayer);
			// Draws the first hearts here, because the observer below only reacts to later
			// changes.
			onLifeChanged();
			
			BBFlashMovie flashTime = Flash.GetMovie(Flash.UI_BATTLE, "shijian");
			flashTime.gotoAndStop(0);
			flashTime.view.position = winSize - new Vector2(180, 40);
			addChild(flashTime.view);
				
			_timeLabel = new CCLabelTTF("00:00:000", "fonts/DTLNobelT-Bold.otf", 20);
			// With the left-edge anchor set next, the first text is centred on the clock icon, and
			// longer text grows to the right.
			_timeLabel.position = flashTime.view.position + new Vector2(-_timeLabel.contentSize.x / 2, 0);
			_timeLabel.anchorPoint = new Vector2 (0, 0.5f);
			addChild(_timeLabel, 1000);
			
			// onExit removes this registration again.
			NSNotificationCenter.defaultCenter.addObserver(this, onLifeChanged, DEFData.EVENT_LIFE_CHANGED);
		}
		
		public override void onExit ()
		{
			NSNotificationCenter.defaultCenter.removeObserver(this);
			base.onExit ();
		}
		
		public void start()
		{
			scheduleUpdateWithPriority(0);
		}
		
		public void pause()
		{
			pauseSchedulerAndActions();
		}
		
		public void resume()
		{
			resumeSchedulerAndActions();
		}
		
		void onLifeChanged(NSNotification no = null)
		{
			// Clears the old hearts before the current count is redrawn.
			_lifeLayer.removeAllChildrenAndCleanup(true);
			
			var winSize = CCDirector.sharedDirector.winSize;
			for (int i = 0; i < DEFData.Instance.life; ++i)
			{
				BBFlashMovie flash = Flash.GetMovie(Flash.UI_BATTLE, "xin");
				flash.gotoAndStop(0);
				// Hearts are spaced 70 apart from x=60, so the third heart (i=2) sits at x=200, 35
				// below the top edge.
				flash.view.position = new Vector2(60 + i * 70, winSize.y - 35);
				flash.view.scale = 0.7f;
				_lifeLayer.addChild(flash.view);
			}
			
			// Runs after drawing, so at zero life no hearts are shown before gameover. It can also
			// fire from the constructor if life is already zero.
			if (DEFData.Instance.life <= 0)
			{
				_main.gameover();
			}
		}
		
		void onPauseTouch()
		{			
			PPSound.SoundBtn();
						
			MapUtils.TurnOff(_main);
			// Stops map interaction and timers under DEFMain while the dialog is open. onResume
			// undoes both steps.
			Cocos2dUtils.PauseTimersForHierarchy(_main);
			
			DEFPause dlg = new DEFPause(_main);
			DialogLayerNoEvent layer = new DialogLayerNoEvent(onResume);
			layer.isHoldingAfterRemoved = true;
			layer.addChild(dlg);
			addChild(layer, 100);
		}
		
		void onResume()
		{
			MapUtils.TurnOn(_main);
			Cocos2dUtils.ResumeTimersForHierarchy(_main);
		}
		
		public override void update (float dt)
		{
			TimeSpan ts = TimeSpan.FromSeconds(_main.elapsed);
			// Elapsed 75.5 seconds shows as "01:15:500". TimeSpan.Minutes drops whole hours, so 61
			// minutes shows as "01".
			_timeLabel.text = string.Format("{0:00}:{1:00}:{2:000}", ts.Minutes, ts.Seconds, ts.Milliseconds);
		}
	}
}
