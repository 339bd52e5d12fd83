/*
 * Drives the player hero on the map. A per-frame tick registered on the hero slot moves the hero
 * along a direction that move() sets and wait() clears, and each step is checked against blocked
 * forts, unvisited elf gates, the map edges, the block layer and the current terrain. When a
 * straight step fails, the hero first tries to cross between land and water, which starts a
 * multi-tick landing slide with a fade; otherwise it retries the step turned by ±20 to ±80
 * degrees. setPosition keeps the model, the slot and the map camera in step and fires enemy alerts
 * and placement enter callbacks, while any visiting status other than NoVisiting pauses the clock
 * and freezes input.
 */
using System;
using UnityEngine;
using System.Linq;
using BBGamelib;
using game.model;

namespace game.map {
	// map hero
	public class HeroLogic {

		public const string EVENT_EXP_CHANGED       = "EVENT_EXP_CHANGED";
		public const string EVENT_LV_CHANGED        = "EVENT_LV_CHANGED";
		public const string EVENT_ARMY_CHANGED      = "EVENT_ARMY_CHANGED";		
		public const string EVENT_MONEY_CHANGED     = "EVENT_MONEY_CHANGED";
		public const string EVENT_LEADERSHIP_CHANGED= "EVENT_LEADERSHIP_CHANGED";
		#region static	
		/// <summary>
		/// Speeds in pixels per second, scaled by the fixed frame interval in update; at an
		/// interval of 1/60 s, walking moves 4 px per tick.
		/// </summary>
		private const float MAP_HERO_SPEED_WALK = 240.0f;
		private const float MAP_HERO_SPEED_SWIM = 280.0f;
		/// <summary>
		/// Added to _landingPhase once per tick, so a landing goes from 0 to 1 in about 34 ticks
		/// (33 × 0.03 = 0.99, 34 × 0.03 = 1.02).
		/// </summary>
		private const float MAP_LANDING_STEP_LENGHT = 0.03f;
		
		private const string HERO_MC = "zhujie";
		#endregion

		private enum kMovieStatus {
			Unload,
			Moving,
			Waiting,
			Swimming,
			WaitingInWater
		}

		public	enum kVisitingStatus{
			NoVisiting,
			VisitingEnemy,
			VisitingChest, 
			VisitingMagicTower,
			VisitingVillage,
			VisitingCity, 
			VisitingWeeken,
			VisitingTrap,
			VisitingElfGate,
			VisitingGate,
			VisitingMenu,
			VisitingTransaction
		}		

		#region fields
		private MapLogic 	_map;
		private CCNodeRGBA 	_slot;
		private HeroModel 	_model;

		/// <summary>
		/// Records which animation is running, so that repeated move() and wait() calls do not
		/// restart the same movie.
		/// </summary>
		private kMovieStatus			_movieStatus;
		private BBFlashMovie 			_swimMovie;
		private BBFlashMovie 			_landMovie;
		private Vector2 				_moveDirection;
		/// <summary>
		/// Hero footprint relative to its position: x spans -30..30 and y spans -10..15. It is
		/// offset to a candidate position before every collision and terrain test.
		/// </summary>
		private Rect 					_bounds;
		/// <summary>
		/// Terrain the hero currently stands on. During a landing it still holds the terrain it
		/// started from, and it is flipped only when the landing ends.
		/// </summary>
		private bool 					_isOnLand;

		// lading
		private bool 					_isLanding;
		/// <summary>
		/// Target of the landing slide: the boat's position when boarding, or the probed shore
		/// point when disembarking.
		/// </summary>
		private Vector2 				_landingPosition;
		private float 					_landingPhase;
		/// <summary>
		/// Boat being boarded; it is removed from the placement layer once the slide finishes.
		/// </summary>
		private Boat 					_landingBoat;

		// 渲染英雄入水时产生的水波
		private CCAction				_genWaveAction;

		/// <summary>
		/// While this is not NoVisiting, update, move and wait all return immediately.
		/// </summary>
		private	kVisitingStatus			_visitingStatus;
		#endregion

