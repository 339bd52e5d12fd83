/*
 * Places a recruiting camp on the map. The constructor fixes its pixel position, picks the monster
 * it sells and fills its stock. createViewCache draws that monster's building, and onHeroEnter
 * builds a purchase dialog with the monster's stats and abilities. The dialog buttons route
 * through buy1, buy10 and buy100 to buy, which pays, adds units to the army, lowers the stock and
 * calls checkBuyLabels to enable or grey out each button. The static _PreCampMonsterIdGenerated is
 * shared by every camp, so camps built one after another affect each other's monster pick.
 */
using BBGamelib;
using game.model;
using SimpleJSON;
using UnityEngine;
using BBGamelib.Internal;
using System;
using MapModel = game.model.MapModel;

namespace game.map
{
	///<summary>
	/// this is military camp for employment.
	///</summary>
	public class Camp : MoviePlacement
	{
		/* fields */
		private CampModel _model;
		/// <summary>
		/// The JSON entry of the monster on sale. It stays null when no monster could be picked;
		/// then no view is created and the stock is not filled.
		/// </summary>
		private JSONNode _monsterAsset;
		//fields for dialog
		private BBFlashMovie _buy;
		private BBFlashMovie _buy10;
		private BBFlashMovie _buy100;
		private CCLabelTTF _numLabel;
		private CCLabelTTF _priceLabel;
		private CCLabelTTF _leadershipLabel;
		/// <summary>
		/// These flags are set by checkBuyLabels; a buy handler ignores taps while its flag is
		/// false.
		/// </summary>
		private bool _isBuyEnabled;
		private bool _isBuy10Enabled;
		private bool _isBuy100Enabled;

		//构造的时候使用 用于当前关生成时首次连续出来几个相同的怪物
		static private string _PreCampMonsterIdGenerated = null;



		public Camp (CampModel model, MapModel.kType mapType)
		{
			_model = model;
			// The position is the grid cell's pixel origin shifted one tile width in x and 0.7
			// tile height in y. For example, a 100×60 tile adds (100, 42).
			_position = MapUtils.GridToPixels (model.grid)
					+ new Vector2 (MapUtils.TileSize.x, MapUtils.TileSize.y * 0.7f);
			_movie = null; //no visible
			_monsterAsset = null;
			//viewbond size is 3 tiles row and col
			Vector2 gridSize = MapUtils.GridToPixels (2, 3);
			// These placeholder bounds are used before the movie exists. They span gridSize.x,
			// centred on x, and run from half a gridSize.y below the position to two and a half
			// above it.
			_viewBounds = new Rect (-gridSize.x / 2f, -gridSize.y / 2f, gridSize.x, gridSize.y * 3);
			_touchBounds = new Rect (0, 0, 0, 0);
			_colliderBounds = new Rect (0, 0, 0, 0);
			//the rect for enter the camp.
			var tsize = MapUtils.TileSize;
			// The entry area is one tile wide, centred on x, and covers the 0.4 tile height just
			// below the position.
			_enterBounds = new Rect (-tsize.x * 0.5f, -tsize.y * 0.4f, tsize.x * 1f, tsize.y * 0.4f);

			// the monster asset 
			if (string.IsNullOrEmpty (_model.monsterId)) {
				//the monster random to the pos
				int seed = GetSeed (_position);
				// With no stored monster, the seed comes from the position. The fixed id list is
				// used only before any revolution: index = (seed + level) % 150, then modulo the
				// list length. For example, seed 1234 at level 3 gives 1237 % 150 = 37, and with 4
				// ids that picks index 1.
				if (_model.mosnterIds != null && DataManager.Instance.hero.revolution == 0) {
					int numMonter = (seed + _model.level) % 150;
					string id = _model.mosnterIds [numMonter % _model.mosnterIds.Length];
					_PreCampMonsterIdGenerated = id;
					_monsterAsset = Army.GetMonsterAsset (id);
					_model.monsterId = id;
				} else {
					// Up to ten offset random numbers are tried. If every try returns null,
					// _monsterAsset stays null and the model gets whatever id the static already
					// held.
					for (int i = 0; i < 10; i++) {
						int numMonter = (seed + _model.level + i) % 150;

						string id = GetRandomMonsterTypeOfLevel (_model.level, numMonter, mapType);
						if (id == null) {
							continue;
						}

						// the last pick is taken even if it repeats the previous camp's monster
						if (id != _PreCampMonsterIdGenerated || i == 9) {
							_PreCampMonsterIdGenerated = id;
							_monsterAsset = Army.GetMonsterAsset (id);
							break;
						}
					}
					_model.monsterId = _PreCampMonsterIdGenerated;
				}
			} else {
				// A stored id is reused as is and also becomes the previous pick for the next camp
				// built.
				_monsterAsset = DataManager.Instance.monstersAsset [_model.monsterId];
				_PreCampMonsterIdGenerated = _model.monsterId;
			}

			// A count of -1 marks an unfilled stock. It is raised to the cap only when an asset
			// was found.
			if (_monsterAsset != null && _model.count == -1) {
				_model.count = getMaxCount ();
			}
		}

