/*
 * Puts a resurrection scroll on the map. On entry it adds one to the hero's resurrectScrollsNum,
 * hides the scroll and shows a dialog. The visited flag is set on the first entry and then blocks
 * everything else. createViewCache and takeView both return null for a visited scroll, and a
 * second entry does nothing. The dialog sits in a DialogLayerNoEvent, whose onCloseDialog clears
 * the hero stored in _hero. The OK button's onOkTouched resets the status and posts the close
 * event.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.map
{
	public class Scroll : MoviePlacement
	{
		int 				_level;
		game.model.ScrollModel	_model;
		bool				_isOnLand;
		
		HeroLogic _hero;
		
		public Scroll(game.model.ScrollModel model)
		{
			_model = model;
			
			////////////////////
			//
			// view
			//
			_position = MapUtils.GridToPixels(model.grid)
						 + new Vector2(MapUtils.TileSize.x / 2,  MapUtils.TileSize.y * 0.5f);
			_movie = null;
			
			Vector2 dif = MapUtils.GridToPixels(1, 3);
			_viewBounds = new Rect(-dif.x / 2, -dif.y / 2, dif.x, dif.y*3);	
			_touchBounds = new Rect(0, 0, 0, 0);	

			////////////////////
			//
			// logic bounds
			//
			_colliderBounds = new Rect(0, 0, 0, 0);
			
			Vector2 tileSize = MapUtils.TileSize;
			// The enter zone runs from 0.3 of a tile below the position to 0.4 above it: a 100x50
			// tile gives (-35, -15, 70, 35).
			_enterBounds = new Rect(-tileSize.x * 0.35f, -tileSize.y*0.30f, tileSize.x * 0.7f, tileSize.y * 0.7f);
		}
		
		protected override CCNode createViewCache()
		{
			
			if (_model.isVisited)
			{
				return null;
			}

			_movie = Flash.GetMovie(Flash.ITEMS, "juanzhou");
			_movie.view.position = _position;
			
			_movie.loop = true;
			_movie.play();
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			// The collider reaches three tiles above the position and 40 pixels below it.
			_colliderBounds.yMax = MapUtils.TileSize.y * 3;
			_colliderBounds.yMin = -40f;
			return _movie.view;
		}
		
		public override void onHeroEnter (HeroLogic hero)
		{
			if (_model.isVisited)	// For remote hero.
			{	
				return;
			}
			PPSound.SoundChest();
			_hero = hero;
			hero.wait();
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingChest;

            _model.isVisited = true;
			// The movie is hidden, not removed; takeView then returns null for the visited scroll.
			_movie.view.visible = false;
			// The reward is applied before the dialog is built, so it counts even if the dialog is
			// dismissed another way.
			hero.model.resurrectScrollsNum ++;
			
			BBFlashMovie dialogBg = Flash.GetMovie(Flash.UI_BLUE, "fcdlb");
			dialogBg.gotoAndStop(0);
			dialogBg.view.position = CCDirector.sharedDirector.winSize * 0.5f;
			CCNode dialog = new DialogLayerNoEvent(onCloseDialog);
			dialog.addChild(dialogBg.view);
			BBFlashMovie img = Flash.GetMovie(Flash.ITEMS, "juanzhou");
			img.view.position = new Vector2(0,0);
			img.loop = true;
			img.view.scale = 0.8f;
			img.play();
			dialogBg.view.addChild(img.view,100);
			
			CCLabelTTF label = new CCLabelTTF("Resurrection scroll".ToUpper(), "fonts/DTLNobelT-Bold.otf", 18f);
			label.position = new Vector2(0,130);
			dialogBg.view.addChild(label, 100);
			
			CCLabelTTF label2 = new CCLabelTTF("Allow you resurrect your whole army in battle.", "fonts/DTLNobelT-Bold.otf", 18f);
			label2.dimensions = new Vector2(450, 80);
			label2.position = new Vector2(0,-30);
			dialogBg.view.addChild(label2, 100);
			
			BBFlashMovie ok = dialogBg.getChildByInstanceName("ok");
			// The hero is passed as the touch argument, and onOkTouched casts it back.
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view, onOkTouched, hero);
			touch.touchBounds = ok.bounds;
			touch.touchPriority = 400;
			
			// Notify
			NSDictionary notification = NSDictionary.DictionaryWithObjectsAndKeys(dialog, "dialog");
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, notification);
		}
		
		void onOkTouched(object heroObj)
		{
			PPSound.SoundBtn();
			HeroLogic hero = heroObj as HeroLogic;
			hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this, null);
		}

		/// <summary>
		/// Returns null for a visited scroll, so no view is taken or created after pickup.
		/// </summary>
		public override CCNode takeView(bool createIfNeed) {
			if (_model.isVisited) {
				return null;
			}
			return base.takeView(createIfNeed);
		}
		
		void onCloseDialog()
		{
			_hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
			_hero = null;
		}
		
	}
}