		#region constructor
		public HeroLogic(HeroModel model, MapLogic map){
			_map = map;
			_model = model;

			// create slot
			_slot = map.placementLayer.heroSlot;
			// The tick runs for as long as the slot's scheduler runs it; it is the only thing that
			// advances movement and landing.
			_slot.schedule(new BBGamelib.scheduler.TICK_IMP(update));

			_slot.position = model.currentPosition;

			// fix: update 的时候 flip 首先需要 update view 的 cascadeOpacityEnabled
			_slot.cascadeOpacityEnabled = true;
			// Restores the facing from the model, because a negative scaleX mirrors every child
			// movie.
			_slot.scaleX = _model.isFlip ? -1 : 1 ;

			_movieStatus = kMovieStatus.Unload;
			_swimMovie = null;
			_landMovie = null;

			_moveDirection = Vector2.zero;
			_bounds = new Rect(-30.0f, -10.0f, 60.0f, 25.0f);

			// The starting terrain decides whether the constructor's wait() shows the walking
			// figure or the boat.
			_isOnLand = map.isOnLand(model.currentPosition);

			_isLanding = false;
			_landingPosition = Vector2.zero;
			_landingPhase = 0.0f;

			// Runs before the explicit assignment below; the field still holds its default,
			// NoVisiting (the first enum member), so wait() is not skipped.
			wait();

			_visitingStatus = kVisitingStatus.NoVisiting;
	
		}
		#endregion

		public HeroModel	model { get { return _model; }}
		public CCNodeRGBA	view  { get { return _slot; }}
		public bool			isLanding { get { return _isLanding; }}

		public kVisitingStatus visitingStatus {
			get { return _visitingStatus; }
			// Every assignment posts a notification, even when the value does not change.
			// NoVisiting resumes the clock and any other value pauses it.
			set { 
				_visitingStatus = value;
				if(_visitingStatus == kVisitingStatus.NoVisiting){
					NSNotificationCenter.defaultCenter.postNotification(Clock.EVENT_RESUME_CLOCK, this);
				}else {
					NSNotificationCenter.defaultCenter.postNotification(Clock.EVENT_PAUSE_CLOCK, this);
				}
			}
		}
		#region methods
		// ticker
		private void update(float passedSeconds){
			// The measured delta is replaced by the director's fixed interval, so the distance per
			// tick does not follow frame-time spikes.
			passedSeconds = CCDirector.sharedDirector.animationInterval;

			if(_visitingStatus != kVisitingStatus.NoVisiting){
				// 拜访中，不支持任何操作
				return;
			}
			
			if(_isLanding){
				if(FloatUtils.Small(_landingPhase, 1.0f)){
					// TDD 试探出来的比较好的比率是 10
					Vector2 unitVector = (_landingPosition - _model.currentPosition) / ((1.0f - _landingPhase) * 10.0f);
					Vector2 position = _model.currentPosition + unitVector;
					setPosition(position);
					_landingPhase += MAP_LANDING_STEP_LENGHT;

					// Boarding from land fades the walking figure out, and disembarking fades it
					// back in.
					if(_isOnLand){
						_slot.opacity = (byte)(255.0f * (1.0f - _landingPhase));
					}else{
						_slot.opacity = (byte)(255.0f * _landingPhase);
					}

				 	if(FloatUtils.EB(_landingPhase, 1.0f)){
						// 结束着陆动画
						_landingPhase = 1.0f;
						_model.currentPosition = _landingPosition;
						_landingPosition = Vector2.zero;
						_landingPhase = 0.0f;
						_isLanding = false;
						// _isLanding is cleared first, so this final setPosition also runs the
						// enter check. ignorPrePos lets a placement fire even when the hero was
						// already inside its enter bounds.
						setPosition(_model.currentPosition, true);

						// Here _isOnLand still holds the terrain the landing started from, so the
						// true branch means the hero has just boarded.
						if(_isOnLand){
							// 登船
							_isOnLand = false;
							_map.placementLayer.removeBoat(_landingBoat);
							_landingBoat = null;
						}else{
							// 下船
							_isOnLand = true;
							if(_genWaveAction != null){
								view.stopAction(_genWaveAction);
								_genWaveAction = null;
							}
						}
						// wait() now sees the new terrain and selects the matching idle animation.
						wait();
						_slot.opacity = 255;
					}
				}
				return;
			}

			// A zero direction means the hero is idle; move(Vector2.zero) leaves the current
			// animation as it is.
			if(_moveDirection != Vector2.zero){
				Vector2 moveBy;

				if(_isOnLand){
					moveBy = _moveDirection * MAP_HERO_SPEED_WALK * passedSeconds;
				}else{
					moveBy = _moveDirection * MAP_HERO_SPEED_SWIM * passedSeconds;
				}

				// flip
				if(FloatUtils.Big(moveBy.x, 0.0f)){
					_slot.scaleX = -1.0f;
					_model.isFlip = true;
				}else{
					_slot.scaleX = 1.0f;
					_model.isFlip = false;
				}


				// Short-circuit order: a land/water crossing is tried only when the straight step
				// fails. Turned steps are tried only when both fail, in the order 20, -20, 30, -30
				// … 80, -80, stopping at the first success.
				if ( (!processMove(moveBy, 0)) && (!processLanding(moveBy))){
					// try adjusting direction to keep moving
					int step = 10;
			 	    for(int turnDegree = 20; turnDegree < 90; turnDegree += step){
						if(processMove(moveBy, turnDegree)){
							break;
						}

						if(processMove(moveBy, -turnDegree)){
							break;
						}
					}	
				}
			}
		}

