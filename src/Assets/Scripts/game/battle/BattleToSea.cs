/*
 * Runs a sea battle by reusing the enemy-battle flow with the sea map and sea-war resources. init
 * loads those resources before handing off to the inherited init, and replay rebuilds a
 * BattleToSea scene with the same enemy, map model and seed.
 */
using UnityEngine;
using game.model;
using game.map;
using game.home;
using BBGamelib;

namespace game.battle
{
	public class BattleToSea : BattleToEnemy
	{
		public BattleToSea() {}

		/**
		 * 战斗场景
		 * @param enemyArmy 敌方军队
		 * @param map 战场
		 * @param tiles 战场的样貌，可为 null
		 */
		public static CCScene Scene(Army enemyArmy, MapModel map, EnemyModel enemy, int rndSeed, byte[][] tiles = null)
		{
			Army heroArmy = DataManager.Instance.hero.army;
			
			BattleToSea layer = new BattleToSea();
			layer.init(heroArmy, enemyArmy, map.theme, enemy, rndSeed, map, tiles);
			
			CCScene scene = new CCScene();
			scene.addChild(layer);
			scene.nameInHierarchy = "scene";
			
			PPTransaction.EndTransaction(scene);
			return scene;
		}

		protected override void init(Army heroArmy, Army enemyArmy, Theme theme, EnemyModel model, int rndSeed,
			MapModel mapModel, byte[][] tiles)
		{
			// The sea resources are loaded before the inherited init runs.
			ResourcesManager.LoadBattleResourcesToSeaWar();
			base.init(heroArmy, enemyArmy, theme, model, rndSeed, mapModel, tiles);
		}

		protected override void playBGM()
		{
			PPSound.BGM("battle");
		}
		
		protected override Map buildMap(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles)
		{
			return new MapToSea(heroArmy, enemyArmy, theme, tiles);
		}

		public override void replay()
		{
			_model.beaten = false;
			PPTransaction.StartTransaction(gotoBattle);
		}
		
		private void gotoBattle()
		{
			// No tiles are passed, so Scene uses its null default rather than the current layout.
			CCScene scene = BattleToSea.Scene(_enemyArmy, _mapModel, _model, _rndSeed);
			CCDirector.sharedDirector.presentScene(scene);
		}

		public override bool hasGoldAd()
		{
			// Offered until the inherited fetchGold marks it fetched.
			if (!_model.adGoldFetched)
			{
				return true;
			}
			
			return false;
		}
	}
}
