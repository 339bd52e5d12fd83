/*
 * Builds the map-screen overlay: a hero panel at the top, a bottom bar with five army slots and
 * menu buttons, a clock at the top right, and a pop layer for dialogs. Hero stats and army slots
 * are redrawn from the hero model when HeroLogic and currency notifications arrive; observers
 * exist only between onEnter and onExit. Each button toggles its dialog through the shared _status
 * field, clearing _popLayer before opening anything new. Portal, spells book and settings dialogs
 * also turn off input on this layer and the map view and pause their timers; onPausedDialogClosed
 * undoes all four.
 */
using BBGamelib;
using UnityEngine;
using game.model;

namespace game.map
{
	public class MapUI : CCLayerRGBA
	{
		private const int Z_LABEL = 2000;
		private const int Z_BITMAP_LABEL = 1500;
		private const int Z_MONSTER_ICO = 1000;
		/// <summary>
		/// Dialogs sit above the bitmap labels, which sit above the flash artwork added at default
		/// z.
		/// </summary>
		private const int Z_DIALOG = 3000;
		
		private HeroLogic _hero;
		private MapLogic _map;
		
		/// <summary>
		/// Which popup is open; a button whose value is already here closes the popup instead of
		/// reopening it.
		/// </summary>
		private kPopStatus _status;
		/// <summary>
		/// Holds at most one dialog layer, because every opener clears it first.
		/// </summary>
		private CCNode _popLayer;
				
		private CCNodeRGBA _heroInfo;
		private CCNodeRGBA _heroInfoLabelsLayer;
		
		private CCSprite _system;
		
		private BBFlashMovie _expProgress;
		
		private BitmapLabel _moneyLabel;
		private BitmapLabel _diamondLabel;
		private BitmapLabel _expLabel;
		private BitmapLabel _lvLabel;
		
		private BBFlashMovie _uiLink;
		private CCNodeRGBA _uiLinkLabelsLayer;
		
		/// <summary>
		/// One count label per army slot, kept so onArmyChanged can remove the previous label
		/// before drawing a new one.
		/// </summary>
		private BitmapLabel[] _monsterLabels;
		
		/// <summary>
		/// Monster type shown in the open detail dialog; a second tap on that type closes it.
		/// </summary>
		private string _currentMonInfoId;
				
		private Clock _clock;
	
