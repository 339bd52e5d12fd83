/*
 * Victory dialog that counts the money reward up from 0 and fills the experience bar over DURATION
 * seconds in update. It shows leadership gained, a PERFECT label when nothing was lost, and replay
 * and done buttons. An optional ad button grants a diamond or gold bonus. Rewards are only added
 * to the hero later, in Battle.gobackMapForWin.
 */
using game.model;
using BBGamelib;
using UnityEngine;

namespace game.battle
{
	public class BattleWinDialog : BattleDialog
	{
		/// <summary>
		/// Length in seconds of both count-up animations.
		/// </summary>
		private const float DURATION = 1f;

		private BBFlashMovie _expProgress;
		private CCLabelTTF _expLabel;
		private CCLabelTTF _moneyLabel;
		private float _elapsedOfGold;
		private float _elapsedOfExp;
		private int _curHeroLevel;
		private int _curHeroExp;
		/// <summary>
		/// Last values shown on screen; a label is rewritten only when its integer value changes.
		/// </summary>
		private int _preExp;
		private int _preMoney;

		private BBUITouch _replayTouch;
		private BBUITouch _doneTouch;

		public BattleWinDialog(Battle battle) : base(battle)
		{
			BBFlashMovie win = Flash.GetMovie(Flash.UI_BATTLE, "zhansheng");
			win.gotoAndStop(0);
			win.view.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
			addChild(win.view);
			
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			win.view.position = new Vector2(-win.bounds.xMax, winSize.y / 2 + 50);
			Vector2 target = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
			win.view.runAction(new CCEaseBackOut(new CCMoveTo(0.3f, target)));
			
			bool hasLost = buildLossesOnNode(win);

			//hero level与提升预览，英雄相关
			HeroModel hero = DataManager.Instance.hero;
			
			_curHeroLevel = hero.level;
			_curHeroExp = hero.exp;
			_preExp = hero.exp;
			// Hero exp before this battle's rewards, as a percentage: 30 of 120 gives 25, a bar
			// scaleX of 0.25 and "25%".
			float curExp = 100f * hero.exp / SharedRules.GetHeroExpForNextLevel(hero.level + 1);
			BBFlashMovie jy = win.getChildByInstanceName("jy");
			_expProgress = jy.getChildByInstanceName("jinyantiao");
			_expProgress.view.scaleX = curExp / 100;
			
			_expLabel = new CCLabelTTF(string.Format("{0}%", Mathf.FloorToInt(curExp)), "fonts/DTLNobelT-Bold.otf", 24);
			_expLabel.position = jy.view.position;
			win.view.addChild(_expLabel, 100);

			_preMoney = 0;
			_moneyLabel = new CCLabelTTF(string.Format("+{0}", 0), "fonts/DTLNobelT-Bold.otf", 24);
			_moneyLabel.position = new Vector2(60, jy.view.positionY);
			win.view.addChild(_moneyLabel, 100);
			
			CCLabelTTF leadership = new CCLabelTTF(string.Format("+{0}", _battle.leadership), "fonts/DTLNobelT-Bold.otf", 24);
			leadership.position = new Vector2(270, jy.view.positionY);
			win.view.addChild(leadership, 100);
		
			CCLabelTTF replayLabel = new CCLabelTTF("REPLAY", "fonts/DTLNobelT-Bold.otf", 18);
			replayLabel.position = win.getChildByInstanceName("replay").view.position;
			win.view.addChild(replayLabel, 100);
			_replayTouch = BBUIOneShotEndTouch.AddTouchEndToNode(replayLabel, () => { replay(); }, 400);
			_replayTouch.touchBounds = win.getChildByInstanceName("replay").bounds;
		
			CCLabelTTF doneLabel = new CCLabelTTF("DONE", "fonts/DTLNobelT-Bold.otf", 18);
			doneLabel.position = win.getChildByInstanceName("done").view.position;
			win.view.addChild(doneLabel, 100);
			_doneTouch = BBUIOneShotEndTouch.AddTouchEndToNode(doneLabel, () => { gobackMapForWin(); }, 400);
			_doneTouch.touchBounds = win.getChildByInstanceName("done").bounds;
		
			//没有损失显示“PERFECT”
			if (!hasLost)
			{
				CCLabelTTF perfectLabel = new CCLabelTTF("PERFECT!", "fonts/DTLNobelT-Bold.otf", 24);
				perfectLabel.position = new Vector2(0, -50);
				win.view.addChild(perfectLabel, 100);
			}
			
			scheduleUpdateWithPriority(0);

			// Centred horizontally, 40 below the dialog's bottom edge, using the Y the slide-in
			// moves toward.
			Vector2 adBtnPos = new Vector2(winSize.x / 2, win.view.positionY + win.bounds.yMin - 40);
			addAd(true, adBtnPos);
		}
		