		/// <summary>
		/// Returns true when the hero's footprint at the destination overlaps the enter bounds of
		/// any fort whose isBlocked is set. Other forts do not block.
		/// </summary>
		private bool isBlockedByFort(Vector2 moveBy){
			// 检查前方是否有封锁任务的路障

			// 检查目标位置，必须讲英雄的偏移和朝向的偏移都考虑进去
			Vector2 movedToPosition = _model.currentPosition + moveBy;
			Rect heroBounds = _bounds;
			heroBounds.position += movedToPosition;

			// 只把 Blocker 拿出来
			foreach(Placement p in _map.placementLayer.placements){
				
				if(p is Fort){
					Fort f = p as Fort;
					if(f.isBlocked){
						Rect fortEnterBounds = p.enterBounds;
						fortEnterBounds.position += p.position;
						
						if(ccUtils.RectIntersectsRect(heroBounds, fortEnterBounds)){
							// can not move
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Unvisited elf gates block by their colliderBounds rather than their enterBounds. Once a
		/// gate's model is marked visited, it stops blocking.
		/// </summary>
		private bool isBlockedByElfGate(Vector2 moveBy){
			// 检查前方是否有封锁任务的路障

			// 检查目标位置，必须将英雄的偏移和朝向的偏移都考虑进去
			Vector2 movedToPosition = _model.currentPosition + moveBy;
			Rect heroBounds = _bounds;
			heroBounds.position += movedToPosition;

			// 只把 Blocker 拿出来
			foreach(Placement p in _map.placementLayer.placements){
				
				if(p is ElfGate){
					ElfGate elfGate = p as ElfGate;
					if(!elfGate.model.isVisited){
						Rect fortEnterBounds = p.colliderBounds; // ElfGate 拥有的是 colliderBounds
						fortEnterBounds.position += p.position;
						
						if(ccUtils.RectIntersectsRect(heroBounds, fortEnterBounds)){
							// can not move
							return true;
						}
					}
				}
			}
			
			return false;
		}


		/// <summary>
		/// Probes a point one tile ahead horizontally and 0.4 of a tile ahead vertically, following
		/// the signs of the movement. An axis is dropped when the other axis dominates by more than
		/// 2×. For example, (1, 3) gives (0, 0.4 × tile height), and (3, 0) gives (tile width, 0).
		/// Unity's Mathf.Sign(0) returns 1, which is why an exactly zero component must be cleared
		/// explicitly.
		/// </summary>
		private bool processLanding(Vector2 moveBy){
			const float OFFSET_RATE = 0.4f; // 精灵脚底的偏移量

			Vector2 tileSize = new Vector2(MapUtils.TileSize.x, MapUtils.TileSize.y * OFFSET_RATE);
			Vector2 movedToPeekPos = new Vector2(tileSize.x * Mathf.Sign(moveBy.x), tileSize.y * Mathf.Sign(moveBy.y));
			if(Mathf.Abs(moveBy.y) > 2.0f * Mathf.Abs(moveBy.x) || FloatUtils.EQ(moveBy.x, 0.0f)){
				// 如果移动的 Y 方向的偏移量远大于 X 方向的偏移量，则我们认为这次移动是一次强烈 Y 移动，强化 X 方向的偏移量，避免 Hero 上下转头的情况
				movedToPeekPos.x = 0.0f;
			}else if(Mathf.Abs(moveBy.x) > 2.0f * Mathf.Abs(moveBy.y) || FloatUtils.EQ(moveBy.y, 0.0f)){
				movedToPeekPos.y = 0.0f;
			}
			
			Vector2 movedToPeek = _model.currentPosition + movedToPeekPos;

			// From land, only a boat at the probe point starts boarding. From water, the probed
			// footprint must lie inside the map, have all four corners on land and not be blocked.
			if(_isOnLand){
				// 英雄在陆地上，判断能否进入水面
				Boat boat = _map.placementLayer.getBoat(movedToPeek);
				if(boat != null){
					PPSound.Sound("fade");
					// moving to the water
					_isLanding = true;
					_landingPosition = boat.position;
					_landingBoat = boat;
					// Returning true stops update from trying turned steps while the landing
					// starts.
					return true;
				}
			}else{
				// 英雄在水面上，探测目标位置是否适合登陆 
				Rect heroBounds = _bounds;
				heroBounds.position += movedToPeek;
				if(FloatUtils.Small(heroBounds.xMin, 0.0f) 
				   || FloatUtils.EB(heroBounds.xMax, _map.mapSize.x) 
				   || FloatUtils.Small(heroBounds.yMin, 0.0f) 
				   || FloatUtils.EB(heroBounds.yMax, _map.mapSize.y)){
					// out of map bounds
					return false;
				}

				// blocked
				if(isPlaceable(heroBounds, true) && !_map.blockLayer.isBlocked(heroBounds)){
					PPSound.Sound("fade");
					// moving to the land
					_isLanding = true;
					_landingPosition = movedToPeek;

					// 先给水面添加上船，放久了以后水面应该是没有船的
					BoatModel boatModel = new BoatModel();
					// The boat left behind is placed at the hero's current water position and
					// mirrors the hero's facing.
					boatModel.position = _model.currentPosition;
					boatModel.flipX = _slot.scaleX < 0.0f;
					Boat boat = new Boat(boatModel, this._map.model);
					_map.placementLayer.addBoat(boat);
					// The walking movie is shown at once, while the slot opacity fades it in
					// during the slide.
					setMov();

					return true;
				}
			}


			return false;
		}

		/// <summary>
		/// Rotates moveBy by the given degrees before every test. The step is committed through
		/// setPosition only when it passes the fort, elf gate, map edge, block and same-terrain
		/// checks.
		/// </summary>
		private bool processMove(Vector2 moveBy, int rotation){
			// 给 moveBy 旋转指定角度
			if(rotation != 0){
				CGAffineTransform trans = CGAffineTransform.MakeRotation(ccUtils.CC_DEGREES_TO_RADIANS(rotation));
				moveBy = CGAffineTransform.CGPointApplyAffineTransform(moveBy, trans);
			}


			if(isBlockedByFort(moveBy) == true){
				// 有障碍物
				return false;
			}

			if(isBlockedByElfGate(moveBy) == true){
				return false;
			}

			Vector2 movedToPosition = _model.currentPosition + moveBy;
			Rect heroBounds = _bounds;
			heroBounds.position += movedToPosition;
			
			// Rejects the step if the left or bottom edge of the footprint goes below 0, or if the
			// right or top edge reaches the map width or height.
			if(FloatUtils.Small(heroBounds.xMin, 0.0f) 
			   || FloatUtils.EB(heroBounds.xMax, _map.mapSize.x) 
			   || FloatUtils.Small(heroBounds.yMin, 0.0f) 
			   || FloatUtils.EB(heroBounds.yMax, _map.mapSize.y)){
				// out of map bounds
				return false;
			}
			
			// blocked
			if(!_map.blockLayer.isBlocked(heroBounds) && isPlaceable(heroBounds, _isOnLand)){
				// moved to the position
				setPosition(movedToPosition);
				return true;
			}

			return false;
		}

		// 判断矩形 bounds 与当前地形是否一致
		// 例如当前英雄是在陆地上，则 bounds 的 4 个点和 1-2 条分割线都必须相同时，才可能返回 true
		private bool isPlaceable(Rect bounds, bool isOnLand){
			if(isOnLand){
				if(_map.isOnLand(bounds.min) 
				   && _map.isOnLand(bounds.max) 
				   && _map.isOnLand(new Vector2(bounds.xMin, bounds.yMax))
				   && _map.isOnLand(new Vector2(bounds.xMax, bounds.yMin))){
					return true;
				}
			}else{
				if(!_map.isOnLand(bounds.min) 
				   && !_map.isOnLand(bounds.max) 
				   && !_map.isOnLand(new Vector2(bounds.xMin, bounds.yMax))
				   && !_map.isOnLand(new Vector2(bounds.xMax, bounds.yMin))){
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Updates the model, the slot and the camera, then scans the placements whose views are
		/// visible. Unbeaten enemies whose alert bounds contain the new point turn to face the
		/// hero, even during a landing. Outside a landing, the first placement the hero newly
		/// enters gets onHeroEnter, and the scan stops there.
		/// </summary>
		private void setPosition(Vector2 toPos, bool ignorPrePos = false){
			Vector2 fromPos = _model.currentPosition;
			_model.currentPosition = toPos;
			_slot.position  = toPos;

			// reset map's position
			_map.showView(toPos);

			// combat or others
			foreach(Placement p in _map.placementLayer.placements){
				CCNode view = p.takeView(false);
				if(view == null || !view.visible){
					// ignore
					continue;
				}

				if(p is Enemy){
					Enemy enemy = p as Enemy;
					if(enemy.model.beaten){
						continue;
					}
					Rect bounds = enemy.alertBounds;
					bounds.position += view.position;
					if(bounds.Contains(toPos)){
						enemy.setFaceToHero(this);
					}
				}

				if(_isLanding){
					// prevent landing and entering coincidentally
					continue;
				}

				Rect enterBounds = p.enterBounds;
				enterBounds.position += view.position;
				if(enterBounds.Contains(toPos) && (ignorPrePos || !enterBounds.Contains(fromPos))){
					// 放宽检查条件，最近一次移动动作没有走过 enterBounds，但有时没有过，一种临界查 bugs
					// 已经在移动中走过了 enterBounds
					p.onHeroEnter(this);
					if(p is Enemy){
						// For enemies, the model position is reset to the previous point, while
						// the slot and the camera stay at the new one.
						_model.currentPosition = fromPos;
					}
					break;
				}
			}

		}

		/// <summary>
		/// A zero direction only stops the movement. Any other direction is normalised, so (3, 4)
		/// becomes (0.6, 0.8).
		/// </summary>
		public void move(Vector2 direction){
			if(_visitingStatus != kVisitingStatus.NoVisiting){
				return;
			}

			// normallize
			if(direction == Vector2.zero){
				_moveDirection = Vector2.zero;
				return;
			}

			// Normalize = v / Distance(v, Vector2.zero);
			_moveDirection = direction / Vector2.Distance(direction, Vector2.zero);

			if(_isOnLand){
				if(_movieStatus == kMovieStatus.Moving){
					return;
				}

				setMov();
				_movieStatus = kMovieStatus.Moving;
			}else{
				// Outside the Sky theme, the wave spawner starts here and creates a ripple every
				// 0.1 s. In the Sky theme, setSwim starts it instead.
				if(!_map.model.theme.Equals(Theme.Sky) && _genWaveAction == null){
					// 渲染英雄在水面移动时产生的水波
					CCCallBlock genWaveBlock = new CCCallBlock(genWave);
					CCDelayTime delayTime = new CCDelayTime(0.1f);
					CCActionInterval waveActions = (CCActionInterval)CCSequence.Actions(genWaveBlock, delayTime);
					_genWaveAction = new CCRepeatForever(waveActions);

					view.runAction(_genWaveAction);
				}
				if(_movieStatus == kMovieStatus.Swimming || _isLanding){
					return;
				}
				
				// The boat or lava sound plays only when swimming starts from idling in water.
				if(_movieStatus == kMovieStatus.WaitingInWater){
					if(!_map.model.theme.Equals(Theme.Sky) ){
						if(_map.model.theme.Equals(Theme.Fire)){
							PPSound.Sound("lava");
						}else{
							PPSound.Sound("boat");
						}
					}
				}
				this.setSwim();
				_movieStatus = kMovieStatus.Swimming;
			}

		}

		/// <summary>
		/// Creates a one-shot wave movie at the hero's current position. It is added to the slot's
		/// parent 10 z-levels below the hero and removed when it finishes. In the Sky theme, each
		/// wave is randomly offset and flattened.
		/// </summary>
		private void genWave(){
			BBFlashMovie mc = Flash.GetMovie(_map.model.theme.waveFlashFile, "WAT");
			mc.loop = false;
			mc.play(onWaveFinished);

			mc.view.position = _model.currentPosition;
			view.parent.addChild(mc.view, view.zOrder - 10);

			if(_map.model.theme.Equals(Theme.Sky) ){
				mc.view.positionX += -15 + MathUtils.Random() * 30;
				mc.view.positionY += 30 - MathUtils.Random() * 30;
				mc.view.scaleX = 0.7f + MathUtils.Random() * 0.3f;
				mc.view.scaleY = 0.4f;
			}
		}

		private void onWaveFinished(BBFlashMovie mc){
			mc.view.removeFromParent();
		}

		/// <summary>
		/// Clears the direction and switches to the idle animation for the current terrain. In
		/// water outside the Sky theme it also stops the wave spawner; in the Sky theme the spawner
		/// keeps running.
		/// </summary>
		public void wait(){
			if(_visitingStatus != kVisitingStatus.NoVisiting){
				return;
			}

			_moveDirection = Vector2.zero;

			if(_isOnLand){
				if(_movieStatus == kMovieStatus.Waiting){
					return;
				}
				setWait();
				_movieStatus = kMovieStatus.Waiting;
			}else{

				if(!_map.model.theme.Equals(Theme.Sky) && _genWaveAction != null){
					view.stopAction(_genWaveAction);
					_genWaveAction = null;
				}

				if(_movieStatus == kMovieStatus.WaitingInWater){
					return;
				}
				setSwim();
				_movieStatus = kMovieStatus.WaitingInWater;
			}

		}

		/// <summary>
		/// Hides the boat movie and shows the walking figure, creating it if needed. It loops the
		/// frames from the "mov" label up to the frame before "magic".
		/// </summary>
		private void setMov(){
			if(_swimMovie != null && _swimMovie.view.visible == true){
				_swimMovie.stop();
				_swimMovie.view.visible = false;
			}
			
			if(_landMovie == null){
				genLandMovie();
			}else{
				if(_landMovie.view.visible == false){
					_landMovie.view.visible = true;
				}
			}
			
			int movStart = _landMovie.getFrame("mov");
			int movEnd = _landMovie.getFrame("magic") - 1;
			this._landMovie.gotoAndPlay(movStart, movEnd);

			PPSound.Sound("move");
		}
		
		/// <summary>
		/// Shows the walking figure and loops the frames from the "wait" label up to the frame
		/// before "mov". It also stops the non-Sky wave spawner.
		/// </summary>
		private void setWait(){
			if(_swimMovie != null && _swimMovie.view.visible == true){
				_swimMovie.stop();
				_swimMovie.view.visible = false;
			}
			
			if(_swimMovie != null){
				_swimMovie.stop();
				_swimMovie.view.visible = false;
			}
			
			if(_landMovie == null){
				genLandMovie();
			}else{
				if(_landMovie.view.visible == false){
					_landMovie.view.visible = true;
				}
			}
			
			int waitStart = _landMovie.getFrame("wait");
			int waitEnd = _landMovie.getFrame("mov") - 1;
			_landMovie.gotoAndPlay(waitStart, waitEnd);

			if(!_map.model.theme.Equals(Theme.Sky) && _genWaveAction != null){
				view.stopAction(_genWaveAction);
				_genWaveAction = null;
			}
		}
		
		/// <summary>
		/// Created once as a child of the slot, so it inherits the slot's flip and opacity.
		/// </summary>
		private void genLandMovie(){
			_landMovie = Flash.GetMovie(Flash.MONSTERS,HERO_MC);
			_slot.addChild(_landMovie.view);
			_landMovie.loop = true;
			_landMovie.gotoAndStop(0);

			HeroLogic.ProcessHead(_landMovie);
		}

		/// <summary>
		/// Does nothing in the Cave theme or during a landing. Otherwise it hides the walking
		/// figure and shows the looping boat movie, creating it once from the theme's boat file and
		/// freezing its "sp" child at frame 0.
		/// </summary>
		private void setSwim(){
			if(_map.model.theme.Equals(Theme.Cave) || _isLanding){
				return;
			}
			
			if(_landMovie != null && _landMovie.view.visible == true){
				this._landMovie.stop();
				_landMovie.view.visible = false;
			}
			
			if(_map.model.theme.Equals(Theme.Sky) && _genWaveAction == null){
				// 渲染英雄在水面移动时产生的水波
				CCCallBlock genWaveBlock = new CCCallBlock(genWave);
				CCDelayTime delayTime = new CCDelayTime(0.1f);
				CCActionInterval waveActions = (CCActionInterval)CCSequence.Actions(genWaveBlock, delayTime);
				_genWaveAction = new CCRepeatForever(waveActions);
				
				view.runAction(_genWaveAction);
			}

			if(_swimMovie == null){
				_swimMovie = Flash.GetMovie(_map.model.theme.boatFlashFile, "SHIP");
				_slot.addChild(_swimMovie.view);
				_swimMovie.loop = true;
				_swimMovie.play();
				
				if(_map.model.theme.Equals(Theme.Sky) ){
					_swimMovie.getChildByInstanceName("sp").gotoAndStop(0);
				}else{
					_swimMovie.getChildByInstanceName("tg").getChildByInstanceName("sp").gotoAndStop(0);
				}
			}else{
				if(_swimMovie.view.visible == false){
					_swimMovie.view.visible = true;
					_swimMovie.loop = true;
					_swimMovie.play();
				}
			}
		}

		// 处理英雄表情
		public static void ProcessHead(BBFlashMovie heroMovie, bool resetHeadIfNeed = false){
			BBFlashMovie head = heroMovie.getChildByClassName("herohead");
			head.stop();
			
			foreach(CCNode node in head.view.children){
				if(node.userTag != "head100"){
					node.visible = false;
				}
			}
			
			if(head.view.getChildByTag("head100") == null){
				BBFlashMovie mc = Flash.GetMovie(Flash.MONSTERS, "herohead100");
				mc.gotoAndStop(0);

				mc.view.userTag = "head100";
				mc.view.userObject = mc;
				head.view.addChild(mc.view);
				
				CCActionInterval faceActions = 
					CCSequence.Actions(
						new CCDelayTime(3.0f),
						new CCCallBlockO<BBFlashMovie>(DoFace, mc)
						) as CCActionInterval;

				mc.view.runAction(new CCRepeatForever(faceActions));
			}else if(resetHeadIfNeed){
				CCNode node = head.view.getChildByTag("head100");
				BBFlashMovie mc = (BBFlashMovie)node.userObject;
				mc.gotoAndStop(0);
				
				node.stopAllActions();
				CCActionInterval faceActions = 
					CCSequence.Actions(
						new CCDelayTime(3.0f),
						new CCCallBlockO<BBFlashMovie>(DoFace, mc)
						) as CCActionInterval;
				mc.view.runAction(new CCRepeatForever(faceActions));
			}
		}

		/// <summary>
		/// Plays a non-looping expression. Random.Range(0, 100) below 50 picks "cui" or "ke" with
		/// equal odds, and anything else picks "za", giving 25 %, 25 % and 50 %.
		/// </summary>
		private static void DoFace(BBFlashMovie head100){ 
			head100.loop = false;
			int faceProb = UnityEngine.Random.Range(0, 100);
			if(faceProb < 50){
				faceProb = UnityEngine.Random.Range(0, 2);
				if(faceProb == 0){
					head100.gotoAndPlay("cuiA", "cuiB");
				}else if(faceProb == 1){
					head100.gotoAndPlay("keA", "keB");
				}
			}else{
				head100.gotoAndPlay("zaA", "zaB");
			}
		}

		#endregion

	}
}
