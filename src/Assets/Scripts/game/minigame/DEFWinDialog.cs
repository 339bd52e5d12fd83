/*
 * Shows the minigame result panel. Gold is computed once when the panel is built, and the panel
 * slides in from the left. On each update the time, kill and gold labels count up to their final
 * values. Tapping DONE credits the gold to the hero and starts a scene transaction to the city;
 * nothing is credited before that.
 */
using System;
using UnityEngine;
using BBGamelib;

namespace game.minigame
{
	public class DEFWinDialog : CCNode
	{
		const float ELAPSED_DURATION = 0.5f;
		const float KILLED_DURATION = 0.6f;
		const float GOLD_DURATION = 0.7f;

		DEFMain _main;

		CCLabelTTF _timeLabel;
		CCLabelTTF _killedLabel;
		CCLabelTTF _moneyLabel;

		float _elapsed = 0f;

		float _battleDuration;
		long _preBattleDuration;

		int _killed;
		int _preKilled;

		int _gold;
		int _preGold;

		public DEFWinDialog(DEFMain main)
		{
			// Reports the finished run to analytics with the elapsed seconds rounded down.
			BBAnalytics.sharedAnalytics.sendEventWithCategory("MINIGAME", "FINISHED", string.Empty, Mathf.FloorToInt(main.elapsed));

			_main = main;
			_battleDuration = main.elapsed;
			_killed = DEFData.Instance.killed;
			// Enemy level is clamped to at least 1, so the formula below never uses zero.
			int currentEnemyLevel = Mathf.Max(game.model.DataManager.Instance.hero.currentEnemyLevel, 1);
			// Range(1, 51) yields an integer from 1 to 50. At level 1 this gives 1.7 × (101 to
			// 150) / 2, which is about 86 to 128.
			int randomMoney = Mathf.RoundToInt((currentEnemyLevel * currentEnemyLevel * GOLD_DURATION + 1) * (UnityEngine.Random.Range(1, 51) + 100) / 2);
			// The reward scales with battle length. For example, 300 seconds with randomMoney 100
			// gives floor(1 × 0.7 × 100) = 70.
			_gold = Mathf.FloorToInt(_battleDuration / 300 * GOLD_DURATION * randomMoney);

			BBFlashMovie mc = Flash.GetMovie(Flash.UI_BATTLE, "jiesuan");
			mc.gotoAndStop(0);

			DialogLayerNoEvent dialog = new DialogLayerNoEvent(null);
			dialog.isHolding = true;
			dialog.addChild(mc.view);

			addChild(dialog);

			Vector2 winSize = CCDirector.sharedDirector.winSize;
			// Starts left of the screen at x = -bounds.xMax, then eases back to 50 above the
			// centre.
			mc.view.position = new Vector2(-mc.bounds.xMax, winSize.y / 2f + 50);
			Vector2 pos = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0f, 50);
			mc.view.runAction(new CCEaseBackOut(new CCMoveTo(0.3f, pos)));

			_preBattleDuration = 0;

			_timeLabel = new CCLabelTTF("00:00", "fonts/DTLNobelT-Bold.otf", 24);
			_timeLabel.position = new Vector2(0, 130);
			mc.view.addChild(_timeLabel, 100);

			_preKilled = 0;

			_killedLabel = new CCLabelTTF("0", "fonts/DTLNobelT-Bold.otf", 24);
			_killedLabel.anchorPoint = new Vector2(1, 0.5f);
			_killedLabel.position = new Vector2(100, 45);
			mc.view.addChild(_killedLabel, 100);

			_moneyLabel = new CCLabelTTF("0", "fonts/DTLNobelT-Bold.otf", 24);
			_moneyLabel.anchorPoint = new Vector2(1, 0.5f);
			_moneyLabel.position = new Vector2(100, -40);
			mc.view.addChild(_moneyLabel, 100);

			BBFlashMovie ok = mc.getChildByInstanceName("ok");
			CCLabelTTF okLabel = new CCLabelTTF("DONE", "fonts/DTLNobelT-Bold.otf", 18);
			okLabel.position = ok.view.position;
			mc.view.addChild(okLabel, 100);
			// A one-shot end touch on the ok button, limited to the button's bounds, triggers
			// gobackMap.
			BBUITouch touch = BBUIOneShotEndTouch.AddTouchEndToNode(ok.view, new BBUITouchEvent.Callback(gobackMap), 400);
            touch.touchBounds = ok.bounds;
            
			scheduleUpdateWithPriority(0);
		}

		public override void update(float dt)
		{
			_elapsed += dt;
			// Battles over 10 seconds count up from zero over 0.5 s, and the label is refreshed
			// only when the millisecond value changes. For example, a 20 s battle at 0.25 s gives
			// f = 0.5, so 10000 ms shows as 00:10:000. Shorter battles show the final time at
			// once.
			if (FloatUtils.Big(_battleDuration, 10f)) {
				float f = _elapsed / ELAPSED_DURATION;
				f = Mathf.Min(1f, f);
				long p = Mathf.FloorToInt(_battleDuration * f * 1000f);
				if (p != _preBattleDuration) {
					_preBattleDuration = p;
					TimeSpan d = TimeSpan.FromMilliseconds(p);
					_timeLabel.text = string.Format("{0:00}:{1:00}:{2:000}", d.Minutes, d.Seconds, d.Milliseconds);
				}
			} else {
				TimeSpan d = TimeSpan.FromSeconds(_battleDuration);
				_timeLabel.text = string.Format("{0:00}:{1:00}:{2:000}", d.Minutes, d.Seconds, d.Milliseconds);
			}

			// Kill counts above 10 count up over 0.6 s; smaller counts show at once.
			if (_killed > 10) {
				float f = _elapsed / KILLED_DURATION;
				f = Mathf.Min(1f, f);
				int k = Mathf.FloorToInt(_killed * f);
				if (k != _preKilled) {
					_preKilled = k;
					_killedLabel.text = string.Format("{0}", k);
				}
			} else {
				_killedLabel.text = string.Format("{0}", _killed);
			}

			// Gold above 10 counts up over 0.7 s, so it is the last figure to settle.
			if (_gold > 10) {
				float f = _elapsed / GOLD_DURATION;
				f = Mathf.Min(1f, f);
				int m = Mathf.FloorToInt(_gold * f);
				if (m != _preGold) {
					_preGold = m;
					_moneyLabel.text = string.Format("{0}", m);
				}
			} else {
				_moneyLabel.text = string.Format("{0}", _gold);
			}
		}

		void gobackMap()
		{
			// Gold is credited only here, when DONE is tapped.
			game.model.DataManager.Instance.hero.money += _gold;
			PPTransaction.StartTransaction(new GoSceneCallback(_main.gotoCity));
		}
	}
}