		public override void update(float dt)
		{
			//奖励金钱动态提升
			if (FloatUtils.Small(_elapsedOfGold, DURATION))
			{
				_elapsedOfGold += dt;
				_elapsedOfGold = Mathf.Min(_elapsedOfGold, DURATION);
				float percentage = _elapsedOfGold / DURATION;
				
				// With a reward of 200, after 0.5s the label shows +100.
				int curMoney = Mathf.FloorToInt(_battle.money * percentage);
				if (curMoney != _preMoney)
				{
					_preMoney = curMoney;
					_moneyLabel.text = string.Format("+{0}", curMoney);
				}
			}
			
			//经验值动态提升
			if (FloatUtils.Small(_elapsedOfExp, DURATION))
			{
				_elapsedOfExp += dt;
				_elapsedOfExp = Mathf.Min(_elapsedOfExp, DURATION);
				float percentage = _elapsedOfExp / DURATION;
	
				int nextExp = SharedRules.GetHeroExpForNextLevel(_curHeroLevel + 1);
				// The gain is capped at the level boundary: at 100 of 120 with 50 earned, only 20
				// is added and the bar stops at 100%.
				int addition = System.Math.Min(_battle.exp, nextExp - _curHeroExp);
				
				int curExp = Mathf.FloorToInt(_curHeroExp + addition * percentage);
				if (curExp != _preExp)
				{
					float expFloat = 100f * curExp / nextExp;
					// Clamped in case the stored exp already exceeds the next-level amount.
					if (FloatUtils.Big(expFloat, 100))
					{
						expFloat = 100;
					}

					_preExp = curExp;
					_expLabel.text = string.Format("{0}%", Mathf.FloorToInt(expFloat));

					_expProgress.view.scaleX = expFloat / 100;
				}
			}
		}

		//连续战斗
		private void replay()
		{
			_battle.replay();
			// Both buttons are disabled after either choice, so only one exit path runs.
			_replayTouch.isTouchEnabled = false;
			_doneTouch.isTouchEnabled = false;
		}

		//返回主地图
		private void gobackMapForWin()
		{
			_battle.checkArmyNum();
			_battle.gobackMapForWin();
			_replayTouch.isTouchEnabled = false;
			_doneTouch.isTouchEnabled = false;
		}

		private void addAd(bool isDiamond, Vector2 pos)
		{
			// Shows nothing unless an ad is available. addAd is called with true, so the diamond
			// variant (frame 0) is tried first; the base Battle refuses it, which falls back to
			// gold (frame 1) or hides the button.
			if (BBAdvertise.Instance.hasAd())
			{
				//watchTV
				BBFlashMovie watchTV = Flash.GetMovie(Flash.UI_BATTLE, "watchTV");
				watchTV.view.position = pos;
				addChild(watchTV.view);

				BBUITouch adBtnTouch = null;
				if (isDiamond && _battle.hasDiamondAd())
				{
					watchTV.gotoAndStop(0);
					adBtnTouch = BBUIOneShotEndTouch.AddTouchEndToNode(watchTV.view, showAdWithDiamond, watchTV, 400);
				}
				else if (_battle.hasGoldAd())
				{
					watchTV.gotoAndStop(1);
					adBtnTouch = BBUIOneShotEndTouch.AddTouchEndToNode(watchTV.view, showAdWithGold, watchTV, 400);
				}
				else
				{
					watchTV.view.visible = false;
				}

				if (adBtnTouch != null)
				{
					adBtnTouch.touchBounds = watchTV.bounds;
				}
			}
		}

		private void showAdWithDiamond(object adBtnObj)
		{
			showAd(adBtnObj, onShowAdWithDiamondClosed);
			
			// The diamond bonus is fetched when the ad starts, while the gold bonus waits for the
			// close callback.
			_battle.fetchDiamond();
			
			PPSound.Sound("ui-coins");
		}
		
		private void onShowAdWithDiamondClosed()
		{
			_battle.isShowingAd = false;
		}

		private void showAdWithGold(object adBtnObj)
		{
			showAd(adBtnObj, onShowAdWithGoldClosed);
		}

		private void onShowAdWithGoldClosed()
		{
			PPSound.Sound("ui-coins");
			
			_battle.fetchGold();
			// The label now shows the total after the 30% gold bonus.
			_moneyLabel.text = string.Format("+{0}", _battle.money);

			_battle.isShowingAd = false;
		}

		private void showAd(object adBtnObj, MainThread.Func onClosed)
		{
			// Makes Battle.onAppExit skip its save logic until a close callback clears the flag.
			_battle.isShowingAd = true;
			
			BBFlashMovie adBtn = (BBFlashMovie)adBtnObj;
			adBtn.view.removeFromParent();
			BBAdvertise.Instance.showAd(onClosed);

			// Jumps both counters to their final values, then stops per-frame updates so they no
			// longer change the labels.
			update(DURATION);
			unscheduleUpdate();
		}
	}
}
