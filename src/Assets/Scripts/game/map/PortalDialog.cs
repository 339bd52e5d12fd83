/*
 * Shows the world-selection dialog, in which each stage in the asset table is a button that is on
 * if the stage is unlocked and off if it is not. Picking an enabled stage removes the dialog's
 * holder, points the hero model at that stage with no map and a zero position, fades the hero out
 * and runs portal inside a transaction. Portal saves hero and map, unloads the current theme's
 * resources and presents a new map scene. The sprite frames and flash cache loaded for the dialog
 * are released again in onExit.
 */
using System;
using game.model;
using BBGamelib;
using UnityEngine;
using SimpleJSON;

namespace game.map
{
	public class PortalDialog : CCNode
	{
		private const string IMAGE = "images/ui_entity";
		
		private HeroLogic _hero;
		private MapModel _map;
		
		private BBFlashMovie _dialog;

		public PortalDialog(HeroLogic hero, MapModel map)
		{
			_hero = hero;
			_map = map;
			
			// Loaded here and removed in onExit, so the frames live only as long as this node is
			// on stage.
			CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);
			
			_dialog = Flash.GetMovie(Flash.UI_ENTITY, "worlds");
			_dialog.gotoAndStop(0);
			
			addChild(_dialog.view);
			
			// A handler-less touch over the whole dialog at priority 499 takes taps that miss
			// every stage button.
			BBUITouch touch = BBUITouch.AddTouchEndToNode(_dialog.view, null);
			touch.touchBounds = _dialog.bounds;
			touch.touchPriority = 499;
			
			JSONNode stages = DataManager.Instance.asset["stages"];
			foreach (string stageStr in stages.Keys)
			{
				JSONNode stage = stages[stageStr];
				// Stage keys must parse as byte values from 0 to 255; stage 5 looks for the child
				// "world05".
				int stageNo = byte.Parse(stageStr);
				BBFlashMovie btn = _dialog.getChildByInstanceName(string.Format("world{0:00}", stageNo));
			
				// Stage 1 is always open; other stages need an entry in unlockedStages unless
				// Config.DEBUG is set.
				if (stageNo == 1 || _hero.model.unlockedStages.Contains(stageNo) || Config.DEBUG)
				{
					btn.gotoAndStop("on");
					
					CCLabelTTF lbl = new CCLabelTTF(stage["name"].Value.ToUpper(), "fonts/DTLNobelT-Bold.otf", 16);
					lbl.anchorPoint = new Vector2(0, 0.5f);
					lbl.position = btn.view.position + new Vector2(btn.bounds.xMin + 10, 0);
					lbl.opacityModifyRGB = false;
					// int.MaxValue as the z-order puts the name above every other child of the
					// dialog.
					_dialog.view.addChild(lbl, int.MaxValue);
					
					// The stage number goes to the handler as the touch's argument and comes back
					// boxed as an int.
					BBUITouch o = BBUITouch.AddTouchEndToNode(btn.view, portalWithStage, stageNo);
					o.touchBounds = btn.bounds;
					o.touchPriority = 400;
				}
				else
				{
					btn.gotoAndStop("off");
				}
			}
		}

		public override void onExit()
		{
			CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
			Flash.RemoveFlashCache(Flash.UI_ENTITY);
			
			base.onExit();
		}

		private void portalWithStage(object stageObject)
		{
			
			parent.removeFromParent();
			
			int stage = (int)stageObject;
			// Boats are cleared only when the stage actually changes; choosing the current stage
			// keeps them.
			if (stage != _hero.model.currentStage)
			{
				_map.boats.Clear();
			}
			
			_hero.model.currentStage = stage;
			_hero.model.currentMap = null;
			// A null map and zero position make the hero start the chosen stage afresh.
			_hero.model.currentPosition = Vector2.zero;
			
			// hero hide
			_hero.view.runAction(new CCFadeOut(0.6f));
			
			PPTransaction.StartTransaction(portal);
		}
		
		private void portalWithTran()
		{
			_hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingTransaction;
			PPTransaction.StartTransaction(portal);
		}

		private void portal()
		{
			NSNotificationCenter.defaultCenter.postNotification(MapMain.EVENT_SCENE_TO_EXIT, this);
			
			DataManager.Instance.saveHero(_hero.model);
			DataManager.Instance.saveMap(_map);
			
			// unload resources
			ResourcesManager.UnloadMapResourcesToPortal(_map.theme);
			
			// A new scene is built instead of going back to the old one, so the map is loaded
			// again from the saved state.
			CCDirector.sharedDirector.presentScene(MapMain.Scene(true));
		}

		public Rect movieBounds
		{
			get{return _dialog.bounds;}
		}
	}
	
	
}
