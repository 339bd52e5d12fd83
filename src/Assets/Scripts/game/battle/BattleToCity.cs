/*
 * Sets up and resolves a battle against a city. It loads city-war resources, computes rewards and
 * builds the city map, and when the city has a boss it shows a boss node that starts and stops
 * with the battle. A win marks the city free of enemies and unlocks the next stage after a boss
 * fight. A boss win on stage 5 instead resets the hero's progress and plays the story scene.
 * Replaying rebuilds the scene with the same enemy army, map model and seed.
 */
using System;
using UnityEngine;
using BBGamelib;
using game.model;
using game.home;
using game.map;

namespace game.battle
{
	/**
	 * 攻打城市：作用于游戏中的流程，胜利或失败后将对城市进行对应动作
	 */
	public class BattleToCity : Battle
	{
		private int _rndSeed;
		private Army _enemyArmy;
		private CityModel _model;
		
		private Boss _boss;
		
		public BattleToCity() {}

		/**
		 * 战斗场景
		 * @param enemyArmy 敌方军队
		 * @param map 战场
		 * @param model 被打的城市
		 * @param tiles 战场的样貌，可为 null
		 */
		public static CCScene Scene(Army enemyArmy, MapModel map, CityModel model, int rndSeed, byte[][] tiles = null)
		{
			Army heroArmy = DataManager.Instance.hero.army;
			
			BattleToCity layer = new BattleToCity();
			layer.init(heroArmy, enemyArmy, map.theme, model, rndSeed, map, tiles);
			
			CCScene scene = new CCScene();
			scene.addChild(layer);
			scene.nameInHierarchy = "scene";
			
			PPTransaction.EndTransaction(scene);
			return scene;
		}
		
		/**
		 * 初始化
		 */
		private void init(Army heroArmy, Army enemyArmy, Theme theme, CityModel model, int rndSeed,
			MapModel mapModel, byte[][] tiles)
		{
			ResourcesManager.LoadBattleResourcesToCityWar();
			
			_enemyArmy = enemyArmy;
			_mapModel = mapModel;
			_model = model;
			_rndSeed = rndSeed;
			
			// 计算经验
			foreach (MonsterModel monModel in enemyArmy.monsters)
			{
				// Experience is the sum of count times hp over the enemy monsters: 3 monsters of
				// hp 20 plus 2 of hp 50 give 160.
				_exp += monModel.num * monModel.asset["hp"].AsInt;
			}

			// 胜利金钱
			_money = 4 * SharedRules.GetGoldCountForLevel(_model.level, rndSeed);
			
			// 胜利军威
			_leadership = 0;

			// _model is assigned above before this call, and buildMap reads _model.level to build
			// the city map.
			init(heroArmy, enemyArmy, theme, tiles);

			if (model.bossId != null)
			{
				// A boss city raises the leadership reward from 0 to 30; the boss view sits 80 px
				// in from the screen's top-right corner.
				_leadership = 30;
				Vector2 winSize = CCDirector.sharedDirector.winSize;
				_boss = new Boss(_map, model.bossId, model.level);
				CCNode bossView = _boss.view;
				bossView.position = winSize - new Vector2(80, 80);
				addChild(bossView);
			}
		}

		protected override void playBGM()
		{
			if (_model.bossId == null)
			{
				PPSound.BGM("battle-city");
			}
			else
			{
				PPSound.BGM("battle-boss");
			}
		}
		
		protected override Map buildMap(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles)
		{
			return new MapToCity(heroArmy, enemyArmy, theme, _model.level, tiles);
		}
		
		public override void start()
		{
			base.start();
			
			if (_boss != null)
			{
				// The boss runs only while the battle runs: start and resume start it, and pause
				// stops it.
				_boss.start();
			}
		}
		
		public override void pause()
		{
			base.pause();
			if (_boss != null)
			{
				_boss.stop();
			}
		}
		
