/*
 * Puts a village on the map and sends the hero into the village scene on entry. createViewCache
 * loads the village movie and sets a marker child. It plays the quest segment if quest rewards are
 * pending, otherwise the enemy segment if an unbeaten enemy is near. With neither, it hides the
 * marker. onHeroEnter moves the hero onto the village and fades them out. It then starts a
 * transition that saves the hero and map and replaces the scene with VillageScene.
 */
using UnityEngine;
using System.Linq;
using SimpleJSON;
using System;
using BBGamelib;
using game.model;

namespace game.map
{
	public class Village : MoviePlacement
	{
		VillageModel	_model;
		MapLogic _map;

		public Village(VillageModel model, MapLogic map)
		{
			
			_model = model;
			_map = map;
			////////////////////
			//
			// view
			//
			_position = MapUtils.GridToPixels(model.grid)
						+ new Vector2(MapUtils.TileSize.x, MapUtils.TileSize.y * 0.35f);
			_movie = null;
			
			Vector2 dif = MapUtils.GridToPixels(2, 2);
			_viewBounds = new Rect(-dif.x / 2, -dif.y / 2, dif.x, dif.y * 2);
			_touchBounds = new Rect(0, 0, 0, 0);
			
			////////////////////
			//
			// logic bounds
			//
			_colliderBounds = new Rect(0, 0, 0, 0);
			
			Vector2 tileSize = MapUtils.TileSize;
			// Enter zone is 1.4 tiles wide and 0.8 tall around the position: a 100x50 tile gives
			// (-70, -20, 140, 40).
			_enterBounds = new Rect(-tileSize.x * 0.7f, -tileSize.y * 0.4f, tileSize.x * 1.4f, tileSize.y * 0.8f);
			
		}
		protected override CCNode createViewCache()
		{
			
			_movie = Flash.GetMovie(Flash.BUILDING, "cun");
			_movie.view.position = _position;
			 
			_movie.loop = true;
			_movie.play();
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			Vector2 size = _colliderBounds.size;
			size.y = MapUtils.TileSize.y / 4;
			// Keeps the movie's width but cuts the collider to a quarter tile tall.
			_colliderBounds.size = size;
			
			bool enemyIsNear = false;
			foreach (EnemyModel eModel in _map.model.enemies)
			{
				if (eModel.beaten)
				{
					continue;
				}
				// The nearby window is asymmetric: up to 2 rows either way, 2 columns left and 3
				// right. For a village at column 10, enemies at columns 8 through 13 count.
				int rowDif = Math.Abs(eModel.grid.row - _model.grid.row);
				int colDif = eModel.grid.col - _model.grid.col;
				
				if (colDif >= -2 && colDif <= 3 &&
					rowDif <= 2)
				{
					enemyIsNear = true;
					break;
				}
			}
			
			BBFlashMovie mission = _movie.getChildByClassName("misson");
			// quest
			if (_model.questReards != null && _model.questReards.Any())
			{
				int start = mission.getFrame("get");
				// Plays from "get" up to the frame before "em".
				int endf = mission.getFrame("em") -1;
				mission.gotoAndPlay(start, endf);
			}
			else
			{
				
				if(enemyIsNear)
				{
					int start = mission.getFrame("em");
					// Plays from "em" through the last frame.
					int endf = mission.totalFrames-1;
					mission.gotoAndPlay(start, endf);
				}
				else{
					mission.view.visible = false;
				}
			}
			
			
			return _movie.view;
		
		}
		
		public override void onHeroEnter (HeroLogic hero)
		{
			PPSound.Sound("fade");
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingVillage;
			Vector2 toPos = _position;
			// The hero is drawn above the village while walking in.
			hero.view.zOrder = _movie.view.zOrder+1;
			// The transition starts at 0.5 seconds, after the 0.3-second move, partway through the
			// fade from 0.3 to 0.7.
			hero.view.runAction(CCSequence.Actions(
				new CCDelayTime(0.5f),
				new CCCallFunc(this,gotoVillageWithTran))
			);
			
			hero.view.runAction(CCSpawn.Actions(					
				new CCMoveTo(0.3f,toPos),
				CCSequence.Actions(
					new CCDelayTime(0.3f),
					new CCFadeOut(0.4f)
				)
			));
		}
		
		void gotoVillageWithTran()
		{
			PPTransaction.StartTransaction(new GoSceneCallback(gotoVillage));
		}
		
		void gotoVillage()
		{
			HeroModel hero = DataManager.Instance.hero;
			// Saves the village's pixel position as the hero's current position before the scene
			// changes.
			hero.currentPosition = _position + new Vector2(0, 0f);
			DataManager.Instance.saveHero(hero);
			DataManager.Instance.saveMap(_map.model);
			ResourcesManager.UnloadMapResourcesToCity(_map.model.theme);
			// Uses replaceScene, so the map scene is swapped out rather than pushed.
			CCScene scene = VillageScene.Scene(_map.model, _model, _position, true);
			CCDirector.sharedDirector.replaceScene(scene);
		}
	}
}