		public MapUI(HeroLogic hero, MapLogic map)
		{
			_hero = hero;
			_map = map;
			this.nameInHierarchy = "MapMUI";
			
			Vector2 size = CCDirector.sharedDirector.winSize;
			
			CCNodeRGBA heroInfo = new CCNodeRGBA();
			heroInfo.cascadeColorEnabled = true;
			this.addChild(heroInfo);
			_heroInfo = heroInfo;
			_heroInfoLabelsLayer = new CCNodeRGBA();
			_heroInfoLabelsLayer.cascadeColorEnabled = true;
			// Labels go on their own layer, not inside the hero panel, so their positions are
			// window coordinates built from heroInfo.position.
			this.addChild(_heroInfoLabelsLayer, Z_BITMAP_LABEL);
			
			BBFlashMovie system = Flash.GetMovie(Flash.UI_MAIN, "toulan");
			system.gotoAndStop(0);
			system.view.position = new Vector2(system.bounds.size.x / 2, 0);
			heroInfo.addChild(system.view);
			// Lifts the panel so its scaled half-height fits under the top edge of the window.
			heroInfo.position = new Vector2(0, size.y - system.bounds.size.y / 2 * system.view.scaleY);
			
			_expProgress = system.getChildByInstanceName("jy").getChildByInstanceName("jinyantiao");
			
			// The shown level is the model level plus one, padded to two digits: model level 4
			// shows "05".
			_lvLabel = new BitmapLabel(string.Format("{0:00}", hero.model.level + 1), "map-font1");
			_lvLabel.anchorPoint = new Vector2(0, 0.5f);
			_lvLabel.scale = 0.7f;
			_lvLabel.position = heroInfo.position + new Vector2(160, 13);
			_heroInfoLabelsLayer.addChild(_lvLabel, Z_BITMAP_LABEL);
			
			_expLabel = new BitmapLabel(string.Empty, "map-font1");
			_expLabel.scale = 0.7f;
			_expLabel.position = heroInfo.position + new Vector2(180, -13);
			_heroInfoLabelsLayer.addChild(_expLabel, Z_BITMAP_LABEL);
			
			_moneyLabel = new BitmapLabel(string.Format("{0}", hero.model.money), "map-font1");
			_moneyLabel.scale = 0.7f;;
			// Anchored at the right edge so longer amounts grow leftwards from x 320.
			_moneyLabel.anchorPoint = new Vector2(1, 0);			
			_moneyLabel.position = heroInfo.position + new Vector2(320, 10);
			_heroInfoLabelsLayer.addChild(_moneyLabel, Z_BITMAP_LABEL);
			
			_diamondLabel = new BitmapLabel(string.Format("{0}", hero.model.diamond), "map-font1");
			_diamondLabel.scale = 0.7f;;
			_diamondLabel.anchorPoint = new Vector2(1, 0);
			_diamondLabel.position = heroInfo.position + new Vector2(320, -16);
			_heroInfoLabelsLayer.addChild(_diamondLabel, Z_BITMAP_LABEL);
			
			BBUITouch heroInfoTouch = BBUITouch.AddTouchEndToNode(system.view, new BBUITouchEvent.Callback(this.heroInfoButtonClicked));
			heroInfoTouch.touchBounds = system.bounds;
			// Touch priority 600 is shared by every button here; the backpack dialog layer uses
			// 601.
			heroInfoTouch.touchPriority = 600;
			
			_uiLink = Flash.GetMovie(Flash.UI_MAIN, "uilink");
			_uiLink.gotoAndStop(0);
			_uiLink.view.position = new Vector2(size.x / 2, 0);
			this.addChild(_uiLink.view);
			
			_uiLinkLabelsLayer = new CCNodeRGBA();
			_uiLinkLabelsLayer.cascadeColorEnabled = true;
			this.addChild(_uiLinkLabelsLayer, Z_BITMAP_LABEL);
			
			// The array and _uiLinkLabelsLayer must exist before onArmyChanged runs, since it
			// fills the array and adds labels to that layer.
			_monsterLabels = new BitmapLabel[5];
			this.onArmyChanged(null);
			
			for (int i = 0; i < 5; ++i)
			{
				BBFlashMovie tou = _uiLink.getChildByInstanceName(string.Format("tou{0:00}", i + 1));
				// The slot index is passed to the callback and comes back as the boxed int read in
				// onMonsterIcoClicked.
				BBUITouch utouch = BBUITouch.AddTouchEndToNode(tou.view, new BBUITouchEventWithParam.Callback(this.onMonsterIcoClicked), i);
				utouch.touchPriority = 600;
			}
			
			BBFlashMovie btnBeibao = _uiLink.getChildByInstanceName("beibao");
			BBUITouch backpackTouch = BBUITouch.AddTouchEndToNode(btnBeibao.view, new BBUITouchEvent.Callback(this.backpackButtonClicked));
			backpackTouch.touchPriority = 600;
			
			BBFlashMovie btnShu = _uiLink.getChildByInstanceName("shu");
			BBUITouch shuTouch = BBUITouch.AddTouchEndToNode(btnShu.view, this.spellsbookButtonClicked);
			shuTouch.touchPriority = 600;
			
			BBFlashMovie btnLushi = _uiLink.getChildByInstanceName("lushi");
			BBUITouch lushiTouch = BBUITouch.AddTouchEndToNode(btnLushi.view, this.portalButtonClicked);
			lushiTouch.touchPriority = 600;
			
			BBFlashMovie btnShezhi = _uiLink.getChildByInstanceName("shezhi");
			BBUITouch settingTouch = BBUITouch.AddTouchEndToNode(btnShezhi.view, new BBUITouchEvent.Callback(this.onSettingButtonClicked));
			settingTouch.touchPriority = 600;
			
			_clock = new Clock(map, this, hero);
			_clock.position = size - new Vector2(100, 100);
			this.addChild(_clock);
			
			_popLayer = new CCNode();
			this.addChild(_popLayer, Z_DIALOG);
			_status = kPopStatus.unselected;
			
			// Sets the exp label and bar once at startup, since observers are only added in
			// onEnter.
			this.onExpChanged(null);
		}
		
