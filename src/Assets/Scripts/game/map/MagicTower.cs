/*
 * Puts a hut on the map where the hero may learn one random spell. On entry the hero waits, and
 * the hut picks one of four dialogs. A visited hut says so. Otherwise a spell is taught if the
 * hero has a free slot and an unlearned spell remains. Failing that, it says no spells are left or
 * no slots are free. Each dialog sits in a DialogLayerNoEvent whose close callback, onCloseDialog,
 * resets the hero stored in _hero. The OK button's closeDialog also resets the status and posts
 * the close event.
 */
using UnityEngine;
using System.Collections.Generic;
using BBGamelib;
using System;
using System.Linq;
using SimpleJSON;

namespace game.map
{
	public class MagicTower : MoviePlacement
	{
		const float TITLE_SIZE = 18f, FONT_SIZE = 18f;
		game.model.MagicTowerModel _model;
		/// <summary>
		/// Set in onHeroEnter and cleared in onCloseDialog, so it is non-null only while a dialog
		/// is open.
		/// </summary>
		HeroLogic _hero;
		
		public MagicTower(game.model.MagicTowerModel model)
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
			_viewBounds = new Rect(-dif.x / 2, -dif.y / 2, dif.x, dif.y * 3);	
			_touchBounds = new Rect(0, 0, 0, 0);
			
			////////////////////
			//
			// logic bounds
			//
			_colliderBounds = new Rect(0, 0, 0, 0);
			Vector2 tileSize = MapUtils.TileSize;
			// Enter zone is one tile wide and 40% of a tile tall, lying just below the position: a
			// 100x50 tile gives (-50, -20, 100, 20).
			_enterBounds = new Rect(-tileSize.x * 0.5f, -tileSize.y*0.4f, tileSize.x * 1f, tileSize.y * 0.4f);
		}
		protected override CCNode createViewCache()
		{
			_movie = Flash.GetMovie(Flash.BUILDING, "nvwuwu");
			_movie.view.position = _position;
			 
			_movie.loop = true;
			_movie.play();
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			// Setting yMax and then yMin moves each edge separately. With a 60-pixel tile the
			// collider runs from -150 to 180, a height of 330.
			_colliderBounds.yMax = MapUtils.TileSize.y * 3;
			_colliderBounds.yMin = -150f;	
			
			
			
			return _movie.view;
		}
		
		public override void onHeroEnter (HeroLogic hero)
		{
			PPSound.Sound("camp");
			
			hero.wait();
			
			
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingMagicTower;
			_hero = hero;
			
			BBFlashMovie dialog = Flash.GetMovie(Flash.UI_BLUE, "fcdlb");
			dialog.gotoAndStop(0);
			// The dialog sits 30 pixels above the screen centre.
			dialog.view.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 30);
			
			DialogLayerNoEvent dialogParent = new DialogLayerNoEvent(onCloseDialog);
			dialogParent.isHolding = true;
			dialogParent.addChild(dialog.view);
			
			// The visited check comes first, so a hut that has already taught a spell never
			// teaches another.
			if (_model.isVisited)
			{
				hasVisistedDialog(dialog, hero);
			}
			else if (SharedRules.GetMaxSpell(hero.model) > hero.model.tookSpellIds.Count) 
			{
				string spellId = getRandomUnLearnedSpellId(hero.model);
				if (spellId != null) 
				{
					// Only a granted spell marks the hut visited, so the "no spells" and "no
					// slots" outcomes leave it usable later.
					_model.isVisited = true;
					hero.model.tookSpellIds.Add(spellId);
					learnNewSpellDialog(spellId, dialog, hero);
				}
				else {
					noSpellsToLearnDialog(dialog, hero);
				}
			}
			else 
			{
				noEnoughSlotDialog(dialog, hero);
			}
			
