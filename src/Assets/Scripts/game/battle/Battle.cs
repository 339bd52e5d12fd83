/*
 * Builds and runs one battle scene, then routes its win, failure, escape and app-exit events. init
 * calls the subclass's buildMap and wraps the map with hero control, the BattleUI, a prepare node,
 * a dialog layer and an optional theme overlay. The win, fail and escape handlers pause and dim
 * the map and UI, then add the matching dialog, which calls back into resume or one of the goback
 * methods. Leaving goes through a transition that clears dialogs, saves the map and hero, stops
 * timers, unloads battle resources and presents the map scene.
 */
using System.Collections.Generic;
using System.Linq;
using BBGamelib;
using game.model;
using UnityEngine;

namespace game.battle
{
	public abstract class Battle : CCLayerRGBA
	{
		/// <summary>
		/// Reward totals kept on the battle; gobackMapForWin adds all three to the hero, and
		/// fetchGold raises _money.
		/// </summary>
		protected int _exp;
		protected int _money;
		protected int _leadership;
		protected MapModel _mapModel;

		public int exp { get { return _exp; } }
		public int money { get { return _money; } }
		public int leadership { get { return _leadership; } }

		protected Map _map;
		public Map map { get { return _map; } }

		public MapModel mapModel { get { return _mapModel; } }

		protected CCNode _dialogLayer;

		private BattleUI _ui;
		public BattleUI ui { get { return _ui; } }

		/// <summary>
		/// The win dialog sets this while an ad plays, and onAppExit does nothing while it is true.
		/// </summary>
		protected bool _isShowingAd = false;
		public bool isShowingAd { get { return _isShowingAd; } set { _isShowingAd = value; } }

		protected Battle()
		{
		}

		protected abstract void playBGM();
		protected abstract Map buildMap(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles);
		public abstract void replay();

		//初始化
		protected virtual void init(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles)
		{
			playBGM();

			ResourcesManager.LoadBattleResources();

			// The map is built before everything else that needs it: HeroControl takes _map.hero,
			// and BattleUI takes _map.
			_map = buildMap(heroArmy, enemyArmy, theme, tiles);
			this.addChild(_map);

			HeroControl heroControl = new HeroControl(_map.hero);
			this.addChild(heroControl);

			//UI
			_ui = new BattleUI(_map);
			this.addChild(_ui);

			//Prepare
			BattlePrepare battlePrepare = new BattlePrepare(this);
			this.addChild(battlePrepare);

			//Dialog layer
			_dialogLayer = new CCNodeRGBA();
			// Z-order 100 keeps dialogs above the map, the control and the UI, which are added at
			// the default order.
			this.addChild(_dialogLayer, 100);

			//Snow
			if (theme == Theme.Ice)
			{
				SnowLayer snow = new SnowLayer();
				// Weather overlays sit at 200, above even the dialogs.
				this.addChild(snow, 200);
			}
			else if (theme == Theme.Fire)
			{
				SnowLayer snow = new FireGreyLayer();
				this.addChild(snow, 200);
			}
		}

		public override void onEnter()
		{
			base.onEnter();

			// Observers are added here and all removed in onExit, so a battle off the stage gets
			// no events.
			NSNotificationCenter.defaultCenter.addObserver(this, onWin, Map.EVENT_WIN);
			NSNotificationCenter.defaultCenter.addObserver(this, onFailed, Map.EVENT_FAIL);
			NSNotificationCenter.defaultCenter.addObserver(this, onEscape, BattleUI.EVENT_ESCAPE);
			NSNotificationCenter.defaultCenter.addObserver(this, onAppExit, "EVENT_APP_EXIT");
		}

		public override void onExit()
		{
			NSNotificationCenter.defaultCenter.removeObserver(this);

			base.onExit();
		}

		//胜利
		public virtual void onWin(NSNotification no)
		{
			// Pause before dimming, so the map and UI are frozen under the dialog.
			pause();
			turnOffBg();

			CCNode dialog = new BattleWinDialog(this);
			_dialogLayer.addChild(dialog);
		}

		//失败
		public void onFailed(NSNotification no)
		{
			pause();
			turnOffBg();

			CCNode dialog = new BattleFailDialog(this);
			_dialogLayer.addChild(dialog);
		}

		//逃跑
		public void onEscape(NSNotification no)
		{
			pause();
			turnOffBg();

			CCNode dialog = new BattlePauseDialog(this);
			_dialogLayer.addChild(dialog);
		}

		public virtual void start()
		{
			_map.start();
			_ui.start();
		}