		public CCNodeRGBA heroInfo
		{
			get { return _heroInfo; }
		}
		
		public CCNodeRGBA heroInfoLabelsLayer
		{
			get { return _heroInfoLabelsLayer; }
		}
		
		public BBFlashMovie uiLink
		{
			get { return _uiLink; }
		}
		
		public CCNodeRGBA uiLinkLabelsLayer
		{
			get { return _uiLinkLabelsLayer; }
		}
		
		public Clock clock
		{
			get { return _clock; }
		}
		
		public CCNode popLayer
		{
			get { return _popLayer; }
		}
		
		public override void onEnter()
		{
			base.onEnter();
			
			NSNotificationCenter.defaultCenter.addObserver(this, this.onArmyChanged, HeroLogic.EVENT_ARMY_CHANGED, null);
			NSNotificationCenter.defaultCenter.addObserver(this, this.onMoneyChanged, HeroLogic.EVENT_MONEY_CHANGED, null);
			NSNotificationCenter.defaultCenter.addObserver(this, this.onExpChanged, HeroLogic.EVENT_EXP_CHANGED, null);
			NSNotificationCenter.defaultCenter.addObserver(this, this.onLvChanged, HeroLogic.EVENT_LV_CHANGED, null);
			// Leadership changes reuse onArmyChanged so the per-slot colour, which depends on the
			// hero model, is recomputed.
			NSNotificationCenter.defaultCenter.addObserver(this, this.onArmyChanged, HeroLogic.EVENT_LEADERSHIP_CHANGED, null);			
			NSNotificationCenter.defaultCenter.addObserver(this, this.onDiamondsChanged, "StoreKit.EVENT_CURRENCY_CHANGED", null);
		    this.cascadeColorEnabled = true;
		}
		
		public override void onExit()
		{
			// Removes every observer this layer added in onEnter, so callbacks stop once it leaves
			// the scene.
			NSNotificationCenter.defaultCenter.removeObserver(this);
			
			base.onExit();
		}
		
		private void portalButtonClicked()
		{
			// The portal dialog cannot be opened while the hero is visiting anything.
			if (_hero.visitingStatus != HeroLogic.kVisitingStatus.NoVisiting)
			{
				return;
			}
			
			if (_status == kPopStatus.portal)
			{
				_popLayer.removeAllChildrenAndCleanup(true);
				_status = kPopStatus.unselected;
				return;
			}
			
			PPSound.SoundBtn();
			
			_popLayer.removeAllChildrenAndCleanup(true);
			_status = kPopStatus.portal;
			
			// Input and timers on both this overlay and the map stay off until
			// onPausedDialogClosed turns them back on.
			MapUtils.TurnOff(this);
			MapUtils.TurnOff(_map.view);
			Cocos2dUtils.PauseTimersForHierarchy(_map.view);
			Cocos2dUtils.PauseTimersForHierarchy(_clock);
			
			var btnLushi = _uiLink.getChildByInstanceName("lushi");
			var dlg = new PortalDialog(_hero, _map.model);
			// Puts the dialog's lowest edge 100 units above the button's origin, in window
			// coordinates.
			dlg.position = btnLushi.view.convertToWorldSpace(new Vector2(0, 100 - dlg.movieBounds.yMin));
			
			var ul = new DialogLayerNoEvent(this.onPausedDialogClosed);
			ul.isHoldingAfterRemoved = true;
			ul.addChild(dlg);
			_popLayer.addChild(ul);
		}
		
		private void backpackButtonClicked()
		{
			if (_status == kPopStatus.backpack)
			{
				_popLayer.removeAllChildrenAndCleanup(true);
				_status = kPopStatus.unselected;
				return;
			}
			
			PPSound.SoundBtn();

			_popLayer.removeAllChildrenAndCleanup(true);
			_status = kPopStatus.backpack;
			
			BBFlashMovie btnBeibao = _uiLink.getChildByInstanceName("beibao");
			Backpack dlg = new Backpack();
			dlg.position = btnBeibao.view.convertToWorldSpace(new Vector2(0, 100 - dlg.movieBounds.yMin));
			
			DialogLayerNoEvent ul = new DialogLayerNoEvent(this.onDialogClosed);
			ul.touchPriority = 601;
			ul.isHoldingAfterRemoved = true;
			ul.addChild(dlg);
			_popLayer.addChild(ul);
		}
		