		/* Properties */
		public CampModel model { get { return _model;}}

		/* public methods */

		public static string GetRandomMonsterTypeOfLevel (int level, int random, MapModel.kType mapType)
		{
			// Each revolution raises the search level by 11; for example, level 3 after one
			// revolution searches as 14.
			level += DataManager.Instance.hero.revolution * 11;

			JSONNode ret = null;
			var mosnters = new System.Collections.Generic.List<JSONNode> ();
			int total = 0;

			var isRevolutionaery = DataManager.Instance.hero.revolution > 0;

			//0-9级用当前的级别进行判断
			//10-M用转职次数进行判断
			foreach (var monster in DataManager.Instance.monstersAsset.Children) {
				int level2 = monster ["level"].AsInt;
				var noRandom = monster ["noRandom"].AsBool;
				// noRandom monsters enter the pool only after a revolution.
				if (noRandom == true && isRevolutionaery == false) {
					continue; //skip the one
				}

				var monsterMapType = (MapModel.kType) monster ["mapType"].AsInt;

				// A monster joins the pool if its level matches and its map type fits (either side
				// is any, or they are equal). It also joins unconditionally when the hero has had
				// a revolution, or when the search level is above 9 and its own level is not 9. So
				// after any revolution every monster is eligible.
				if ((level2 == level && (monsterMapType == MapModel.kType.any || monsterMapType == mapType || mapType == MapModel.kType.any))
					|| (isRevolutionaery == true || (level > 9 && level2 != 9))) {

					mosnters.Add (monster);
					total ++;
				}
			}

			if (total > 0) {
				// The pick is random modulo pool size; for example, random 37 with 5 candidates
				// gives index 2.
				ret = mosnters [random % total];
				return (string)ret ["type"];
			}

			// This is reached only with an empty pool. The assert fires and null is returned,
			// which the constructor's loop skips.
			NSUtils.Assert (ret != null, "GetRandomMonsterTypeOfLevel: can't not found monster");
			return null;
		}

		protected override CCNode createViewCache ()
		{
			// With no monster chosen, no building is shown.
			if (_monsterAsset == null)
				return null;

			var asset = _monsterAsset ["flash"].Value;
			var assetPath = Flash.BUILDING;
			_movie = Flash.GetMovie (assetPath, asset);
			_movie.view.position = _position;
			_movie.loop = true;
			_movie.play ();
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			// The collider starts as the movie bounds and is then stretched from 40 px below the
			// position to three tile heights above it.
			_colliderBounds = _viewBounds;
			//扩大collider box height，方便点击
			_colliderBounds.yMax = MapUtils.TileSize.y * 3f;
			_colliderBounds.yMin = -40.0f;

			return _movie.view;
		}

