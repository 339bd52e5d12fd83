/*
 * Puts a collectible item on the map, gives it to the hero on entry, and shows a dialog describing
 * it. The constructor sets placeholder bounds. createViewCache chooses a random item type the
 * first time it runs, stores it on the model, and loads that type's looping movie. onHeroEnter
 * adds an equip of that type to the hero and marks the item visited, which stops any later view
 * from being built. It then removes the movie, builds the dialog and posts it to DialogLayer. The
 * hero's arrangedItemTypeIds list is shared by every Item, so each random pick skips types already
 * placed elsewhere.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using System;
using BBGamelib;

namespace game.map
{
	public class Item : MoviePlacement
	{
		/// <summary>
		/// Holds the grid, the visited flag and the lazily assigned typeId, which survive view
		/// rebuilds.
		/// </summary>
		game.model.ItemModel	_model;
        public Item(game.model.ItemModel model)
		{
			_model = model;
			
			////////////////////
			//
			// view
			//
			_position = MapUtils.GridToPixels(model.grid)
						 + new Vector2(MapUtils.TileSize.x / 3, MapUtils.TileSize.y * 0.35f);
			// No movie exists until createViewCache runs; the bounds below are placeholders until
			// then.
			_movie = null;
			
			Vector2 dif = MapUtils.GridToPixels(1, 3);
			// Covers an area one grid unit by three wide, and three times that tall, before the
			// real movie bounds are known.
			_viewBounds = new Rect(-dif.x / 2, -dif.y / 2, dif.x, dif.y * 3);	
			_touchBounds = new Rect(0, 0, 0, 0);
			
			////////////////////
			//
			// logic bounds
			//
			_colliderBounds = new Rect(0, 0, 0, 0);
			
			Vector2 tileSize = MapUtils.TileSize;
			// Enter zone is 70% of a tile, centred on the position: a 100x50 tile gives (-35,
			// -17.5, 70, 35).
			_enterBounds = new Rect(-tileSize.x * 0.35f, -tileSize.y*0.35f, tileSize.x * 0.7f, tileSize.y * 0.7f);

		}
		protected override CCNode createViewCache()
		{
			
			// A collected item never gets a view again.
			if (_model.isVisited)
			{
				return null;
			}
			
			// The type is chosen once and kept on the model, so later rebuilds show the same item.
			if (_model.typeId == null)
			{
				_model.typeId = getRandomType();
				// Null when every non-noRandom type is already arranged; the item then stays
				// invisible and untyped.
				if (_model.typeId == null)
				{
					return null;
				}
				game.model.HeroModel hero = game.model.DataManager.Instance.hero;
				// Recording the pick stops other items from choosing the same type.
				hero.arrangedItemTypeIds.Add(_model.typeId);
			}
			_movie = Flash.GetMovie(Flash.ITEMS, _model.typeId);
			_movie.view.position = _position;
			_movie.loop = true;
			_movie.play();
			// Real bounds come from the movie and replace the constructor's placeholders.
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			Vector2 size = _colliderBounds.size;
			// Keeps the movie's width and origin but cuts the collider to a quarter tile tall,
			// e.g. 20 for an 80-pixel tile.
			size.y = MapUtils.TileSize.y / 4;
			_colliderBounds.size = size;
			
			return _movie.view;
		
		}
		
		public override void onHeroEnter (HeroLogic hero)
		{
			base.onHeroEnter (hero);			
			PPSound.SoundChest();
			// The equip is built from typeId, which createViewCache set, before the item is marked
			// visited.
			game.model.EquipModel equip = new game.model.EquipModel(_model.typeId);
			_model.isVisited = true;
			hero.wait();
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingChest;
			hero.model.equips.Add(equip);
			
			// The item vanishes from the map at once, and the zeroed bounds below leave it
			// covering no area.
			_movie.view.removeFromParent();
			_movie = null;
			_viewBounds = new Rect(0,0,0,0);
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			
			
			
			CCNode dialog = new HeroVisitingDialog(hero, false);
			
			// The dialog background.
			BBFlashMovie dialogBg = Flash.GetMovie(Flash.UI_BLUE, "fcdlb");
	        dialogBg.gotoAndStop(0);
	        dialogBg.view.position = CCDirector.sharedDirector.winSize * 0.5f;
	        dialog.addChild(dialogBg.view);
			
			// Item image.
			string typeId = _model.typeId;
			BBFlashMovie item = Flash.GetMovie(Flash.ITEMS, typeId);
	        item.view.position = new Vector2(0, 0);
	        item.loop = true;
	        item.play();
			// Fits the item into 140 pixels of height, capped at 1.2x: a 200-tall movie scales to
			// 0.7, and a 100-tall one to 1.2 rather than 1.4.
			item.view.scale = Mathf.Min(1.2f,  140 /  item.bounds.size.y);
			dialogBg.view.addChild(item.view,100);
			
			// Item name.
	        CCLabelTTF label = new CCLabelTTF(_model.asset["name"].Value.ToUpper(), "fonts/DTLNobelT-Bold.otf", 18f);
	        label.dimensions = new Vector2(360, 100);
			label.position = new Vector2(0f,130);
	        dialogBg.view.addChild(label, 1000);
			
			// Item description.
	        CCLabelTTF label2 = new CCLabelTTF(_model.asset["desc"].Value, "fonts/DTLNobelT-Bold.otf", 18f);
			label2.position = new Vector2(0,-40);
	        dialogBg.view.addChild(label2, 1000);
			
			// OK button
			BBFlashMovie ok = dialogBg.getChildByInstanceName("ok");
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view, closeDialog);
			touch.touchBounds = ok.bounds;
			// Priority 400 for the OK button's touch handler.
			touch.touchPriority = 400;
			
			// Notify
			NSDictionary notification = NSDictionary.DictionaryWithObjectsAndKeys(dialog, "dialog");
			// The dialog reaches DialogLayer under the key "dialog"; closeDialog posts the
			// matching close event.
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, notification);
		}
		
		void closeDialog()
		{PPSound.SoundBtn();
			// Only closes the dialog; this method does not change the hero's visiting status.
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this, null);
		}
		
		/// <summary>
		/// Returns a random item type id that is not noRandom and not already arranged, or null if
		/// none is left.
		/// </summary>
		string getRandomType()
		{
			JSONNode items = game.model.DataManager.Instance.asset["items"];
			
			List<string> typeIds = new List<string>();
			int count = 0;
			foreach (string key in items.Keys)
			{
				game.model.HeroModel hero = game.model.DataManager.Instance.hero;
				if (hero.arrangedItemTypeIds.Contains(key))
				{
					continue;
				}
				
				JSONNode item = items[key];
				bool noRandom = item["noRandom"].AsBool;
				
				if (noRandom == false)
				{
					typeIds.Add(key);
					count++;
				}
			}
			
			if(count==0)
			{
				return null;
			}
			
			// Range with int arguments excludes the upper bound, so any of the count candidates
			// can be picked.
			return typeIds[UnityEngine.Random.Range(0, count)];
			
		}
	}
	
}