		private void spellsbookButtonClicked()
		{
			// This sound plays before the toggle check, so it sounds on closing as well as
			// opening.
			PPSound.Sound("ui-open-spellsbook");
			
			if (_status == kPopStatus.magicbook)
			{
				_popLayer.removeAllChildrenAndCleanup(true);
				_status = kPopStatus.unselected;
				return ;
			}
			
			_popLayer.removeAllChildrenAndCleanup(true);
			_status = kPopStatus.magicbook;
			
			MapUtils.TurnOff(this);
			MapUtils.TurnOff(_map.view);
			Cocos2dUtils.PauseTimersForHierarchy(_map.view);
			Cocos2dUtils.PauseTimersForHierarchy(_clock);
			
			var layer = new SpellsBook();
			var ul = new DialogLayerNoEvent(this.onPausedDialogClosed);
			ul.isHoldingAfterRemoved = true;
			ul.addChild(layer);
			_popLayer.addChild(ul);
		}
		
		private void onSettingButtonClicked()
		{
			if (_status == kPopStatus.setting)
			{
				_popLayer.removeAllChildrenAndCleanup(true);
				_status = kPopStatus.unselected;
				return;
			}
			
			PPSound.SoundBtn();
			
			_popLayer.removeAllChildrenAndCleanup(true);
			_status = kPopStatus.setting;
			
			MapUtils.TurnOff(this);
			MapUtils.TurnOff(_map.view);
			Cocos2dUtils.PauseTimersForHierarchy(_map.view);
			Cocos2dUtils.PauseTimersForHierarchy(_clock);
			
			var dlg = new MapPause(_map.model);
			var ul = new DialogLayerNoEvent(this.onPausedDialogClosed);
			ul.isHoldingAfterRemoved = true;
			ul.addChild(dlg);
			_popLayer.addChild(ul);
		}
		
		/// <summary>
		/// Shared close callback of the portal, spells book and settings dialogs; it reverses the
		/// TurnOff and pause calls their openers make.
		/// </summary>
		private void onPausedDialogClosed()
		{
			_status = kPopStatus.unselected;
			MapUtils.TurnOn(this);
			MapUtils.TurnOn(_map.view);
			Cocos2dUtils.ResumeTimersForHierarchy(_map.view);
			Cocos2dUtils.ResumeTimersForHierarchy(_clock);
		}
		
		private void heroInfoButtonClicked()
		{
			if (_status == kPopStatus.heroInfo)
			{
				_popLayer.removeAllChildrenAndCleanup(true);
				_status = kPopStatus.unselected;
				return;
			}
			
			PPSound.SoundBtn();

			_popLayer.removeAllChildrenAndCleanup(true);
			_status = kPopStatus.heroInfo;

			HeroInfo dlg = new HeroInfo(_hero.model);
			// Subtracting xMin aligns the dialog's left edge with the panel origin; subtracting 39
			// + yMax puts its top edge 39 units below it.
			dlg.position = _heroInfo.position - new Vector2(dlg.movieBounds.xMin, 39 + dlg.movieBounds.yMax);
			DialogLayerNoEvent ul = new DialogLayerNoEvent(this.onDialogClosed);
			ul.addChild(dlg);
			_popLayer.addChild(ul);
		}

		private void onMoneyChanged(NSNotification no)
		{
			_moneyLabel.text = string.Format("{0}", _hero.model.money);
		}
		
		private void onExpChanged(NSNotification no)
		{
			// Percent of the exp needed for the next level, capped at 100: 150 exp of 600 gives
			// 25, shown as "25%" with the bar at scaleX 0.25.
			float percent = 100.0f * _hero.model.exp / SharedRules.GetHeroExpForNextLevel(_hero.model.level + 1);
			percent = Mathf.Min(100.0f, percent);
			_expLabel.text = string.Format("{0}%", Mathf.FloorToInt(percent));
			_expProgress.view.scaleX = percent / 100;
		}
		
		private void onLvChanged(NSNotification no)
		{
			_lvLabel.text = string.Format("{0:00}", _hero.model.level + 1);
			float percent = 100.0f * _hero.model.exp / SharedRules.GetHeroExpForNextLevel(_hero.model.level + 1);
			_expLabel.text = string.Format("{0}%", Mathf.FloorToInt(percent));
			_expProgress.view.scaleX = percent / 100;
		}
		
