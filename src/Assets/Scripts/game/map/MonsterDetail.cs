/*
 * Builds the info panel for one army unit from its JSON asset: an animated icon, a count against
 * the hero's limit, stat rows, one row per special flag and a dismiss button. Dismissing runs in
 * three stages: the touch handler removes the panel's parent and posts a yes/no confirmation
 * dialog; YES removes the unit from the hero's army and posts the army-changed and close-dialog
 * events; NO only closes the dialog. setMonScale sizes the icon in both the panel and the
 * confirmation dialog.
 */
using game.model;
using BBGamelib;
using UnityEngine;
using SimpleJSON;

namespace game.map
{
	public class MonsterDetail : CCNode
	{
		private const int FONT_SIZE = 18;
		
		/// <summary>
		/// Kept so the touch handlers, which run after the constructor, can reach the same unit.
		/// </summary>
		private MonsterModel _mon;
		public BBFlashMovie dialog;

		public MonsterDetail(MonsterModel mon)
		{
			_mon = mon;
			
			dialog = Flash.GetMovie(Flash.UI_BLUE, "sbxingxi");
			dialog.gotoAndStop(0);
			addChild(dialog.view);
			
			HeroModel hero = DataManager.Instance.hero;
			JSONNode asset = mon.asset;
			
			// The asset's flash key is used twice: as the monster movie name and as the frame
			// label of the name movie.
			string flash = asset["flash"].Value;
			BBFlashMovie icon = Flash.GetMovie(Flash.MONSTERS, flash);
			icon.view.position = new Vector2(-100, 40);
			icon.loop = true;
			icon.gotoAndPlay("wait_start", "wait_end");
			
			dialog.view.addChild(icon.view, 100);
			// Scaling runs after the icon is attached; setMonScale reads only the icon's bounds
			// and the unit type.
			setMonScale(mon, icon, 120);
			
			BBFlashMovie nameMov = dialog.getChildByInstanceName("monname");
			nameMov.gotoAndStop(flash);
			
			// num
			int hp = asset["hp"].AsInt;
			// The upper limit comes from the hero and the unit's HP; the label reads
			// "count/limit", e.g. "12/20".
			int numMax = SharedRules.GetMaxCountForAccept(hero, hp);
			string numStr = string.Format("{0}/{1}", mon.num, numMax);
			CCLabelTTF numLbl = new CCLabelTTF(numStr, "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			numLbl.position = icon.view.position + new Vector2(0, -20);
			dialog.view.addChild(numLbl, 100);
			// A full stack, where count has reached the limit, is tinted blue.
			if (mon.num >= numMax)
			{
				numLbl.color = new Color32(22, 200, 251, 255);
			}
			
			// hp
			float xAlign = 55;
			CCLabelTTF hpLbl = new CCLabelTTF(string.Format("HP: {0}", hp), "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			hpLbl.anchorPoint = new Vector2(0, 0.5f);
			hpLbl.position = new Vector2(xAlign, 128);
			dialog.view.addChild(hpLbl, 100);
			
			// damage
			CCLabelTTF damage = new CCLabelTTF(string.Format("ATTACK: {0}-{1}", asset["damageMin"].Value, asset["damageMax"].Value), "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			damage.anchorPoint = new Vector2(0, 0.5f);
			damage.position = new Vector2(xAlign, 76);
			dialog.view.addChild(damage, 100);
			
			// speed
			float speed = asset["speed"].AsFloat;
			// The shown speed is double the asset value: an asset speed of 1.5 is shown as "SPEED:
			// 3".
			CCLabelTTF speedLbl = new CCLabelTTF(string.Format("SPEED: {0}", speed*2), "fonts/DTLNobelT-Bold.otf", 16);
			speedLbl.anchorPoint = new Vector2(0, 0.5f);
			speedLbl.position = new Vector2(xAlign, 23);
			dialog.view.addChild(speedLbl, 100);
			
			// shoot
			int bulletNum = asset["bulletNum"].AsInt;
			// The SHOOT row appears only for units with bullets; otherwise the dialog's own
			// "bullet" graphic is hidden so no empty row is left.
			if (bulletNum > 0)
			{
				CCLabelTTF shootLbl = new CCLabelTTF(string.Format("SHOOT: {0}", bulletNum), "fonts/DTLNobelT-Bold.otf", 16);
				shootLbl.anchorPoint = new Vector2(0, 0.5f);
				shootLbl.position = new Vector2(xAlign, -29);
				dialog.view.addChild(shootLbl, 100);
			}
			else
			{
				dialog.getChildByInstanceName("bullet").view.visible = false;
			}
			
			float specialFontSize = 16;
			
			// special
			bool isFly = asset["fly"].AsBool;
			bool isVampire = asset["blood"].AsBool;
			bool isDragon = asset["dragonScales"].AsBool;
			bool isRegen = asset["regen"].AsBool;
			bool isDeathAttack = asset["isDeathAttack"].AsBool;
			bool isGhostSkeleton = asset["isGhost"].AsBool;
			bool isImmune = asset["isImmune"].AsBool;
			bool isDispell = asset["isDispell"].AsBool;
			// Special rows start at (-190, -40) and each shown row moves the cursor 30 down, so
			// three set flags give rows at y -40, -70 and -100. Flags that are not set leave no
			// gap.
			float xSpecialAlign = -190;
			float ySpecialAlign = -40;
			float specialSpace = 30;
			
			// fly
			if (isFly)
			{
				CCLabelTTF flyLbl = new CCLabelTTF("★Fly: units can fly over any terrian.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				flyLbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				flyLbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(flyLbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// vampire
			if (isVampire)
			{
				CCLabelTTF ivampireLbl = new CCLabelTTF("★Vampire: vampires can drain life from enemies.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				ivampireLbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				ivampireLbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(ivampireLbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// regen
			if (isRegen)
			{
				CCLabelTTF regenLbl = new CCLabelTTF("★Regen: units will regenerate life automatically.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				regenLbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				regenLbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(regenLbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// ghost
			if (isGhostSkeleton)
			{
				CCLabelTTF lbl = new CCLabelTTF("★Ghost: ghosts can recruit from killed enemies.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				lbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				lbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(lbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// demon
			if (isDeathAttack)
			{
				CCLabelTTF lbl = new CCLabelTTF("★Demon: 20% chance to kill half units immediately.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				lbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				lbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(lbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// immune
			if (isImmune)
			{
				CCLabelTTF lbl = new CCLabelTTF("★Magic Immue: units are immune to spells.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				lbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				lbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(lbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// dispell
			if (isDispell)
			{
				CCLabelTTF lbl = new CCLabelTTF("★Dispell: remove all buffs and debuffs from target.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				lbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				lbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(lbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// dragon
			if (isDragon)
			{
				CCLabelTTF lbl = new CCLabelTTF("★Magic Immue: units are immune to spells.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				lbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				lbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(lbl, 100);
				ySpecialAlign -= specialSpace;
				
				lbl = new CCLabelTTF("★Dragon Scales: damage from enemies reduced 50%.", "fonts/DTLNobelT-Bold.otf", specialFontSize);
				lbl.position = new Vector2(xSpecialAlign, ySpecialAlign);
				lbl.anchorPoint = new Vector2(0, 0.5f);
				dialog.view.addChild(lbl, 100);
				ySpecialAlign -= specialSpace;
			}
			
			// dismiss button
			CCLabelTTF dismissLbl = new CCLabelTTF("DISMISS", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			dismissLbl.position = dialog.getChildByInstanceName("dismiss").view.position;
			dialog.view.addChild(dismissLbl, 100);
			// The dismiss handler runs at touch priority 400, the same value used for the YES and
			// NO labels in the confirmation dialog.
			BBUITouch dismissTouch = BBUITouch.AddTouchEndToNode(dismissLbl, onDismissTouch);
			dismissTouch.touchPriority = 400;
			// With one unit left, the button is drawn red and its touch is disabled, so the army
			// can't be emptied from here.
			if (hero.army.monsters.Count == 1)	// last unit can not be dismiss
			{
				dismissLbl.color = Color.red;
				dismissTouch.isTouchEnabled = false;
			}
			
		}

		private void onDismissTouch()
		{
			PPSound.SoundBtn();
			
			// Removes the node that holds this panel before the confirmation is built, so the two
			// dialogs are never on screen together.
			parent.removeFromParent();
			
			BBFlashMovie holder = Flash.GetMovie(Flash.UI_BLUE, "zhaorowushi");
			holder.gotoAndStop(0);
			holder.view.position = CCDirector.sharedDirector.winSize*0.5f + new Vector2(0, 50);
			
			//block
			BBUITouch holderTouch = BBUITouch.AddTouchEndToNode(holder.view, null);
			holderTouch.touchBounds = holder.bounds;
			holderTouch.touchPriority = 499;
			
			// icon
			BBFlashMovie icon = Flash.GetMovie(Flash.MONSTERS, _mon.asset["flash"].Value);
			icon.loop = true;
			icon.gotoAndPlay("wait_start", "wait_end");
			icon.view.position = new Vector2(0, 40);
			setMonScale(_mon, icon, 120);
			holder.view.addChild(icon.view, 100);
			
			// tips
			CCLabelTTF tips = new CCLabelTTF(string.Format("Are you sure you want to dismiss {0}s?", _mon.asset["name"].Value), "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			tips.dimensions = new Vector2(380, 100);
			tips.position = new Vector2(0, 10);
			holder.view.addChild(tips, 100);
			
			// btns
			CCLabelTTF yesLbl = new CCLabelTTF("YES", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			yesLbl.position = holder.getChildByInstanceName("wushi").view.position;
			holder.view.addChild(yesLbl, 100);
			
			CCLabelTTF noLbl = new CCLabelTTF("NO", "fonts/DTLNobelT-Bold.otf", FONT_SIZE);
			noLbl.position = holder.getChildByInstanceName("zhaomu").view.position;
			holder.view.addChild(noLbl, 100);
			
			BBUITouch yesTouch = BBUITouch.AddTouchEndToNode(yesLbl, onDismissOkTouch);
			yesTouch.touchPriority = 400;
			
			BBUITouch noTouch = BBUITouch.AddTouchEndToNode(noLbl, onCancelTouch);
			noTouch.touchPriority = 400;
			
			// The dialog layer receives the holder view and isHoldTouch false through this
			// notification.
			NSDictionary data = NSDictionary.DictionaryWithObjectsAndKeys(holder.view, "dialog", false, "isHoldTouch");
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, data);
		}

		private void onDismissOkTouch()
		{
			PPSound.SoundBtn();
			
			HeroModel hero = DataManager.Instance.hero;
			// The army-changed event is posted only after the removal, so listeners see the
			// updated army.
			hero.army.removeMonster(_mon);
			
			NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_ARMY_CHANGED, this);
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this);
		}

		private void onCancelTouch()
		{
			PPSound.SoundBtn();
			NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this);
		}

		/// <summary>
		/// Fits the icon to the given height without ever enlarging it. With height 120 and icon
		/// bounds 200 tall the scale is min(1, 0.6) = 0.6; for type "7" the ratio is multiplied by
		/// 1.3, giving 0.78, still capped at 1.
		/// </summary>
		private void setMonScale(MonsterModel mon, BBFlashMovie ico, float height)
		{
			float maxScale = Mathf.Min(1, height/ico.bounds.size.y);
			if (mon.type == "7")	// more height
			{
				maxScale = Mathf.Min(1, height/ico.bounds.size.y*1.3f);
			}
			
			ico.view.scale = maxScale;
		}
	}
}
