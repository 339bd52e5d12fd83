/*
 * Sets up and resolves a battle against an enemy on the map. init records the enemy, seed and map
 * model, computes experience and gold rewards and hands off to the base init, and buildMap and
 * playBGM choose the enemy map and music. A win marks the enemy beaten. Returning to the map gives
 * quest rewards to nearby villages and raises the hero's highest enemy level. Test builds a
 * standalone scene with a fixed hero army and no enemy or map model.
 */
using System;
using UnityEngine;
using BBGamelib;
using game.model;
using game.map;

namespace game.battle
{
	public class BattleToEnemy : Battle
	{
		protected EnemyModel _model;
		
		/** 敌方军队 */
		protected Army _enemyArmy;
		/** 乱数种子 */
		protected int _rndSeed;
		
		public BattleToEnemy() {}
		
		public static CCScene Test(Theme theme)
		{
			CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile("images/"+ theme.name);
			
			Army enemyArmy = new Army();
			enemyArmy.init(3, 5, UnityEngine.Random.Range(1, 100), null, MapModel.kType.ground, int.MaxValue, false);
			
			Army heroArmy = new Army();
			heroArmy.addMonster("5", 10);
			heroArmy.addMonster("7", 10);
			heroArmy.addMonster("1", 10);
			
			DataManager.Instance.hero.army = heroArmy;
			
			BattleToEnemy layer = new BattleToEnemy();
			// Passes no enemy or map model, which makes init set _money to 0.
			layer.init(heroArmy, enemyArmy, theme, null, 0, null, null);
			
			CCScene scene = new CCScene();
			scene.addChild(layer);
			scene.nameInHierarchy = "scene";
			
			PPTransaction.EndTransaction(scene);
			return scene;
		}
		
		/**
		 * 战斗场景
		 * @param enemyArmy 敌方军队
		 * @param map 战场
		 * @param tiles 战场的样貌，可为 null
		 */
		public static CCScene Scene(Army enemyArmy, MapModel map, EnemyModel enemy, int rndSeed, byte[][] tiles = null)
		{
			Army heroArmy = DataManager.Instance.hero.army;
			
			BattleToEnemy layer = new BattleToEnemy();
			layer.init(heroArmy, enemyArmy, map.theme, enemy, rndSeed, map, tiles);
			
			CCScene scene = new CCScene();
			scene.addChild(layer);
			scene.nameInHierarchy = "scene";
			
			PPTransaction.EndTransaction(scene);
			return scene;
		}

		protected virtual void init(Army heroArmy, Army enemyArmy, Theme theme, EnemyModel model, int rndSeed,
			MapModel mapModel, byte[][] tiles)
		{
			_mapModel = mapModel;
			_model = model;
			
			_enemyArmy = enemyArmy;
			_rndSeed = rndSeed;

			// 计算经验
			foreach (MonsterModel monModel in enemyArmy.monsters)
			{
				_exp += monModel.num * monModel.asset["hp"].AsInt;
			}
			
			// 胜利金钱 (none in the test scene, which has no enemy model)
			_money = _model == null ? 0 : Mathf.RoundToInt((_model.level * _model.level * 0.7f + 1) * (UnityEngine.Random.Range(1,51) + 100)/2f);
			
			// 胜利军威
			_leadership = 0;
			
			// The gold reward above grows with the square of the level and a random factor of 101
			// to 150. Level 2 with a roll of 120 gives (2*2*0.7+1)*120/2 = 228.
			init(heroArmy, enemyArmy, theme, tiles);
		}
		
		protected override void playBGM()
		{
			PPSound.BGM("battle");
		}
		
		protected override Map buildMap(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles)
		{
			return new MapToEnemy(heroArmy, enemyArmy, theme, tiles);
		}

		public override void onWin(NSNotification no)
		{
			// The enemy is marked beaten before the base win handling runs.
			_model.beaten = true;
			base.onWin(no);
		}

		public override void replay()
		{
			// Clears beaten so the outcome of the new scene sets it again.
			_model.beaten = false;
			PPTransaction.StartTransaction(gotoBattle);
		}
		
		private void gotoBattle()
		{
			// Passes the current map's tiles, so the replay is fought on the same battlefield
			// layout.
			CCScene scene = BattleToEnemy.Scene(_enemyArmy, _mapModel, _model, _rndSeed, _map.tiles);
			CCDirector.sharedDirector.presentScene(scene);
		}

		public override void gobackMapForWin()
		{
			foreach (VillageModel villageModel in _mapModel.villages)
			{
				int dr = Math.Abs(villageModel.grid.row - _model.grid.row);
				int dc = Math.Abs(villageModel.grid.col - _model.grid.col);
				
				// Villages at most 3 columns and 2 rows from the enemy get a reward scaled by its
				// level and typed by the first enemy monster.
				if (dc >= -2 && dc <= 3 && dr <= 2)
				{
					villageModel.addQuestReward(_model.level, _enemyArmy.monsters[0].type);
				}
			}

			HeroModel hero = DataManager.Instance.hero;
			hero.currentEnemyLevel = Math.Max(hero.currentEnemyLevel, _model.level);

			base.gobackMapForWin();
		}

		public override bool hasGoldAd()
		{
			if (!_model.adGoldFetched)
			{
				return true;
			}
			
			return false;
		}

		public override void fetchGold()
		{
			// The flag is set before base.fetchGold, so hasGoldAd stops offering the ad.
			_model.adGoldFetched = true;
			base.fetchGold();
		}
	}
}