		private void onDiamondsChanged(NSNotification no)
		{
			_diamondLabel.text = string.Format("{0}", _hero.model.diamond);
		}

		/// <summary>
		/// Rebuilds all five slots from the army list: slots up to the monster count show that
		/// monster's frame and count, the rest show frame "non" and lose their userObject.
		/// </summary>
		private void onArmyChanged(NSNotification no = null)
		{
			int monCount = _hero.model.army.monsters.Count;
			for (int i = 0; i < 5; ++i)
			{
				if (_monsterLabels[i] != null)
				{
					_monsterLabels[i].removeFromParent();
				}
				
				BBFlashMovie tou = _uiLink.getChildByInstanceName(string.Format("tou{0:00}", i + 1));
				
				if (i < monCount)
				{
					MonsterModel mon = _hero.model.army.monsters[i];
					// The slot's monster is stored on its view so a tap can find it without
					// indexing the army again.
					tou.view.userObject = mon;
					tou.gotoAndStop(mon.asset["flash"].Value);
					
					BitmapLabel label = new BitmapLabel(mon.num.ToString(), "map-font2");
					// The icon position is converted to window space because the label lives on
					// _uiLinkLabelsLayer, not inside the flash movie.
					label.position = tou.view.parent.convertToWorldSpace(tou.view.position + new Vector2(35, -36));
					label.anchorPoint = new Vector2(1, 0);
					_uiLinkLabelsLayer.addChild(label);
					
					_monsterLabels[i] = label;
					
					int hp = mon.asset["hp"].AsInt;
					int max = SharedRules.GetMaxCountForAccept(_hero.model, hp);
					// A count at or above the hero's limit for this monster's hp is tinted blue.
					if (mon.num >= max)
					{
						label.color = new Color32(22, 200, 251, 255);
					}
				}
				else
				{
					tou.view.userObject = null;
					tou.gotoAndStop("non");
				}
			}
		}

		private void onMonsterIcoClicked(object obj)
		{
			// Any open popup is cleared first, even when the tapped slot turns out to be empty.
			_popLayer.removeAllChildrenAndCleanup(true);
			int n = (int)obj;
			
			BBFlashMovie tou = _uiLink.getChildByInstanceName(string.Format("tou{0:00}", n + 1));
			object o = tou.view.userObject;
			if (o == null)
			{
				return;
			}
			
			MonsterModel mon = (o as MonsterModel);
			// The toggle compares monster types, not slots, so tapping a second slot holding the
			// same type also closes the dialog.
			if (_currentMonInfoId == mon.type)
			{
				_status = kPopStatus.unselected;
				_currentMonInfoId = null;
				return;
			}

			_currentMonInfoId = mon.type;
			_status = kPopStatus.monInfo;
			
			MonsterDetail dlg = new MonsterDetail(mon);
			Vector2 pos = tou.view.convertToWorldSpace(new Vector2(5, 40 - dlg.dialog.bounds.yMin));
			// Keeps the dialog's left bound from leaving the screen: with xMin -120, x is raised
			// to at least 120.
			pos.x = Mathf.Max(-dlg.dialog.bounds.xMin, pos.x);
			dlg.dialog.view.position = pos;
				
			CCNode ul = new DialogLayerNoEvent(this.onMonsterDetailDialogClosed);
			ul.addChild(dlg);
			_popLayer.addChild(ul);
		}
		
		/// <summary>
		/// Close callback for the detail dialog; clearing the type lets the next tap on that
		/// monster open it again.
		/// </summary>
		private void onMonsterDetailDialogClosed()
		{
			_status = kPopStatus.unselected;
			_currentMonInfoId = null;
		}
		
		private void onDialogClosed()
		{
			_status = kPopStatus.unselected;
		}
		
		/// <summary>
		/// Which popup _status records; unselected means none is open.
		/// </summary>
		private enum kPopStatus
		{
			unselected = 0,
			backpack = 1,
			magicbook = 2,
			portal = 3,
			heroInfo = 5,
			monInfo = 7,
			setting = 8,
		}
	}
}
