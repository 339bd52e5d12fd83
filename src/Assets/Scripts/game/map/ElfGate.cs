/*
 * A gate on the map that blocks the hero unless the hero carries an equip whose typeId is
 * "dadizhifu". On entry it flips to face the hero, holds the hero and opens a dialog. With that
 * equip, the dialog's close callback marks the gate visited and fades it out. Without it, closing
 * only frees the hero. Once visited, createViewCache builds no view, so the gate no longer
 * appears. The OK button's closeDialog releases the loaded UI frames and posts the close
 * notification.
 */
using System;
using game.model;
using UnityEngine;
using BBGamelib;
namespace game.map
{
	public class ElfGate:MoviePlacement
	{
		private const string IMAGE = "images/ui_entity";
		ElfGateModel
			_model;
		public ElfGate (ElfGateModel model,MapModel map) : base()
		{
			_model = model;
			// Anchor point: the tile centre, 10 pixels lower.
			_position = MapUtils.GridToPixels(model.grid) + MapUtils.TileSize*0.5f+new Vector2(0,-10);
			_movie = null;
			Vector2 tileSize = MapUtils.GridToPixels(1,1);
			_viewBounds = new Rect(-tileSize.x/2,-tileSize.y/2,tileSize.x,tileSize.y);
			_touchBounds = new Rect(0,0,0,0);
			_colliderBounds = new Rect(0,0,0,0);
			// The placeholder enter area is the lower half of the tile. createViewCache replaces
			// it once the movie exists.
			_enterBounds = new Rect(-tileSize.x*0.5f,-tileSize.y*0.5f,tileSize.x*1,tileSize.y*0.5f);
		}
		public ElfGateModel model{
			get{ return _model;}
		}
		protected override CCNode createViewCache ()
		{
			// A visited gate produces no view.
			if (_model.isVisited)
				return null;

			_movie = Flash.GetMovie(Flash.ITEMS,"dimogushu");
			_movie.loop = true;
			_movie.play();
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			_colliderBounds.yMax = MapUtils.TileSize.y/2;
			_colliderBounds.yMin = -60;
			// The enter area is the collider grown by 50 horizontally and 30 vertically on every
			// side, so the collider's -60 bottom becomes -90.
			_enterBounds = _colliderBounds;
			_enterBounds.min -= new Vector2(50,30);
			_enterBounds.max += new Vector2(50,30);

			return _movie.view;
		}
		public override void onHeroEnter (HeroLogic hero)
		{
			// Mirrors the gate when the hero is left of it. Nothing here sets scaleX back to 1.
			if (FloatUtils.Small(hero.view.positionX,_position.x))
				_movie.view.scaleX = -1;
			if (_model.isVisited)
			{
				return;
			}
			PPSound.Sound("camp");
			hero.wait();
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingElfGate;

			CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);
			BBFlashMovie clip = Flash.GetMovie(Flash.UI_BLUE,"fcdlb");
			clip.gotoAndStop(0);
			clip.view.position = CCDirector.sharedDirector.winSize/2 + new Vector2(0,20);
			BBUITouch btouch = BBUITouch.AddTouchEndToNode(clip.view);
			btouch.touchBounds = clip.bounds;
			btouch.touchPriority = 499;
			CCNode dialog = null;
			bool hasBattleAxe = false;
			// Stops at the first equip with the matching typeId.
			foreach (EquipModel equip in hero.model.equips)
			{
				if (equip.typeId == "dadizhifu")
				{
					hasBattleAxe = true;
					break;
				}
			}
			CCLabelTTF title = new CCLabelTTF("Dendroid Guard".ToUpper(),"fonts/DTLNobelT-Bold.otf",24);
			title.position = new Vector2(0,120);
			clip.view.addChild(title,100);
			if (hasBattleAxe)
			{
				// With the equip, the gate is marked visited only in this close callback. The hero
				// is freed after the 0.3 s fade ends.
				dialog = new DialogLayerNoEvent(()=>{
					PPSound.Sound("fade");
					_model.isVisited = true;
					_movie.view.runAction(new CCSequence(new CCFadeOut(0.3f),new CCCallBlock(()=>{
						_movie.view.visible = false;
						hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
					})));
				});
				CCLabelTTF label = new CCLabelTTF(
					"Upon your approach, you cut down the ancient guard tree with [ANCIENT AXE], and find a secret path.",
					"fonts/DTLNobelT-Bold.otf",18);
				label.dimensions = new Vector2(450,80);
				label.position = new Vector2(0,40);
				clip.view.addChild(label,500);
			}
			else
			{
				// Without the equip, closing only frees the hero, and the gate stays.
				dialog = new DialogLayerNoEvent(()=>{
					hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
				});
				BBFlashMovie axe = Flash.GetMovie(Flash.UI_ENTITY,"baoge");
				axe.gotoAndStop("dadizhifu");
				axe.view.position = new Vector2(0,50);
				clip.view.addChild(axe.view,100);
				CCLabelTTF label = new CCLabelTTF(
					"\t\tThe ancient guards prevent you from entering unless you have a [ANCIENT AXE].",
					"fonts/DTLNobelT-Bold.otf",18);
				label.dimensions = new Vector2(450,80);
				label.position = new Vector2(0,-30);
				clip.view.addChild(label,100);
			}
			BBFlashMovie ok = clip.getChildByInstanceName("ok");
			// The hero is bound into the callback and cast back in closeDialog.
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view,closeDialog,hero);
			touch.touchBounds = ok.bounds;
			touch.touchPriority = 400;
			dialog.addChild(clip.view);
			NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(dialog,"dialog");
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG,this,param);
		}
		/// <summary>
		/// Releases the frames loaded in onHeroEnter, frees the hero, then asks the dialog layer to
		/// close, which runs the dialog's own callback.
		/// </summary>
		void closeDialog(object heroObj)
		{
			PPSound.SoundBtn();
			CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
			Flash.RemoveFlashCache(Flash.UI_ENTITY);
			HeroLogic hero = (HeroLogic)heroObj;
			hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG,this,null);
		}
	}
}
