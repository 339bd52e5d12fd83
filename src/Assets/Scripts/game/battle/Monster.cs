/*
 * Runs one battle unit: a stack of identical creatures whose shared hit-point pool decides how
 * many are still alive. After start, the scheduled update chooses one action each frame: keep
 * sliding toward a cell it has already claimed, strike an adjacent enemy, fire at the nearest
 * enemy while bullets remain, or pathfind one step closer. Movement works against the map's
 * placementLayer.monsterTiles occupancy grid, where this unit writes its id into the cells it
 * claims and zeroes the cells it leaves. Incoming harm goes through takeDamage, and updateHp
 * redraws the count label and the bar afterwards. _movieStatus and _isAttacked stop update from
 * doing anything while an attack or hit clip is playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using BBGamelib;

using game.model;

namespace game.battle {
	public class Monster {
		/// <summary>
		/// Attacking makes update skip all of its logic until the attack clip's completion callback
		/// calls wait.
		/// </summary>
		private enum kMovieStatus {
			Waiting,
			Moving,
			Attacking,
			Dead,
		}

		/// <summary>
		/// Z order for short-lived effect clips (critical, shield, hit), so they draw above the
		/// count label at 200.
		/// </summary>
		public const int Z_TEMP = 1000;

		private int _id;
		private Map _map;
		private bool _isEvil;
		private MonsterModel _model;

		private int _hp; // hp of a single unit
		/// <summary>
		/// getNum derives the living count as ceil(_totalHp / _hp). For example, _hp 10 and
		/// _totalHp 25 gives 3 units, with the front unit at 5.
		/// </summary>
		private int _totalHp; // current total hp
		private int _damageMin;
		private int _damageMax;
		private float _moveSpeed;
		private bool _isFly;
		private bool _isDragonScales;
		private float _attackDelay;
		private int _bulletNum;
		private bool _bulletCurve;
		private string _bulletName;
		private string _bulletShot;
		private bool _bulleShotOnGround;
		private string _flash;
		private bool _isBlood;

		private bool _isShielded;
		private bool _isBerserk;
		private bool _isRooted;
		private bool _isSpeedup;
		private bool _isSpeeddown;
		private bool _isRegen;
		private bool _isDeathAttack;
		private bool _isGhost;
		private bool _isImmune;
		private bool _isDispell;

		private CCNodeRGBA _view;
		private BBFlashMovie _movie;
		private Grid _size;
		private Rect _viewBounds;
		private BitmapLabel _numLabel;
		private CCNodeRGBA _hpProgress;

		/// <summary>
		/// Cached ring of cells that border the footprint. It is rebuilt only when
		/// _nearbyGridsDirty is set, which the currentGrid setter does.
		/// </summary>
		private Grid[] _nearbyGrids; // grids right around where I am
		private bool _nearbyGridsDirty = true;

		private bool _isDead = false;

		/// <summary>
		/// Not NULL_GRID while the view is still sliding toward a cell that is already written into
		/// monsterTiles. update resets it on arrival.
		/// </summary>
		private Grid _targetGrid = Grid.NULL_GRID; // grid where I'm heading
		private Grid _currentGrid = Grid.NULL_GRID; // grid where I am
		private float _attackElapsed = 0f; // time elapsed since last attack
		private kMovieStatus _movieStatus;
		private bool _isAttacked;
		private BBFlashMovie _attackedMovie;
		private BBFlashMovie _attackingSfxMovie;
		private BBFlashMovie _regenSfxFront;
		private BBFlashMovie _regenSfxBack;

		private List<Buff> _buffs;

		public Monster(int id, Map map, MonsterModel model, bool isEvil, Theme theme) {
			_id = id;
			_map = map;
			_model = model;
			_isEvil = isEvil;

			_hp = _model.asset["hp"].AsInt;
			// The pool starts at count times per-unit hp, for example 5 units of 20 hp give 100.
			_totalHp = _model.num * _hp;
			_damageMin = _model.asset["damageMin"].AsInt;
			_damageMax = _model.asset["damageMax"].AsInt;
			// attackDelay is stored in frames at 60 per second, so 90 becomes 1.5 seconds.
			_attackDelay = _model.asset["attackDelay"].AsInt / 60f;
			// Converted to pixels per second. update multiplies it by the frame interval in
			// seconds.
			_moveSpeed = _model.asset["speed"].AsFloat * MapUtils.TileSize.x / 1.5f;
			_isFly = _model.asset["fly"].AsBool;
			_isBlood = _model.asset["blood"].AsBool;
			_isDragonScales = _model.asset["dragonScales"].AsBool;
			_isRegen = _model.asset["regen"].AsBool;
			_isDeathAttack = _model.asset["isDeathAttack"].AsBool;
			_isGhost = _model.asset["isGhost"].AsBool;
			_isImmune = _model.asset["isImmune"].AsBool;
			_isDispell = _model.asset["isDispell"].AsBool;

			_bulletNum = _model.asset["bulletNum"].AsInt;
			// Bullet fields are read only for shooters. For other units _bulletName stays null,
			// and melee uses that to pick the plain "fight" clip.
			if(_bulletNum > 0) {
				_bulletName = _model.asset["bullet"].Value;
				_bulletCurve = model.asset["bulletCurve"].AsBool;
				_bulletShot = _model.asset["bulletShot"].Value;
				_bulleShotOnGround = _model.asset["bulleShotOnGround"].AsBool;
			}

			// The footprint is rows by columns. The size string is parsed as a point with x as
			// columns and y as rows, so (2,1) gives 1 row by 2 columns.
			_size = new Grid(1, 2); // "1x2" by default
			string sizeString = _model.asset["size"].Value;
			if(!string.IsNullOrEmpty(sizeString)) {
				Vector2 sizePoint = ccUtils.PointFromString(sizeString);
				_size.row = Mathf.RoundToInt(sizePoint.y);
				_size.col = Mathf.RoundToInt(sizePoint.x);
			}

			_targetGrid = Grid.NULL_GRID;
			_currentGrid = Grid.NULL_GRID;
			_nearbyGridsDirty = true;
			_attackElapsed = 0;
			_buffs = new List<Buff>(4);

			_view = new CCNodeRGBA();
			_view.cascadeColorEnabled = true;
			_view.cascadeOpacityEnabled = true;

			_flash = model.asset["flash"].Value;
			_movie = Flash.GetMovie(Flash.MONSTERS, _flash);
			_view.addChild(_movie.view);
			_movie.view.positionY = 20f;
			
			// set the monster dir by their groups
			if(!_isEvil) {
				_movie.view.scaleX *= -1;
			}
			
			// wait runs before updateViewBounds so the bounds are measured from the idle clip.
			wait();
			updateViewBounds();
			
			_numLabel = new BitmapLabel(_model.num.ToString(), "monster-font2");
			// The count label is right-anchored at half the footprint's pixel width.
			_numLabel.position = _movie.view.position + new Vector2(_size.col * BattleUtils.TileSize2x2.x /2, 0);
			_numLabel.anchorPoint = new Vector2(1, 0.5f);
			_view.addChild(_numLabel, 200);

			CCSprite hpBanner = new CCSprite("hp-banner.png");
			hpBanner.position = _movie.view.position + new Vector2(0, -3);
			// The banner is stretched to the footprint width. Its _hpProgress child is scaled in
			// updateHp to the front unit's hp fraction.
			hpBanner.scaleX = _size.col * BattleUtils.TileSize2x2.x / hpBanner.contentSize.x;
			hpBanner.scaleY = 0.5f;
			hpBanner.opacityModifyRGB = false;
			hpBanner.cascadeOpacityEnabled = true;
			_view.addChild(hpBanner, 100);

			_hpProgress = new CCSprite("hp-left.png");
			_hpProgress.opacityModifyRGB = false;
			_hpProgress.anchorPoint = new Vector2(0, 0);
			hpBanner.addChild(_hpProgress);

			hpBanner.opacity = 120;

			// Regen effects loop hidden from the start. update shows them only while the front
			// unit is missing hp.
			if(_isRegen) {
				_regenSfxFront = Flash.GetMovie(Flash.BATTLE, "jumo_ilA");
				_regenSfxFront.loop = true;
				_regenSfxFront.play();
				_regenSfxFront.view.visible = false;
				_view.addChild(_regenSfxFront.view);

				_regenSfxBack = Flash.GetMovie(Flash.BATTLE, "jumo_ilB");
				_regenSfxBack.loop = true;
				_regenSfxBack.play();
				_regenSfxBack.view.visible = false;
				_view.addChild(_regenSfxBack.view, -1);
			}

			// Runs last because it needs _numLabel and _hpProgress to exist.
			updateHp();
		}

		public int id {
			get { return _id; }
		}

		public bool isEvil {
			get { return _isEvil; }
		}

		public bool isDragonScales {
			get { return _isDragonScales; }
		}

		public bool isImmune {
			get { return _isImmune; }
		}

		public bool isDispell {
			get { return _isDispell; }
		}

		public MonsterModel model {
			get { return _model; }
		}

		public CCNodeRGBA view {
			get { return _view; }
		}

		public Grid size {
			get { return _size; }
		}

		public Rect viewBounds {
			get { return _viewBounds; }
		}

		public float moveSpeed {
			get { return _moveSpeed; }
		}

		public bool isDead {
			get { return _isDead; }
			set { _isDead = value; }
		}

		public bool isBerserk {
			get { return _isBerserk; }
			set { _isBerserk = value; }
		}

		public bool isRooted {
			get { return _isRooted; }
			set { _isRooted = value; }
		}

		public bool isShielded {
			get { return _isShielded; }
			set {
				_isShielded = value;
				// The shield changes the label colour, so the label is refreshed.
				updateHp();
			}
		}

		public bool isSpeeddown {
			get { return _isSpeeddown; }
			set { _isSpeeddown = value; }
		}

		public bool isSpeedup {
			get { return _isSpeedup; }
			set { _isSpeedup = value; }
		}

		public List<Buff> buffs {
			get { return _buffs; }
		}

		public int hp {
			get { return _hp; }
		}

		public int bulletNum {
			get { return _bulletNum; }
		}

		public void start() {
			// Calls update every frame with an effectively unlimited repeat count.
			_view.schedule(update, 0f, 4294967294u, 0f);
		}

		public Grid currentGrid {
			get {
				return _currentGrid;
			}
			set {
				_currentGrid = value;
				// Moving invalidates the cached neighbour cells.
				_nearbyGridsDirty = true;
			}
		}

		public void move() {
			_movieStatus = kMovieStatus.Moving;
			_movie.loop = true;
			_movie.gotoAndPlay("mov_start", "mov_end");
		}

		public void wait() {
			_movieStatus = kMovieStatus.Waiting;
			_movie.loop = true;
			_movie.gotoAndPlay("wait_start", "wait_end");
		}

		/// <summary>
		/// True when the view is within the speed value of its grid's pixel anchor on both axes,
		/// meaning it has finished sliding. The tolerance is the raw per-second speed, not speed
		/// times dt. Rooted units always count as aligned.
		/// </summary>
		public bool isCellAlign() {
			float speed = getRealSpeed();
			// Same anchor as in update: the grid's pixel position shifted right by one tile width.
			Vector2 position = BattleUtils.Grid2x2ToPixels(_currentGrid.row, _currentGrid.col) + new Vector2(BattleUtils.TileSize2x2.x, 0);
			if(FloatUtils.ES(position.x - _view.positionX, speed) && FloatUtils.ES(position.y - _view.positionY, speed)) {
				return true;
			}
			if(_isRooted) { // return current grid even if I'm too far away
				return true;
			}
			return false;
		}

		public void ajustZOrder() {
			// Larger row indices get lower z. With 10 rows, row 3 gives 14, or 13 for footprints
			// taller than one row; doubling leaves room for that odd value.
			int zOrder = (_map.tiles2x2.Length -  _currentGrid.row) * 2;
			if(_size.row > 1) {
				zOrder--;
			}
			_view.zOrder = zOrder;
		}

		public void update(float dt) {
			// The incoming dt is ignored, so each step is one fixed director frame.
			dt = CCDirector.sharedDirector.animationInterval;
			
			if(_map.isPaused) {
				return;
			}
			
			// Nothing is decided during an attack clip, during a hit reaction, or after death. The
			// clips' callbacks call wait, which resumes normal logic.
			if(_movieStatus == kMovieStatus.Attacking || _isAttacked || _isDead) {
				return;
			}
			
			if(_isRegen) {
				// This is actually the front unit's missing hp. Regen adds 1 per frame until that
				// unit is full: with _hp 10 and _totalHp 23, the pool climbs to 30 over 7 frames.
				int gainedHp = _hp - getCurrentLeftHp();
				if(gainedHp > 0) {
					_totalHp += 1;
					
					_regenSfxBack.view.visible = true;
					_regenSfxFront.view.visible = true;
				} else {
					_regenSfxBack.view.visible = false;
					_regenSfxFront.view.visible = false;
				}
				
				updateHp();
			}
			
			if(_targetGrid != Grid.NULL_GRID) {
				// The attack timer keeps charging up to the delay while travelling, so the unit
				// can strike as soon as it stops.
				if(FloatUtils.Small(_attackElapsed, getRealAttakDelay())) {
					_attackElapsed += dt;
				}

				if(_movieStatus != kMovieStatus.Moving) {
					move();
				}

				/* assign action */
				float speed = getRealSpeed();
				Vector2 pos2 = BattleUtils.Grid2x2ToPixels(_targetGrid.row, _targetGrid.col) + new Vector2(BattleUtils.TileSize2x2.x, 0);
				float distance = Vector2.Distance(pos2, _view.position);
				// The step is clamped to the remaining distance so the view lands exactly on pos2,
				// which the equality check below relies on.
				float moveDistance = Mathf.Min(distance, Math.Abs(speed) * dt);
				Vector2 delta = (pos2 - _view.position) / Vector2.Distance(pos2, _view.position) * moveDistance;
				_view.position += delta;
				
				// set the mon's dir
				if(FloatUtils.Big(delta.x, 0)) {
					_movie.view.scaleX = -1;
				} else if(FloatUtils.Small(delta.x, 0)) {
					_movie.view.scaleX = 1;
				}

				updateViewBounds();
				
				if(_view.position == pos2) { // if I arrived the target grid
					_targetGrid = Grid.NULL_GRID;
				}
				return;
			} 
			
			// if I'm idle now
			List<Monster> nearbyEnemies = new List<Monster>(8);
			List<Monster> aligendEnemies = new List<Monster>(8);
			bool isNearEnemy = false;
			bool isAlignAndNearEnemy = false;
			foreach(Grid neabyGrid in getNeabyGrids()) {
				// Unused slots stay NULL_GRID, so the first one marks the end of the list.
				if(neabyGrid == Grid.NULL_GRID) {
					break;
				}
				
				// monsterTiles holds the occupant id (0 when empty), resolved to a unit through
				// getMonster.
				Monster another = _map.placementLayer.getMonster(_map.placementLayer.monsterTiles[neabyGrid.row][neabyGrid.col]);
				if(another != null && !another.isDead && another._isEvil != _isEvil) {
					if(another.isCellAlign()) {
						isAlignAndNearEnemy = true;
						aligendEnemies.Add(another);
					} else {
						isNearEnemy = true;
						nearbyEnemies.Add(another);
					}
				}
			} /* foreach */ 
			
			// Any adjacent enemy stops both pathing and shooting. If the timer is charged but no
			// adjacent enemy is aligned yet, the unit simply does nothing this frame.
			if(isNearEnemy || isAlignAndNearEnemy) { // someone is around
				if(FloatUtils.EB(_attackElapsed, getRealAttakDelay())) {
					if(isAlignAndNearEnemy) { // attack who is aligned
						// Sorting is descending by per-unit hp, so the aligned enemy with the
						// highest hp is struck.
						aligendEnemies.Sort((Monster a, Monster b) => {
							return b.hp.CompareTo(a.hp);
						});
						Monster mon = aligendEnemies[0];
						_attackElapsed = 0f;
						melee(mon);
					}
				} else {
					if(_movieStatus != kMovieStatus.Waiting) {
						wait();
					}
					_attackElapsed += dt;
				}
				return;
			}
			
			// look for the enemies
			List<Monster> enemies = null;
			if(_isEvil) {
				enemies = _map.placementLayer.heroMonsters;
			} else {
				enemies = _map.placementLayer.evilMonsters;
			}
			
			if(_bulletNum != 0) { // if I can shoot
				if(FloatUtils.EB(_attackElapsed, getRealAttakDelay())) { // if I can launch the bullet
					// shoot the nearest, lowest hp monsters
					int minManhattanDistance = Int32.MaxValue;
					int minManhattanDistanceHp = Int32.MaxValue;
					Monster minDistanceMonster = null;
					foreach(Monster another in enemies) {
						if(another.isDead) {
							continue;
						}

						int manhattanDistance = Math.Abs(another.currentGrid.row - _currentGrid.row) + Math.Abs(another.currentGrid.col - _currentGrid.col);
						// The nearest enemy by Manhattan distance between grid origins wins. On a
						// tie, a shooter or any enemy with lower per-unit hp replaces the current
						// pick, so later ties can override earlier ones.
						if(manhattanDistance < minManhattanDistance 
							|| (manhattanDistance == minManhattanDistance && another._bulletNum > 0) // into a bullet shooter's range
							|| (manhattanDistance == minManhattanDistance && another._hp < minManhattanDistanceHp)) { // less hp
							minDistanceMonster = another;
							minManhattanDistance = manhattanDistance;
							minManhattanDistanceHp = another._hp;
						}
					} /* foreach */
					
					if(minDistanceMonster != null) {
						_attackElapsed = 0;
						shoot(minDistanceMonster);
					}
				} else {
					if(_movieStatus != kMovieStatus.Waiting) {
						wait();
					}
					_attackElapsed += dt;
				}
			} else { 
				findPath();
			}
		} /* update() */ 
		
		/// <summary>
		/// For example, a 1.0 s delay becomes 1.3 when slowed, 0.7 when hastened, and 0.91 when
		/// both apply.
		/// </summary>
		private float getRealAttakDelay() {
			float delay = _attackDelay;
			
			if(_isSpeeddown) {
				delay *= 1.3f;
			}
			
			if(_isSpeedup) {
				delay *= 0.7f;
			}
			
			return delay;
		}

		/// <summary>
		/// First searches with friends treated as walls. If that fails, it searches with friends
		/// passable but rejects the step if it would overlap a living friend. A found step is
		/// claimed in monsterTiles before the view moves, so other units see the cell as taken at
		/// once.
		/// </summary>
		private void findPath() {
			List<Monster> enemies = null;
			if(_isEvil) {
				enemies = _map.placementLayer.heroMonsters;
			} else {
				enemies = _map.placementLayer.evilMonsters;
			}
			
			byte[][] mapTiles = createMapTiles(true);
			_targetGrid = findGrid(mapTiles, enemies);
			if(_targetGrid == Grid.NULL_GRID) { // if all the way are bolcked by friends
				mapTiles = createMapTiles(false);
				_targetGrid = findGrid(mapTiles, enemies);
				if(_targetGrid != Grid.NULL_GRID) {
					for(int subRow = 0; subRow < _size.row; subRow++) {
						for(int subCol = 0; subCol < _size.col; subCol++) {
							Monster targetMon = _map.placementLayer.getMonster(_map.placementLayer.monsterTiles[_targetGrid.row + subRow][_targetGrid.col + subCol]);
							if(targetMon != null && !targetMon.isDead && targetMon._isEvil == _isEvil && targetMon != this) {
								_targetGrid = Grid.NULL_GRID;
								break;
							}
						}
						
						if(_targetGrid == Grid.NULL_GRID) {
							break;
						}
					}
				}
			} /* if(_targetGrid == Grid.NULL_GRID) */ 
			
			if(_targetGrid != Grid.NULL_GRID) {
				/* set the _currentGrid to zero */
				for(int subRow = 0; subRow < _size.row; subRow++) {
					for(int subCol = 0; subCol < _size.col; subCol++) {
						int row = _currentGrid.row + subRow;
						int col = _currentGrid.col + subCol;
						_map.placementLayer.monsterTiles[row][col] = 0;
					}
				}
				
				currentGrid = _targetGrid;
				ajustZOrder();

				/* set the targetGrid to me */
				for(int subRow = 0; subRow < _size.row; subRow++) {
					for(int subCol = 0; subCol < _size.col; subCol++) {
						int row = _targetGrid.row + subRow;
						int col = _targetGrid.col + subCol;
						_map.placementLayer.monsterTiles[row][col] = (byte)_id;
					}
				}
			} else if (_movieStatus != kMovieStatus.Waiting) {
				wait();
			}
		}

		/* Event Handler  */
		public void playAttackedMovie() {
			_isAttacked = true;
			
			if(_attackedMovie == null) {
				_attackedMovie = Flash.GetMovie(Flash.MONSTERS, _flash + "_behit");
				_attackedMovie.view.position = _movie.view.position;
				_view.addChild(_attackedMovie.view, 1);
				_movie.view.visible = false;
			}
			
			_attackedMovie.play((BBFlashMovie a) => {
				if(_attackedMovie != null) {
					_isAttacked = false;
					
					_movie.view.visible = true;
					
					_attackedMovie.view.removeFromParent();
					_attackedMovie = null;
				}
			});
			_attackedMovie.view.scaleX = _movie.view.scaleX;
		}
		
		public void takeDamage(Monster from, int damage, bool ignorShield = false, bool ignorDef = false) {
			// A dispelling attacker stops every buff on the target. The loop iterates over a copy
			// so it is unaffected if stopping a buff changes _buffs.
			if(from.isDispell) {
				List<Buff> buffs = new List<Buff>(_buffs);
				foreach(Buff buff in buffs) {
					buff.stop();
				}
			}
			takeDamage(damage, false, ignorShield, ignorDef);
		}

		/// <summary>
		/// Spell damage passes isSpell, so hero-side targets still get defense, evil targets keep
		/// the base 5% critical chance, and immunities apply.
		/// </summary>
		public void takeDamage(Spell from, int damage) {
			takeDamage(damage, true);
		}
		
		/// <summary>
		/// Steps in order: defense reduction for hero-side units, critical doubling, spell
		/// immunity, shield halving, then the hp is subtracted. Already-dead units ignore the hit.
		/// </summary>
		public void takeDamage(int damage, bool isSpell, bool ignorShield = false, bool ignorDef = false) {
			if(_isDead) {
				return;
			}
			
			// Base critical chance in percent. Evil units hit by a non-spell attack use the hero's
			// morale instead.
			int moraleRate = 5;
			
			HeroModel hero = DataManager.Instance.hero;
			
			if(!_isEvil) {
				if(!ignorDef) {
					// Each defense point above 1 multiplies damage by 0.9. Defense 3 turns 100
					// into round(100 × 0.81) = 81.
					damage = Mathf.RoundToInt(damage * Mathf.Pow(0.9f, (float) (SharedRules.GetDefense(hero) - 1)));
				}
			} else {
				if(!isSpell) {
					moraleRate = SharedRules.GetMorale(hero);
				}
			}
			
			if(moraleRate > 0) {
				// Range(0, 100) on ints yields 0..99, so a rate of 5 means a 5% chance.
				int random = UnityEngine.Random.Range(0, 100);
				if(random < moraleRate) {
					damage *= 2;
					
					BBFlashMovie mc = Flash.GetMovie(Flash.BATTLE, "critical");
					mc.loop = false;
					mc.play(removeMc);
					mc.view.positionY += viewBounds.size.y / 2 - 10;
					_view.addChild(mc.view, Z_TEMP);
				}
			}
			
			// dragon scales' immune
			if(_isDragonScales || _isImmune) {
				// Spells deal nothing to these units, but the shield effect below still plays.
				if(isSpell) {
					damage = 0;
				}
			}
			
			if(!ignorShield) {
				if(_isDragonScales
				    || _isShielded
				    || (_isImmune && isSpell)) {
					
					// Integer division, so 7 becomes 3. Dragon scales and shields halve all damage
					// not flagged to ignore shields.
					damage /= 2;
					
					BBFlashMovie mc = null;
					if(_isDragonScales) {
						mc = Flash.GetMovie(Flash.BATTLE, "long_ilA");
					} else {
						mc = Flash.GetMovie(Flash.SPELLS, "mofadun");
					}
					mc.loop = false;
					mc.play(removeMc);
					float scale = (viewBounds.size.y + 70) / mc.bounds.size.y;
					mc.view.scale = scale;
					mc.view.scaleX *= _movie.view.scaleX;
					mc.view.positionY += viewBounds.size.y / 2 - 10;
					_view.addChild(mc.view, Z_TEMP);
				}
			}
			
			_totalHp -= damage;
			// The clamp keeps the count and bar from going negative. beDead fires when the pool
			// reaches exactly 0.
			_totalHp = Math.Max(0, _totalHp);
			updateHp();
			
			if(_totalHp == 0) {
				beDead();
			}
		}

		/* Event Handler */
		private void removeMc(BBFlashMovie mc) {
			mc.view.removeFromParent();
		}
		
		/// <summary>
		/// Revives power / _hp units, at least 1, capped at the number missing. With _hp 20, 5
		/// original units, 2 left and power 70: 3 units are revived and the pool becomes 100. The
		/// front unit is topped up because the pool is rebuilt from whole counts.
		/// </summary>
		public void resurrect(int power) {
			int resurrectNum = power / _hp;
			int leftNum = getNum();
			resurrectNum = Math.Max(1, resurrectNum);
			resurrectNum = Math.Min(_model.num - getNum(), resurrectNum);
			resurrectNum = Math.Max(0, resurrectNum);
			
			_totalHp = (leftNum + resurrectNum) * _hp;
			updateHp();
			
			// A revived unit resets to idle and looks for a path straight away.
			if(_totalHp != 0) {
				_isDead = false;
				_numLabel.visible = true;
				wait();
				findPath();
			}
		}
		
		/// <summary>
		/// Setting _isDead stops update. Its cells stay in monsterTiles, but createMapTiles and
		/// neighbour scans skip dead units.
		/// </summary>
		private void beDead() {
			_isDead = true;
			
			_movie.loop = false;
			if(!_map.isGameover) {
				_map.onMonsterDiedForGameoverPrepare(this);
			}
			_movie.gotoAndPlay("die_start", "die_end");
			
			_numLabel.visible = false;
		}

		/// <summary>
		/// A bullet is spent up front, but the projectile spawns only when the clip reaches the
		/// "jian" label. The unit re-aims at that moment because the target may have moved.
		/// </summary>
		private void shoot(Monster target) {
			_bulletNum--;
			
			// Set movie's direction
			if(target.currentGrid.col > currentGrid.col) {
				_movie.view.scaleX = -1f;
			} else if(target.currentGrid.col < currentGrid.col) {
				_movie.view.scaleX = 1f;
			} else {
				_movie.view.scaleX = _movie.view.scaleX;
			}
			updateViewBounds();
			
			_movieStatus = kMovieStatus.Attacking;
			
			_movie.tweenMode = kTweenMode.SkipNoLabelFrames;
			_movie.loop = false;
			_movie.gotoAndPlay("fightA_start", "fightA_end", (BBFlashMovie a) => {
				wait();
			});

			_movie.addFrameEventListener(this, (BBFlashMovie obj) => {
				if(obj == _movie && _movie.currentLabel == "jian") {
					PPSound.Sound(_model.asset["sndRange"].Value);
					
					if(target.currentGrid.col > currentGrid.col) {
						_movie.view.scaleX = -1f;
					} else if(target.currentGrid.col < currentGrid.col) {
						_movie.view.scaleX = 1f;
					} else {
						_movie.view.scaleX = _movie.view.scaleX;
					}
					updateViewBounds();
					
					// The bullet starts at the centre of the view bounds in parent coordinates.
					// Damage is rolled at this frame.
					Bullet bullet = new Bullet(_map, _view.position + _viewBounds.center, target, getDamage(), _bulletName, _bulletShot, _bulletCurve, _bulleShotOnGround, this, null);
					_map.sfxLayer.addChild(bullet);

					// The listener removes itself after firing, so each attack spawns one bullet.
					_movie.removeFrameEventListener(this);
				}
			});
			
			// attackingSfx
			_attackingSfxMovie = Flash.GetMovie(Flash.BATTLE, _flash + "_ilA");
			_attackingSfxMovie.loop = false;
			_attackingSfxMovie.play((BBFlashMovie a) => {
				_attackingSfxMovie.view.removeFromParent();
				_attackingSfxMovie = null;
			});
			_attackingSfxMovie.view.scaleX = _movie.view.scaleX;
			_attackingSfxMovie.view.position = _movie.view.position;
			_view.addChild(_attackingSfxMovie.view, 1);
			
		}

		/// <summary>
		/// Damage lands at the effect clip's "hit" label, and only if the target is still alive
		/// then. Units that have a bullet type use the "fightB" clip and the "_ilB" effect.
		/// </summary>
		private void melee(Monster mon) {
			// Set movie's direction
			if(mon.currentGrid.col > currentGrid.col) {
				_movie.view.scaleX = -1f;
			} else if(mon.currentGrid.col < currentGrid.col) {
				_movie.view.scaleX = 1f;
			} else {
				_movie.view.scaleX = _movie.view.scaleX;
			}
			updateViewBounds();
			
			_movieStatus = kMovieStatus.Attacking;
			
			_movie.tweenMode = kTweenMode.SkipNoLabelFrames;
			_movie.loop = false;
			
			string meleeLabelPrefix = "fight";
			string fightSfx = _flash + "_il";
			if(_bulletName != null) {
				meleeLabelPrefix = "fightB";
				fightSfx += "B";
			}
			_movie.gotoAndPlay(meleeLabelPrefix + "_start", meleeLabelPrefix + "_end", (BBFlashMovie a) => {
				wait();
			});
			
			// attackingSfx
			_attackingSfxMovie = Flash.GetMovie(Flash.BATTLE, fightSfx);
			_attackingSfxMovie.loop = false;
			_attackingSfxMovie.play((BBFlashMovie a) => {
				_attackingSfxMovie.view.removeFromParent();
				_attackingSfxMovie = null;
			});
			_attackingSfxMovie.view.scaleX = _movie.view.scaleX;
			// The effect is added to the parent, one z above this unit, so its position adds this
			// view's position.
			_attackingSfxMovie.view.position = _movie.view.position + _view.position;
			_attackingSfxMovie.view.zOrder = _view.zOrder + 1;
			_view.parent.addChild(_attackingSfxMovie.view);
			
			// hitSfx
			_attackingSfxMovie.tweenMode = kTweenMode.SkipNoLabelFrames;
			_attackingSfxMovie.addFrameEventListener(this, (BBFlashMovie obj) => {
				if(obj == _attackingSfxMovie && _attackingSfxMovie.currentLabel == "hit") {
					PPSound.Sound(_model.asset["sndMelee"].Value);

					BBFlashMovie hitSfx = Flash.GetMovie(Flash.BATTLE, fightSfx + "XX");
					hitSfx.loop = false;
					hitSfx.play((BBFlashMovie a) => {
						hitSfx.view.removeFromParent();
					});

					hitSfx.view.position = new Vector2(0, mon.viewBounds.size.y * 0.4f);
					hitSfx.view.scaleX = _movie.view.scaleX;
					mon.view.addChild(hitSfx.view, Z_TEMP);

					if(!mon.isDead) { // if still alive
						/* take the damage */
						int damage = getDamage();
						mon.playAttackedMovie();
						int lastNum = mon.getNum();
						mon.takeDamage(this, damage);

						/* check blood attack */
						if(_isBlood) {
							// Lifesteal heals only up to the front unit's missing hp. With hp 10
							// and 4 left, at most 6 is healed.
							int bloodPoint = Math.Min(damage, _hp - getCurrentLeftHp());
							_totalHp += bloodPoint;
							updateHp();
						} else if(_isDeathAttack) {
							// 20% chance of a follow-up hit, ignoring shield and defense, worth at
							// least half the target's remaining count, rounded down, times its
							// per-unit hp. For 7 left at 30 hp that is 3 × 30 = 90.
							if(UnityEngine.Random.Range(0, 100) < 20) {
								/* check deathAttack */
								int currentNum = mon.getNum();
								int minDamage = Mathf.FloorToInt(currentNum / 2f) * mon.hp;
								damage = Math.Max(minDamage, damage);
								mon.takeDamage(this, damage, true, true);

								BBFlashMovie deathMovie = Flash.GetMovie(Flash.BATTLE, "emo_ilBXX");
								deathMovie.loop = false;
								deathMovie.play((BBFlashMovie a) => {
									deathMovie.view.removeFromParent();
								});
								mon.view.addChild(deathMovie.view);
							}
						} else if(_isGhost) {
							// Gains 80% of the units this hit killed, rounded down but at least 1,
							// each at this unit's hp. Killing 4 gains 3 units.
							int currentNum = mon.getNum();
							int killed = lastNum - currentNum;
							
							if(killed > 0) {
								killed = Math.Max(1, Mathf.FloorToInt(killed * 0.8f));
								int gained = killed * hp;
								_totalHp += gained;
								updateHp();
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Collects the four diagonal corners, then the cells left and right of each footprint row,
		/// then the cells below and above each column, skipping cells off the map. The array holds
		/// the maximum of 2×cols + 2×rows + 4 slots.
		/// </summary>
		private Grid[] getNeabyGrids() {
			if(_nearbyGridsDirty) {
				Grid[] grids = new Grid[_size.col * 2 + _size.row * 2 + 4];
				for(int i = 0; i < grids.Length; i++) {
					grids[i] = Grid.NULL_GRID;
				}
				
				int index = 0;
				if(_currentGrid.row > 0) { // left corner
					if(_currentGrid.col > 0) { // up
						grids[index++] = new Grid(_currentGrid.row - 1, _currentGrid.col - 1);
					}

					if(_currentGrid.col + _size.col < _map.tiles2x2[0].Length) { // right
						grids[index++] = new Grid(_currentGrid.row - 1, _currentGrid.col + _size.col);
					}
				}
				
				if(_currentGrid.row + _size.row < _map.tiles2x2.Length) { // right corner
					if(_currentGrid.col > 0) { // down
						grids[index++] = new Grid(_currentGrid.row + _size.row, _currentGrid.col - 1);
					}
					if(_currentGrid.col + _size.col < _map.tiles2x2[0].Length) { // left
						grids[index++] = new Grid(_currentGrid.row + _size.row, _currentGrid.col + _size.col);
					}
				}

				for(int subRow = 0; subRow < _size.row; subRow++) {
					int row = _currentGrid.row + subRow;
					int col1 = _currentGrid.col - 1;
					int col2 = _currentGrid.col + _size.col;
					
					if(col1 >= 0) {
						grids[index++] = new Grid(row, col1);
					}
					
					if(col2 < _map.tiles2x2[0].Length) {
						grids[index++] = new Grid(row, col2);
					}
				}

				for(int subCol = 0; subCol < _size.col; subCol++) {
					int col = _currentGrid.col + subCol;
					int row1 = _currentGrid.row + _size.row;
					int row2 = _currentGrid.row - 1;
					
					if(row1 < _map.tiles2x2.Length) {
						grids[index++] = new Grid(row1, col);
					}
					
					if(row2 >= 0) {
						grids[index++] = new Grid(row2, col);
					}
				}
				
				_nearbyGrids = grids;
				_nearbyGridsDirty = false;
			}
			
			return _nearbyGrids;
		}

		/// <summary>
		/// Walkers copy terrain from tiles2x2, while fliers start from an all-zero grid. Living
		/// enemies' cells are always set to 1, friends' cells only when isBlockedByFriends is true.
		/// Empty cells and this unit's own cells keep their terrain value.
		/// </summary>
		private byte[][] createMapTiles(bool isBlockedByFriends) {
			byte[][] mapTiles = new byte[_map.tiles2x2.Length][];
			for(int i = 0; i < mapTiles.Length; i++) {
				mapTiles[i] = new byte[_map.tiles2x2[i].Length];

				if(!_isFly) { 
					// if I'm not fly, copy the empty grids from the _map.tiles2x2
					// if I'm flying, the the mapTiles are all zero first
					Array.Copy(_map.tiles2x2[i], mapTiles[i], mapTiles[i].Length);
				}
				
				for(int j = 0; j < mapTiles[i].Length; j++) {
					byte monId = _map.placementLayer.monsterTiles[i][j];
					if(monId == _id || monId == 0) { // myself or an empty grid
						continue;
					}
					
					Monster another = _map.placementLayer.getMonster(monId);
					if(another.isDead) { // found a dead monster, ignore it
						continue;
					}
					
					if(another._isEvil != _isEvil) { // into a different group (eg: mine is evil, and other is hero)
						mapTiles[i][j] = 1; // block the grid
					} else { // into the same group (eg: mine is evil, and other is evil too)
						if(isBlockedByFriends) {
							mapTiles[i][j] = 1; // block the grid
						}
					}
				}
			}
			return mapTiles;
		}

		/// <summary>
		/// Runs A* from the footprint to each living enemy and keeps the first step of the shortest
		/// path. path[0] is the current cell, so a path shorter than 2 offers no step. The strict
		/// comparison keeps the earlier enemy on ties.
		/// </summary>
		private Grid findGrid(byte[][] mapTiles, List<Monster> enemies) {
			AStar aStar = new AStar(mapTiles);
			
			int steps = int.MaxValue;
			Grid target = Grid.NULL_GRID;
			foreach(Monster enemy in enemies) {
				if(enemy.isDead) {
					continue;
				}
				
				List<Grid> path = aStar.findPath(_currentGrid, _size, enemy.currentGrid, enemy._size);
				if(path == null) {
					continue;
				}
				
				int parthSize = path.Count;
				if(parthSize < 2) { // if I've alreay arrived 
					continue;
				}
				
				if(parthSize < steps) {
					target = path[1];
					steps = parthSize;
				}
			} /* foreach */
			
			return target;
		}

		public int getNum() {
			// Ceiling division: 25 with _hp 10 gives 3, and 0 gives 0.
			int num = Mathf.CeilToInt(1f * _totalHp / _hp);
			num = Math.Max(num, 0);
			return num;
		}

		private int getCurrentLeftHp() {
			// With _hp 10: a pool of 23 gives 3, 30 gives 10, and 0 gives 0.
			int leftHp = _totalHp % _hp;
			
			// left hp is zero, but _totalHp's not zero means _hp's equal to leftHp
			if(leftHp == 0 && _totalHp != 0) {
				leftHp = _hp;
			}
			
			return leftHp;
		}

		private int getDamage() {
			// The inclusive damage roll is multiplied by the living count.
			int ret = UnityEngine.Random.Range(_damageMin, _damageMax + 1) * getNum();
			
			HeroModel hero = DataManager.Instance.hero;

			// add the hero's attack bonus for the hero camp
			if(!_isEvil) {
				// Hero side gets 10% per attack point above 1. For example, 200 with attack 3
				// becomes 200 + round(20 × 2) = 240.
				ret += Mathf.RoundToInt(ret / 10f * (SharedRules.GetHeroAttack(hero) - 1));
			} else {
				// Evil side gets ×1.1, then ×(1 + 0.2 × revolution). For example, 200 becomes 220,
				// then 264 at revolution 1.
				ret = Mathf.FloorToInt(1.1f * ret);
				ret = Mathf.FloorToInt(ret * (1 + 0.2f * hero.revolution));
			}
			
			if(_isBerserk) {
				ret *= 2;
			}
			
			return ret;
		}

		public void updateHp() {
			_numLabel.text = getNum().ToString();
			// The bar shows the front unit's fraction, not the whole pool.
			_hpProgress.scaleX = (1f * getCurrentLeftHp()) / _hp;
			
			// Colour priority runs shield or dragon scales (blue), then berserk (red), then regen
			// (green).
			if(_isShielded || _isDragonScales) {
				_numLabel.color = new Color32(128, 128, 255, 255);
			} else if(_isBerserk) {
				_numLabel.color = new Color32(255, 128, 128, 255);
			} else if(_isRegen) {
				_numLabel.color = new Color32(128, 255, 128, 255);
			} else {
				_numLabel.color = Color.white;
			}
		}

		/// <summary>
		/// Bounds are in _view's local space. When the clip is mirrored, the x range is negated and
		/// swapped so that xMin stays below xMax.
		/// </summary>
		private void updateViewBounds() {
			_viewBounds = _movie.bounds;
			_viewBounds.position += _movie.view.position;
			
			/* set the bounds to real */
			if(FloatUtils.Small(_movie.view.scaleX, 0)) {
				float xMax = -viewBounds.xMax;
				float xMin = -viewBounds.xMin;
				_viewBounds.xMax = xMin;
				_viewBounds.xMin = xMax;
			}
		} /* updateViewBounds() */

		/// <summary>
		/// With base 60: 30 when slowed, 120 when hastened, 60 when both apply, and 0 when rooted
		/// regardless of the others.
		/// </summary>
		private float getRealSpeed() {
			float speed = _moveSpeed;

			if(_isSpeeddown) {
				speed /= 2;
			}

			if(_isSpeedup) {
				speed *= 2;
			}

			if(_isRooted) {
				speed = 0;
			}

			return speed;
		}
		
		public void addBuff(Buff buff) {
			_buffs.Add(buff);
			// Refreshes the label. The status flags themselves are set through the properties.
			updateHp();
		}

		public void turnOff() {
			// With cascadeColorEnabled, the grey tint also reaches the clip and labels.
			_view.color = new Color32(150, 150, 150, 255);
		}

		public void turnOn() {
			_view.color = Color.white;
		}

		public float movieScaleX {
			get {
				return _movie.view.scaleX;
			}
		}

		public float movieOffsetY {
			get { return _movie.view.positionY; }
		}

		public void resetTarget() {
			// Only the travel target is dropped. The cells claimed in monsterTiles stay as they
			// are.
			_targetGrid = Grid.NULL_GRID;
		}

		public Vector2 movieCenter {
			get {
				// Centre of the main clip's bounds in the parent's coordinates.
				return _view.position + _movie.view.position + _movie.bounds.center;
			}
		}
	} /* Monster */
} /* namespace game.battle */