		public virtual void pause()
		{
			_map.pause();
			_ui.pause();
		}

		/// <summary>
		/// Also relights the map and UI, because callers follow pause with turnOffBg.
		/// </summary>
		public virtual void resume()
		{
			_map.resume();
			_ui.resume();

			turnOnBg();
		}

		public virtual void turnOffBg()
		{
			MapUtils.TurnOff(_map);
			MapUtils.TurnOff(_ui);
		}

		public virtual void turnOnBg()
		{
			MapUtils.TurnOn(_map);
			MapUtils.TurnOn(_ui);
		}

		/// <summary>
		/// Rewards go into the shared hero model here and reach storage through saveHero in
		/// processResources.
		/// </summary>
		public virtual void gobackMapForWin()
		{
			HeroModel hero = DataManager.Instance.hero;
			hero.exp += exp;
			hero.money += money;
			hero.leadership += leadership;

			gobackMapWithTran();
		}

		public virtual void gobackMapWithTran()
		{
			PPSound.SoundBtn();
			// gobackMap runs as the transition's callback, not right away.
			PPTransaction.StartTransaction(gobackMap);
		}

		public virtual void gobackMap()
		{
			// Dialogs are removed with cleanup first, then data is saved, timers under this layer
			// are stopped and resources are unloaded before the scene switch.
			_dialogLayer.removeAllChildrenAndCleanup(true);

			processResources();

			CCDirector.sharedDirector.presentScene(buildMapScene());
		}

		protected virtual void processResources()
		{
			DataManager.Instance.saveMap(_mapModel);
			DataManager.Instance.saveHero();

			Cocos2dUtils.StopTimersForHierarchy(this);

			ResourcesManager.UnloadBattleResources();
		}

		/// <summary>
		/// Virtual, so a subclass can return to a different scene; the default passes the battle's
		/// map model.
		/// </summary>
		protected virtual CCScene buildMapScene()
		{
			return game.map.MapMain.Scene(mapModel, false, true);
		}

		//复活失败
		public void gobackMapForFailWithTran()
		{
			// Retreating after defeat restores the army and clears the hero's map and position
			// before the transition, so the hero reappears without a current map.
			PPSound.SoundBtn();

			//还原我方兵力
			_map.hero.model.resetArmy();

			//回负载
			_map.hero.model.currentMap = null;
			_map.hero.model.currentPosition = Vector2.zero;

			PPTransaction.StartTransaction(gobackMapForFail);
		}

		//复活失败
		private void gobackMapForFail()
		{
			_dialogLayer.removeAllChildrenAndCleanup(true);

			processResources();

			CCDirector.sharedDirector.presentScene(game.map.MapMain.Scene(false));
		}

		/// <summary>
		/// On app exit the army is trimmed to its survivors; if none remain, the hero is reset as
		/// on retreat, and the hero is saved either way.
		/// </summary>
		private void onAppExit(NSNotification no)
		{
			if (_isShowingAd)
			{
				return;
			}

			checkArmyNum();

			//还原我方兵力
			HeroModel hero = DataManager.Instance.hero;
			if (!hero.army.monsters.Any())
			{
				_map.hero.model.resetArmy();

				//回负载
				_map.hero.model.currentMap = null;
				_map.hero.model.currentPosition = Vector2.zero;
			}
		
			DataManager.Instance.saveHero();
		}

		/// <summary>
		/// Clamps each placed hero monster's count down to what is left on the field (model 10 with
		/// 6 remaining becomes 6), then drops monsters at zero or below from the hero's army.
		/// </summary>
		public void checkArmyNum()
		{
			HeroModel hero = DataManager.Instance.hero;
			//确认当前hero剩余的兵数量，处理上限
			foreach (Monster m in _map.placementLayer.heroMonsters)
			{
				m.model.num = System.Math.Min(m.model.num, m.getNum());
			}

			//除掉兵数量为0的兵
			List<MonsterModel> ms = new List<MonsterModel>(hero.army.monsters);
			foreach (MonsterModel m in ms)
			{
				if (m.num <= 0)
				{
					hero.army.removeMonster(m);
				}
			}
		}

		/// <summary>
		/// By default no diamond ad is offered, but a gold ad is.
		/// </summary>
		public virtual bool hasDiamondAd() { return false; }
		public virtual bool hasGoldAd() { return true; }

		public virtual void fetchDiamond() { }
		public virtual void fetchGold()
		{
			// Adds 30% rounded to the nearest integer: 50 becomes 65.
			_money += Mathf.RoundToInt(_money * 0.3f);
		}
	}
}
