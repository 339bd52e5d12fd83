/*
 * Drives the weekly cycle on the map: a clock movie fills up over a 300-second interval measured
 * from the hero's lastSalaryTime, and tapping it opens the world map. Once the interval runs out
 * and the hero is not visiting anything, update picks a monster type and shows the week dialog,
 * which adds salary and may set a world strike. The same update then refills camps and enhances
 * enemies for that type. Updates begin only after start(), the EVENT_PAUSE_CLOCK and
 * EVENT_RESUME_CLOCK notifications pause and resume it, and the OK button on the dialog restarts
 * the interval.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using BBGamelib;

using SimpleJSON;

using game.model;




namespace game.map {
public class Clock: CCNodeRGBA {
	/// <summary>
	/// Pause and resume are observed by this clock; EVENT_WEEK_CHANGED is posted by
	/// showSalaryDialog when a new week begins.
	/// </summary>
	public const string

	EVENT_PAUSE_CLOCK = "EVENT_PAUSE_CLOCK",

	EVENT_RESUME_CLOCK = "EVENT_RESUME_CLOCK",


	EVENT_WEEK_CHANGED = "EVENT_WEEK_CHANGED";

	/// <summary>
	/// Length of one week in seconds, compared against the UTC time elapsed since
	/// hero.lastSalaryTime.
	/// </summary>
	const int INTERVAL = 300;

	/// <summary>
	/// The last two picked monster types, newest first; getRandomMonsterType excludes them to avoid
	/// repeating a week.
	/// </summary>
	string _preType1;
	string _preType2;

	MapLogic _map;
	MapUI _ui;
	HeroLogic _hero;
	BBFlashMovie _movie;
	BBFlashMovie _clock;
	/// <summary>
	/// Left time of the frame last shown, so update can tell when the displayed frame must change.
	/// </summary>
	int _preLeftTime;
	BBUITouch _mapTouch;

	/// <summary>
	/// Set once in the constructor; without enemies the clock stays hidden and update does nothing.
	/// </summary>
	bool _hasEnemy;

	public Clock(MapLogic map, MapUI ui, HeroLogic hero) {
		cascadeColorEnabled = true;

		_map = map;
		_ui = ui;
		_hero = hero;

		// getLeftTime goes negative once overdue, so it is clamped to 0 for the first frame.
		int leftTime = getLeftTime();
		if(leftTime <= 0) {
			leftTime = 0;
		}

		_movie = Flash.GetMovie(Flash.UI_MAIN, "zhouqi");
		_movie.gotoAndStop(0);
		_clock = _movie.getChildByInstanceName("tm");

		// Maps elapsed time to a frame, e.g. leftTime 150 with 60 frames gives (300-150)/300*60 =
		// frame 30; leftTime 0 gives 60, clamped to the last frame 59.
		int f = Mathf.FloorToInt(Mathf.Min(1f * (INTERVAL - leftTime) / INTERVAL * _clock.totalFrames, _clock.totalFrames - 1));
		_clock.gotoAndStop(f);

		addChild(_movie.view);

		_preLeftTime = leftTime;


		
		// Tapping the clock opens the world map through mapBtnClicked.
		_mapTouch = BBUITouch.AddTouchEndToNode(_movie.view, mapBtnClicked);
		_mapTouch.touchPriority = 600;
		_mapTouch.touchBounds = _movie.bounds;

		NSNotificationCenter.defaultCenter.addObserver(this, OnPauseClockRequest, EVENT_PAUSE_CLOCK);
		NSNotificationCenter.defaultCenter.addObserver(this, OnResumeClockRequest, EVENT_RESUME_CLOCK);

		_hasEnemy = false;
		foreach(Placement p in map.placementLayer.placements) {
			if(p is Enemy) {
				_hasEnemy = true;
				break;
			}
		}
		if(!_hasEnemy) {
			visible = false;
		}
	}

	/// <summary>
	/// Drops both notification observers registered in the constructor.
	/// </summary>
	public override void onExit() {
		NSNotificationCenter.defaultCenter.removeObserver(this);
		base.onExit();
	}

	/// <summary>
	/// Nothing advances until this is called, even though the constructor already shows the current
	/// frame.
	/// </summary>
	public void start() {
		scheduleUpdateWithPriority(0);
	}

	public Rect bounds {
		get {
			return _movie.bounds;
		}
	}

	/// <summary>
	/// Seconds left in the current week; negative when the week is overdue, e.g. 320 seconds
	/// elapsed gives -20.
	/// </summary>
	public int getLeftTime() {
		HeroModel hero = DataManager.Instance.hero;
		double elapsedInterval = (DateTime.UtcNow - hero.lastSalaryTime).TotalSeconds;
		int leftTime = INTERVAL - (int)elapsedInterval;

		return leftTime;
	}
	
	void OnPauseClockRequest(NSNotification no) {
		
		pauseSchedulerAndActions();
	}
	
	void OnResumeClockRequest(NSNotification no) {
		
		resumeSchedulerAndActions();
	}

	public override void update(float dt) {

		if(!_hasEnemy) {
			return;
		}

		int leftTime = getLeftTime();

		// The week has ended; while the hero is busy visiting, the rollover is postponed and the
		// clock is left as is.
		if(leftTime <= 0) {
			if(_hero.visitingStatus != HeroLogic.kVisitingStatus.NoVisiting) {
				return; 
			}

			_hero.wait();

			leftTime = 0;
			
			HeroModel hero = DataManager.Instance.hero;
			// Restarting the interval here stops this branch from firing again on the next frame;
			// onOkBtnTouched restarts it again when the dialog closes.
			hero.lastSalaryTime = DateTime.UtcNow;

			// The old type must be read before it is overwritten so enhanceMonster gets both the
			// old and the new type.
			string preEnhancedType = hero.currentEnhancedType;
			string monType = getRandomMonsterType();

			showSalaryDialog(monType);
			recoverCamps(monType);
			enhanceMonster(preEnhancedType, monType);

			hero.currentEnhancedType = monType;
		}

		int f = Mathf.FloorToInt(Mathf.Min(1f * (INTERVAL - leftTime) / INTERVAL * _clock.totalFrames, _clock.totalFrames - 1));

		// Compared against the last displayed frame, not the last update, so the movie is redrawn
		// only when the frame index changes.
		int pf = Mathf.FloorToInt(Mathf.Min(1f * (INTERVAL - _preLeftTime) / INTERVAL * _clock.totalFrames, _clock.totalFrames - 1));
		if(f != pf) {
			_clock.gotoAndStop(f);
			_preLeftTime = leftTime;
		}
	}

	/// <summary>
	/// Collects the distinct monster types of all enemy armies and picks one at random, excluding
	/// the last two picks when enough types remain. E.g. types A, B, C with _preType1 = A and
	/// _preType2 = B leaves only C. Returns null when there are no monsters.
	/// </summary>
	string getRandomMonsterType() {
		List<string> monsterTypes = new List<string>();	
		int monsterTypesCount = 0;
		foreach(Placement p in _map.placementLayer.placements) {
			if(p is Enemy) {
				Enemy enemy = p as Enemy;
				foreach(MonsterModel mon in enemy.army.monsters) {
					if(!monsterTypes.Contains(mon.type)) {
						monsterTypes.Add(mon.type);
						++monsterTypesCount;
					}
				}
			}
		}

		if(monsterTypesCount > 0) {
			if(monsterTypesCount == 1 || _preType1 == null) {
				_preType1 = monsterTypes[UnityEngine.Random.Range(0, monsterTypesCount)];
				_preType2 = null;

				return _preType1;
			}
			else {
				// Remove fails when the previous type is no longer on the map, and the count is
				// then left unchanged.
				if(monsterTypes.Remove(_preType1)) {
					--monsterTypesCount;
				}

				// With only one type left it is taken without a random draw, and the history
				// shifts by one.
				if(monsterTypesCount == 1) {
					_preType2 = _preType1;
					_preType1 = monsterTypes[0];

					return _preType1;
				}
				else {
					if(_preType2 != null && monsterTypes.Remove(_preType2)) {
						--monsterTypesCount;
					}

					string current = monsterTypes[UnityEngine.Random.Range(0, monsterTypesCount)];
					
					_preType2 = _preType1;
					_preType1 = current;

					return current;
				}
			}
		}

		return null;
	}



	/// <summary>
	/// Pauses the clock, resets the clock frame, marks the hero as visiting the week, and may set a
	/// world strike. It pays the salary, then builds and posts the week dialog showing the chosen
	/// monster.
	/// </summary>
	void showSalaryDialog(string monType) {


		NSNotificationCenter.defaultCenter.postNotification(EVENT_WEEK_CHANGED, this);
		
		PPSound.SoundWithBgmVolumDown("newday", 1.0f);
		pauseSchedulerAndActions();

		_clock.gotoAndStop(0);
		_hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingWeeken;
		HeroModel hero = DataManager.Instance.hero;
		int unlockedStageCount = hero.unlockedStages.Count;
		if(unlockedStageCount > 0) {
			// Half of new weeks try to set a world strike.
			bool needShowStrike = UnityEngine.Random.Range(0, 100) < 50;
			
			// Starts at 1, so the random range below always includes stage 1 even if all unlocked
			// ids are lower.
			int unlockedMaxStageId = 1;  
			foreach(int stageId in hero.unlockedStages) {
				unlockedMaxStageId = Math.Max(stageId, unlockedMaxStageId);
			}
			
			if(needShowStrike) {
				// The integer Range excludes its upper bound, giving 0 to the highest unlocked
				// stage inclusive; a result of 0 means no strike this week.
				hero.currentWorldStrike = UnityEngine.Random.Range(0, unlockedMaxStageId + 1);
			}
			else {
				hero.currentWorldStrike = 0;
			}

			foreach(Placement placement in _map.placementLayer.placements) {
				if(placement is City) {
					City city = placement as City;
					city.resetQuestIco();
				}
			}

		}

		int money = SharedRules.GetSalary(hero);
		hero.money += money;
		
		BBFlashMovie movie = Flash.GetMovie(Flash.UI_BLUE, "weeklan");
		movie.gotoAndStop(0);
		movie.view.position = CCDirector.sharedDirector.winSize * 0.5f;
		
		JSONNode monData = DataManager.Instance.monstersAsset[monType];
		
		string monFlash = monData["flash"].Value;
		BBFlashMovie weekNameLayer = movie.getChildByInstanceName("weekname");
		weekNameLayer.gotoAndStop(monFlash);
		
		BBFlashMovie monIco = Flash.GetMovie(Flash.MONSTERS, monFlash);
		monIco.loop = true;
		monIco.gotoAndPlay("wait_start", "wait_end");
		monIco.view.position = new Vector2(0, 50);
		setMonScale(monType, monIco, 140);
		
		movie.view.addChild(monIco.view, 100);
		
		
		CCLabelTTF messageLabel1 = new CCLabelTTF("Astrologers proclaim week of the", "fonts/DTLNobelT-Bold.otf", 18.0f);
		movie.view.addChild(messageLabel1, 200);
		
		CCLabelTTF monNameLabel = new CCLabelTTF(monData["name"].Value.ToUpper(), "fonts/DTLNobelT-Bold.otf", 18.0f);
		monNameLabel.color = new Color32(0xf0, 0xc0, 0x00, 0xff);
		movie.view.addChild(monNameLabel, 200);
		
		CCLabelTTF message2Label = new CCLabelTTF("Their camps is replenish.", "fonts/DTLNobelT-Bold.otf", 18);
		movie.view.addChild(message2Label, 200);
		
		// With a strike the text block moves up 20 units to make room for the red warning line at
		// y -60.
		if(hero.currentWorldStrike != 0) {
			messageLabel1.position = new Vector2(10, 30);
			
			JSONNode stages = DataManager.Instance.asset["stages"];
			JSONNode strikeStage = stages["" + (hero.currentWorldStrike)];

			CCLabelTTF strickAppearLabel = new CCLabelTTF(
				string.Format("HELP! {0} IS UNDER ATTACK!", strikeStage["name"].Value.ToUpper()), "fonts/DTLNobelT-Bold.otf", 14);
			strickAppearLabel.position = new Vector2(0, -60);
			strickAppearLabel.color = Color.red;
			
			movie.view.addChild(strickAppearLabel, 200);
		}
		else {
			messageLabel1.position = new Vector2(10, 10);
		}
		
		// The name and the second message are stacked 30 units apart below the first line.
		monNameLabel.position = messageLabel1.position + new Vector2(0, -30);
		
		message2Label.position = monNameLabel.position + new Vector2(0, -30);
		
		CCLabelTTF moneyLabel = new CCLabelTTF(string.Format("+{0}", money), "fonts/DTLNobelT-Bold.otf", 24.0f);
		moneyLabel.position = new Vector2(10, -110);
		movie.view.addChild(moneyLabel, 200);
		
		BBFlashMovie okokBtn = movie.getChildByInstanceName("okok");
		BBUITouch btnTouch = BBUITouch.AddTouchEndToNode(okokBtn.view, onOkBtnTouched);
		btnTouch.touchBounds = okokBtn.bounds;
		btnTouch.touchPriority = 400;
		
		NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_MONEY_CHANGED, this);
		
		// Posts the dialog to DialogLayer with isHoldTouch set; the OK button is the way back.
		NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(
			movie.view, "dialog", true, "isHoldTouch");
		NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, param);
	}

	/// <summary>
	/// Restarts the week from the moment OK is pressed and frees the hero, so update can count down
	/// again.
	/// </summary>
	void onOkBtnTouched() {
		PPSound.SoundBtn();
		resumeSchedulerAndActions();

		_hero.model.lastSalaryTime = DateTime.UtcNow;
		_hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
		NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this);
	}

	/// <summary>
	/// Camps of the chosen monster type get a plain recover(); every other camp gets recover(0.1f).
	/// </summary>
	void recoverCamps(string monType) {
		foreach(Placement p in _map.placementLayer.placements) {
			if(p is Camp) {
				Camp camp = p as Camp;
				if(camp.model.monsterId == monType) {
					camp.recover();
				}
				else {
					camp.recover(0.1f);
				}
			}
		}
	}

	void enhanceMonster(string preType, string curType) {
		foreach(Placement p in _map.placementLayer.placements) {
			if(p is Enemy) {
				Enemy enemy = p as Enemy;
				enemy.enhance(preType, curType);
			}
		}
	}

	/// <summary>
	/// Shrinks the icon to fit the given height but never enlarges it, e.g. a 200-high icon with
	/// height 140 gets scale 0.7. Type "7" uses a target 1.3 times larger, giving 0.91 here.
	/// </summary>
	void setMonScale(string monType, BBFlashMovie ico, float height) {
		float s = Mathf.Min(1f, height / ico.bounds.size.y);
		if("7" == monType) {
			s = Mathf.Min(1f, height / ico.bounds.size.y * 1.3f);
		}
		ico.view.scale = s;
	}

	void mapBtnClicked() {
		// Ignored while the hero is landing or visiting an enemy, gate, trap, village or city.
		if(_hero.isLanding || _hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingEnemy || _hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingGate
			|| _hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingTrap || _hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingVillage
			|| _hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingCity 
				) {
			return;
		}
		
		// Outside caves the map touch is disabled and the hero marked as in a transaction until
		// openMap runs.
		if(_map.model.theme != Theme.Cave) {
			_hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingTransaction;
			_mapTouch.isTouchEnabled = false;
			PPTransaction.StartTransaction(openMap);
		}
		else {
			HeroChatDialog chatDialog = new HeroChatDialog(_hero, "You try to open the map, but you can't see anything in the dark dungeon.");
			_ui.popLayer.addChild(chatDialog);
		}
		
	}
	
	/// <summary>
	/// Stops the map timers and saves the hero and the map before unloading resources and switching
	/// to the minimap scene.
	/// </summary>
	void openMap() {
		Cocos2dUtils.StopTimersForHierarchy(_map.view);

		DataManager.Instance.saveHero(_hero.model);
		DataManager.Instance.saveMap(_map.model);
		
		ResourcesManager.UnloadMapResourcesToMinimap();
		Resources.UnloadUnusedAssets();
		
		CCDirector.sharedDirector.presentScene(MiniMapScene.Scene(_map.model));
	}
}

}