		override public void onHeroEnter (HeroLogic hero)
		{
			PPSound.Sound ("camp");
			// The hero is halted and flagged as visiting before the dialog opens.
			hero.wait ();
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingChest;
			// create the dialog.
			var bg = Flash.GetMovie (Flash.UI_BLUE, "zhaobin");
			bg.gotoAndStop (0);

			//触碰
			var touch = BBUITouch.AddTouchEndToNode (bg.view);
			touch.touchBounds = bg.bounds;
			// The backdrop touch has no callback and covers the dialog at priority 499, different
			// from the buttons' 400.
			touch.touchPriority = 499;

			CCNode layer = new HeroVisitingDialog (hero, hasTurnOnEvent: true);

			layer.addChild (bg.view);
			layer.contentSize = bg.bounds.size;

			// The dialog is centred on screen and raised 50 points.
			layer.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2 (0, 50);

			string skinstring = _monsterAsset ["flash"].Value; 				
				
			var assetPath = Flash.MONSTERS;

			var mc = Flash.GetMovie (assetPath, skinstring);
			mc.view.position = new Vector2 (0, 0);

			mc.loop = true; //loop forever	
			mc.gotoAndPlay ("wait_start", "wait_end");

			// The preview is scaled to fit a 150 px height, never above 1.2. A 200 px monster gets
			// 0.75; a 100 px one is capped at 1.2 rather than 1.5.
			mc.view.scale = Mathf.Min (1.2f, 150f / mc.bounds.size.y);
			layer.addChild (mc.view);

			//assign the moviecilp
			var monname = bg.getChildByInstanceName ("monname");
			// The name art is chosen by the frame label equal to the monster's flash name.
			monname.gotoAndStop (skinstring);

			CCLabelTTF lblNum;
			float _posLeft = -250;
			lblNum = new CCLabelTTF (string.Format ("HP:{0}", _monsterAsset ["hp"].Value),
								 "fonts/DTLNobelT-Bold.otf", 19);
			lblNum.position = new Vector2 (_posLeft, 129f);
			lblNum.anchorPoint = new Vector2 (0.0f, 0.5f);
			layer.addChild (lblNum, 100);

			lblNum = new CCLabelTTF (string.Format ("ATTK:{0}-{1}", _monsterAsset ["damageMin"].Value, _monsterAsset ["damageMax"].Value),
								 "fonts/DTLNobelT-Bold.otf", 19);
			lblNum.position = new Vector2 (_posLeft, 83);
			lblNum.anchorPoint = new Vector2 (0.0f, 0.5f);
			layer.addChild (lblNum, 100);

			// The shown speed is the asset value doubled; for example, 1.5 shows SPEED:3.
			lblNum = new CCLabelTTF (string.Format ("SPEED:{0}", (_monsterAsset ["speed"].AsFloat * 2))
														.ToString (),
								"fonts/DTLNobelT-Bold.otf", 19);
			lblNum.position = new Vector2 (_posLeft, 37);
			lblNum.anchorPoint = new Vector2 (0.0f, 0.5f);
			layer.addChild (lblNum, 100);

			int shootNum = _monsterAsset ["bulletNum"].AsInt;
			// Units with bullets show a shot count; for the others, the bullet icon in the
			// backdrop is hidden.
			if (shootNum > 0) {
				lblNum = new CCLabelTTF (string.Format ("SHOOT: {0}", shootNum),
								  "fonts/DTLNobelT-Bold.otf", 19);
				lblNum.position = new Vector2 (_posLeft, -8);
				lblNum.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (lblNum, 100);
			} else {
				var weapon = bg.getChildByInstanceName ("bullet");
				weapon.view.visible = false;
			}

			var _posLeft2 = 179f;
			_priceLabel = new CCLabelTTF (string.Format ("COST:{0}", _monsterAsset ["price"].Value),
								  "fonts/DTLNobelT-Bold.otf", 19);
			_priceLabel.position = new Vector2 (_posLeft2, 92);
			_priceLabel.anchorPoint = new Vector2 (0.0f, 0.5f);
			layer.addChild (_priceLabel, 100);

			_numLabel = new CCLabelTTF (string.Format ("{0}/{1}", _model.count, getMaxCount ()),
									   "fonts/DTLNobelT-Bold.otf", 19);
			_numLabel.anchorPoint = new Vector2 (0.0f, 0.5f);
			_numLabel.position = new Vector2 (_posLeft2, 40);
			layer.addChild (_numLabel, 100);

			// The button movies are kept in fields because checkBuyLabels switches their frames
			// after every purchase.
			_buy = bg.getChildByInstanceName ("buy");

			_buy10 = bg.getChildByInstanceName ("buy10");

			_buy100 = bg.getChildByInstanceName ("buy100");

			//hit test to the movie
			BBUITouch buy1Button = BBUITouch.AddTouchEndToNode (_buy.view, buy1);
			buy1Button.touchPriority = 400;
			buy1Button.touchBounds = buy1Button.touchBounds;

			var buy10Button = BBUITouch.AddTouchEndToNode (_buy10.view, buy10);
			buy10Button.touchPriority = 400;
			buy10Button.touchBounds = buy10Button.touchBounds;

			var buy100Button = BBUITouch.AddTouchEndToNode (_buy100.view, buy100);
			buy100Button.touchPriority = 400;
			buy100Button.touchBounds = buy100Button.touchBounds;

			// This runs after the buttons and the price label exist, because checkBuyLabels
			// changes both.
			checkBuyLabels ();

			bool hasFly = _monsterAsset ["fly"].AsBool; //Canbe fly above lake
			bool hasBlood = _monsterAsset ["blood"].AsBool; //Blood vampire
			bool hasDragon = _monsterAsset ["dragonScales"].AsBool; //Dragon Scales 
			bool hasRegen = _monsterAsset ["regen"].AsBool; //Regeneration 
			bool hasDeathAtk = _monsterAsset ["isDeathAttack"].AsBool; //20% to reduce 1/2 force right away
			bool hasGhost = _monsterAsset ["isGhost"].AsBool;
			bool hasTouSheng = _monsterAsset ["isImmune"].AsBool;
			bool hasPoHuai = _monsterAsset ["isDispell"].AsBool;

			//所有能力描述
			float _posLeft3 = -230f;
			// Ability lines stack downward from y -30, 40 points apart, only for flags that are
			// set. For example, fly and regen give lines at -30 and -70.
			float _posHight = -30f;
			float _miss = 40f;
			if (hasFly) {
				CCLabelTTF ability1;
				ability1 = new CCLabelTTF ("★Fly: units can fly over any terrian.", "fonts/DTLNobelT-Bold.otf", 19);
				ability1.position = new Vector2 (_posLeft3, _posHight);
				ability1.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability1, 100);
				_posHight -= _miss;
			}
			if (hasBlood) {
				CCLabelTTF ability2;
				ability2 = new CCLabelTTF ("★Vampire: vampires can drain life from enemies.", "fonts/DTLNobelT-Bold.otf", 19);
				ability2.position = new Vector2 (_posLeft3, _posHight);
				ability2.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability2, 100);
				_posHight -= _miss;
			}
			if (hasRegen) {
				CCLabelTTF ability4;
				ability4 = new CCLabelTTF ("★Regen: units will regenerate life automatically.", "fonts/DTLNobelT-Bold.otf", 19);
				ability4.position = new Vector2 (_posLeft3, _posHight);
				ability4.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability4, 100);
				_posHight -= _miss;
			}
			if (hasGhost) {
				CCLabelTTF ability5;
				ability5 = new CCLabelTTF ("★Ghost: ghosts can recruit from killed enemies.", "fonts/DTLNobelT-Bold.otf", 19);
				ability5.position = new Vector2 (_posLeft3, _posHight);
				ability5.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability5, 100);
				_posHight -= _miss;
			}
			if (hasDeathAtk) {
				CCLabelTTF ability6;
				ability6 = new CCLabelTTF ("★Demon: 20% chance to kill half units immediately.", "fonts/DTLNobelT-Bold.otf", 19);
				ability6.position = new Vector2 (_posLeft3, _posHight);
				ability6.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability6, 100);
				_posHight -= _miss;
			}
			if (hasTouSheng) {
				CCLabelTTF ability7;
				ability7 = new CCLabelTTF ("★Magic Immue: units are immune to spells.", "fonts/DTLNobelT-Bold.otf", 19);
				ability7.position = new Vector2 (_posLeft3, _posHight);
				ability7.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability7, 100);
				_posHight -= _miss;
			}
			if (hasPoHuai) {
				CCLabelTTF ability8;
				ability8 = new CCLabelTTF ("★Dispell: remove all buffs and debuffs from target.", "fonts/DTLNobelT-Bold.otf", 19);
				ability8.position = new Vector2 (_posLeft3, _posHight);
				ability8.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability8, 100);
				_posHight -= _miss;
			}

			// This flag adds two lines, so it takes 80 points of height.
			if (hasDragon) {
				CCLabelTTF ability3;
				ability3 = new CCLabelTTF ("★Magic Immue: units are immune to spells.", "fonts/DTLNobelT-Bold.otf", 19);
				ability3.position = new Vector2 (_posLeft3, _posHight);
				ability3.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability3, 100);
				_posHight -= _miss;

				ability3 = new CCLabelTTF ("★Dragon Scales: damage from enemies reduced 50%.", "fonts/DTLNobelT-Bold.otf", 19);
				ability3.position = new Vector2 (_posLeft3, _posHight);
				ability3.anchorPoint = new Vector2 (0.0f, 0.5f);
				layer.addChild (ability3, 100);
				_posHight -= _miss;
			}

			//hide a full screen transparent mask in other dialogs
			NSNotificationCenter.defaultCenter.postNotification (MapMain.EVENT_TURN_OFF, this);
			// The dialog layer is passed in the notification's attachment under the key dialog.
			NSDictionary attachment = NSDictionary.DictionaryWithObjectsAndKeys (layer, "dialog");
			NSNotificationCenter.defaultCenter.postNotification (DialogLayer.EVENT_SHOW_DIALOG, this, attachment);
		}

		/// <summary>
		/// Each handler does nothing while its amount is unaffordable, out of stock or over the
		/// army limit, as decided by checkBuyLabels.
		/// </summary>
		private void buy1 ()
		{
			if (_isBuyEnabled == false)
				return;
			buy (1);
		}

		private void buy10 ()
		{
			if (_isBuy10Enabled == false)
				return;
			buy (10);
		}

		private void buy100 ()
		{
			if (_isBuy100Enabled == false)
				return;
			buy (100);
		}

		/// <summary>
		/// Money is reduced by price × num only when the hero has that much. For example, price 30
		/// for 10 units costs 300. The units are then added, the stock drops by num and the counter
		/// label is refreshed.
		/// </summary>
		private void buy (int num)
		{
			PPSound.SoundBuy ();
			var hero = DataManager.Instance.hero;

			int money = hero.money;
			int price = _monsterAsset ["price"].AsInt;
			int totalCost = price * num;

			//buy it
			if (money >= totalCost) {
				money -= totalCost;
			}
			hero.money = money;

			//add the monter to Army
			hero.army.addMonster (_monsterAsset ["type"].Value, num);

			//change the camp ability.
			_model.count -= num;
			_numLabel.text = string.Format ("{0}/{1}", _model.count, getMaxCount ());

			//for update the army event.
			NSNotificationCenter.defaultCenter.postNotification (HeroLogic.EVENT_MONEY_CHANGED, this);
			NSNotificationCenter.defaultCenter.postNotification (HeroLogic.EVENT_ARMY_CHANGED, this);
			// Money and stock both changed, so every button is checked again.
			checkBuyLabels ();

			//for hide the mask.
			NSNotificationCenter.defaultCenter.postNotification (MapMain.EVENT_TURN_OFF, this);
		}

		/// <summary>
		/// A button is enabled only if all three checks pass: money covers price × amount, the
		/// stock holds at least the amount, and SharedRules accepts that many units into the army.
		/// Frame 0 shows an enabled button, frame 1 a disabled one.
		/// </summary>
		private void checkBuyLabels ()
		{
			var hero = DataManager.Instance.hero;

			int money = hero.money;
			int price = _monsterAsset ["price"].AsInt;

			_isBuyEnabled = money >= price;
			_isBuy10Enabled = money >= price * 10;
			_isBuy100Enabled = money >= price * 100;

			//check the camp ability
			_isBuyEnabled &= (_model.count >= 1);
			_isBuy10Enabled &= (_model.count >= 10);
			_isBuy100Enabled &= (_model.count >= 100);

			//check the max monter.
			var monster = new MonsterModel ();
			monster.type = (string)_monsterAsset ["type"];
			monster.num = 1;
			_isBuyEnabled &= SharedRules.IsCanAcceptMonster (hero, monster);
			monster.num = 10;
			_isBuy10Enabled &= SharedRules.IsCanAcceptMonster (hero, monster);
			monster.num = 100;
			_isBuy100Enabled &= SharedRules.IsCanAcceptMonster (hero, monster);

			//update the label color
			_buy.gotoAndStop (_isBuyEnabled ? 0 : 1);
			_buy10.gotoAndStop (_isBuy10Enabled ? 0 : 1);
			_buy100.gotoAndStop (_isBuy100Enabled ? 0 : 1);

			// The price turns red when even one unit is unaffordable.
			if (money >= price) {
				_priceLabel.color = Color.white;
			} else {
				_priceLabel.color = Color.red;
			}
		}

		/// <summary>
		/// The stock cap is 2200 / hp with integer division, plus twice the camp level. For
		/// example, hp 100 at level 5 gives 22 + 10 = 32. noRandom monsters or any revolution raise
		/// it to 9999, and with no asset it is 1000.
		/// </summary>
		private int getMaxCount ()
		{
			int ret = 1000;
			if (_monsterAsset != null) {
				
				int hp = _monsterAsset ["hp"].AsInt;
				int level = _model.level;
				ret = (2200 / hp) + level * 2;
				
				var noRandom = _monsterAsset ["noRandom"].AsBool;
				if (noRandom == true) {
					ret = 9999;
				}
			}

			if (DataManager.Instance.hero.revolution != 0) {
				ret = 9999;
			}


			return ret;
		}

		public void recover ()
		{
			_model.count = getMaxCount ();
		}

		/// <summary>
		/// This refills by a share of the cap, rounded up and clamped. With cap 32, 0.25 adds 8;
		/// starting from 30 units the result stops at 32.
		/// </summary>
		public void recover (float percent)
		{
			_model.count += Mathf.CeilToInt (getMaxCount () * percent);
			_model.count = Math.Min (getMaxCount (), _model.count);
		}
	}
}