		public override void resume()
		{
			base.resume();
			if (_boss != null)
			{
				_boss.start();
			}
		}
		
		public override void gobackMapForWin()
		{
			HeroModel hero = DataManager.Instance.hero;
			
			// 攻克城市
			_model.hasEnemy = false;
			
			if (_boss != null)
			{
				// On stage 5, a boss win leaves through the story and returns early, skipping the
				// stage unlock and the base return to the map.
				if(hero.currentStage == 5)
				{
					goStoryWithTran();
					return;
				}
				
				int nextStage = hero.currentStage + 1;
				// Adds the next stage only if it is not already unlocked, so repeated wins leave
				// no duplicates.
				if (hero.unlockedStages.IndexOf(nextStage) == -1)
				{
					hero.unlockedStages.Add(nextStage);
				}
			}
			
			// 解放统治
			if (_model.isFriendCity && hero.currentWorldStrike == hero.currentStage)
			{
				// Clears the world strike only when this is a friend city and the strike belongs
				// to the current stage.
				hero.currentWorldStrike = 0;
			}
			
			hero.currentEnemyLevel = Math.Max(hero.currentEnemyLevel, _model.level);
			
			base.gobackMapForWin();
		}

		private void goStoryWithTran()
		{
			PPTransaction.StartTransaction(goStory);
		}
		
		private void goStory()
		{
			BBAnalytics.sharedAnalytics.sendFinishLevel(DataManager.Instance.hero.currentStage.ToString());
			PPSound.BGM_HOME();
			_dialogLayer.removeAllChildrenAndCleanup(true);
			// Starts a new round: the revolution count goes up, and stage, map, position and
			// unlocked stages are reset before the story scene is shown.
			DataManager.Instance.hero.revolution++;
			DataManager.Instance.hero.currentStage = 1;
			DataManager.Instance.hero.currentMap = null;
			DataManager.Instance.hero.currentPosition = Vector2.zero;
			DataManager.Instance.hero.isShowStartStory = true;
			DataManager.Instance.hero.unlockedStages.Clear();
			ResourcesManager.UnloadBattleResourcesFromBossWar(_mapModel.theme);
			// Through the override below, this first unloads the city-war resources.
			processResources();
			DataManager.Instance.clearMaps();
			CCDirector.sharedDirector.presentScene(Story.Scene(2));
		}
		
		public override void replay()
		{
			PPTransaction.StartTransaction(gotoBattle);
		}
		
		private void gotoBattle()
		{
			// Rebuilds with the same army, map model and seed; tiles are not passed, so Scene uses
			// its null default.
			CCDirector.sharedDirector.presentScene(BattleToCity.Scene(_enemyArmy, _mapModel, _model, _rndSeed));
		}

		public override void turnOffBg()
		{
			base.turnOffBg();

			if (_boss != null)
			{
				MapUtils.TurnOff(_boss.view);
			}
		}

		public override void turnOnBg()
		{
			base.turnOnBg();

			if (_boss != null)
			{
				MapUtils.TurnOn(_boss.view);
			}
		}
		
		protected override CCScene buildMapScene()
		{
			if (_model.hasEnemy)
			{
				return base.buildMapScene();
			}

			// Once the city is cleared, the map scene is built with flags that include whether a
			// boss was fought; while the city still has an enemy, the base scene is used.
			return MapMain.Scene(_mapModel, false, true, _boss != null);
		}
		
		protected override void processResources()
		{
			ResourcesManager.UnloadBattleResourcesFromCityWar();
			
			base.processResources();
		}

		public override bool hasDiamondAd()
		{
			// The diamond ad is offered until fetchDiamond marks it fetched.
			if (!_model.diamondFetched)
			{
				return true;
			}

			return false;
		}

		public override bool hasGoldAd()
		{
			return false;
		}

		public override void fetchDiamond()
		{
			DataManager.Instance.hero.diamond++;
			_model.diamondFetched = true;
		}
	}
}