			NSDictionary notification = NSDictionary.DictionaryWithObjectsAndKeys(dialogParent, "dialog");
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, notification);
		}
		
		/// <summary>
		/// Builds the "already taught" text on the dialog and wires OK to closeDialog.
		/// </summary>
		void hasVisistedDialog(BBFlashMovie dialog, HeroLogic hero)
		{
			// Title.
			CCLabelTTF titleLabel = new CCLabelTTF("Witch's Hut".ToUpper(), "fonts/DTLNobelT-Bold.otf", TITLE_SIZE);
			titleLabel.position = new Vector2(0, 120);
			dialog.view.addChild(titleLabel, 100);
			
			CCLabelTTF label = new CCLabelTTF(string.Format(
				"\t\tYou approach the strange hut and observe a witch inside studying an ancient tome.  As you approach, she turns and speaks.  \"You already know that which I would teach you. I can help you no further.\""), "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			label.dimensions = new Vector2(450, 80);
			label.position = new Vector2(0, 40f);
			dialog.view.addChild(label, 100);
			
			BBFlashMovie ok = dialog.getChildByInstanceName("ok");
			// The hero is passed as the touch argument, and closeDialog casts it back.
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view, closeDialog, hero);
			touch.touchBounds = ok.bounds;
			touch.touchPriority = 400;		
		}
		
		/// <summary>
		/// Builds the "nothing left to teach" text on the dialog and wires OK to closeDialog.
		/// </summary>
		void noSpellsToLearnDialog(BBFlashMovie dialog, HeroLogic hero)
		{
			// Title.
			CCLabelTTF titleLabel = new CCLabelTTF("Witch's Hut".ToUpper(), "fonts/DTLNobelT-Bold.otf", TITLE_SIZE);
			titleLabel.position = new Vector2(0, 120);
			dialog.view.addChild(titleLabel, 100);
			
			CCLabelTTF label = new CCLabelTTF(
				"\t\tAn ancient witch appears out of thin air.  \"you have learned all that I could possibly teach you.\", she says.", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			label.dimensions = new Vector2(450, 80);
			label.position = new Vector2(0,50);
			dialog.view.addChild(label, 100);
			
			BBFlashMovie ok = dialog.getChildByInstanceName("ok");
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view, closeDialog, hero);
			touch.touchBounds = ok.bounds;
			touch.touchPriority = 400;		
		}
		
		/// <summary>
		/// Shows the learned spell's icon, name and text, taken from the "spells" asset entry for
		/// spellId.
		/// </summary>
		void learnNewSpellDialog(string spellId, BBFlashMovie dialog, HeroLogic hero)
		{
			JSONNode spell = game.model.DataManager.Instance.asset["spells"][spellId];
			// The explicit string cast reads the JSON node's value.
			string name = (string)spell["name"];
			
			BBFlashMovie spellIcon = Flash.GetMovie(Flash.UI_SAMPLE, spell["ico"].Value);
			spellIcon.gotoAndStop(0);
			spellIcon.view.position = new Vector2(0, 80);
			dialog.view.addChild(spellIcon.view,100);
			
			CCLabelTTF titleLabel = new CCLabelTTF("Witch's Hut".ToUpper(), "fonts/DTLNobelT-Bold.otf", TITLE_SIZE);
			titleLabel.position = new Vector2(0,140);
			dialog.view.addChild(titleLabel, 100);
		
			CCLabelTTF label = new CCLabelTTF(string.Format(
				"\tAn ancient witch living in a strange hut welcomes you, teaching you {0} for her own inscrutable purposes.",
				name.ToUpper()), "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			label.dimensions = new Vector2(450, 80);
			label.position = new Vector2(0,0);
			dialog.view.addChild(label, 100);
			
			BBFlashMovie ok = dialog.getChildByInstanceName("ok");
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view, closeDialog, hero);
			touch.touchBounds = ok.bounds;
			touch.touchPriority = 400;					
		}
		
		/// <summary>
		/// The OK handler plays the button sound, clears the hero's visiting status and asks
		/// DialogLayer to close.
		/// </summary>
		void closeDialog(object heroObj)
		{PPSound.SoundBtn();
			HeroLogic hero = heroObj as HeroLogic;
			hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this, null);
		}
		
		/// <summary>
		/// Builds the "spell book full" text on the dialog and wires OK to closeDialog.
		/// </summary>
		void noEnoughSlotDialog(BBFlashMovie dialog, HeroLogic hero)
		{
			// Title.
			CCLabelTTF titleLabel = new CCLabelTTF("Witch's Hut".ToUpper(), "fonts/DTLNobelT-Bold.otf", TITLE_SIZE);
			titleLabel.position = new Vector2(0, 120);
			dialog.view.addChild(titleLabel, 100);
			
			CCLabelTTF label = new CCLabelTTF(
				"\t\tUnfortunately, your Spell Book has not enough slots to record the spell with.", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			label.dimensions = new Vector2(450, 80);
			label.position = new Vector2(0, 50f);
			dialog.view.addChild(label, 100);
			
			BBFlashMovie ok = dialog.getChildByInstanceName("ok");
			BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view, closeDialog, hero);
			touch.touchBounds = ok.bounds;
			touch.touchPriority = 400;
		}
		
		/// <summary>
		/// Gathers every spell that is not noRandom and not yet taken by the hero, then returns one
		/// at random, or null if the list is empty.
		/// </summary>
		string getRandomUnLearnedSpellId(game.model.HeroModel hero)
		{
			List<string> spellIds = new List<string>();
			var spells = game.model.DataManager.Instance.asset["spells"];
			foreach (var spellId in spells.Keys) {		
				var spell = spells[spellId];
				bool noRandom = spell["noRandom"].AsBool;
				
				if (noRandom == false) {
					if (hero.tookSpellIds.Contains(spellId)) {
						continue;
					}
					spellIds.Add(spellId);
				}
			}
			
			if (spellIds.Any()) {
				// Range with int arguments excludes Count, so the index stays in range.
				return spellIds[UnityEngine.Random.Range(0, spellIds.Count)];
			}
			return null;
		}
		
		/// <summary>
		/// Runs when DialogLayerNoEvent closes and clears the hero status even if OK was not
		/// pressed.
		/// </summary>
		void onCloseDialog()
		{
			_hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
			_hero = null;
		}
	}
}
