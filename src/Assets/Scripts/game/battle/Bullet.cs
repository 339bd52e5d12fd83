/*
 * Flies a looping projectile movie from a start point to a target monster, then plays a hit effect
 * and applies damage. The constructor picks either straight flight or a parabola under constant
 * downward acceleration, and precomputes the arc's launch values. update then advances one fixed
 * step per frame while the map isn't paused, steering toward the target's current position. On
 * arrival, shotSfx plays the sound and effect, damages a living target, and the bullet removes
 * itself.
 */
using UnityEngine;
using BBGamelib;

namespace game.battle
{
	public class Bullet : CCNode
	{
		private Map _map;
		private Monster _shooter;
		private Monster _target;
		private bool _isCurve;
		private string _shotMovieName;
		private bool _shotOnGround;
		private BBFlashMovie _movie;
		private int _damage;
		private Vector2 _start;
		private float _vx;
		private float _vy0;
		private float _ay;
		private float _h;
		private float _elapsed;
		
		
		public Bullet (
			Map map,
			Vector2 firstPosition,
			Monster target,
			int damage,
			string bulletMovieName,
			string shotMovieName,
			bool isCurve,
			bool shotOnGroud,
			Monster shooter,
			BBFlashMovie bulletMc = null
			)
		{
			_map = map;
			_shooter = shooter;
			_target = target;
			_damage = damage;
			_shotMovieName = shotMovieName;
			_shotOnGround = shotOnGroud;
			
			if ( bulletMc == null ) {
				_movie = Flash.GetMovie(Flash.BATTLE, bulletMovieName);
			}
			else {
				_movie = bulletMc;
			}
			
			addChild(_movie.view);
			_movie.loop = true;
			_movie.play();
			
			if ( shooter != null ) {
				nameInHierarchy = string.Format("Bullet: Shooter:{0}", shooter.model.type);
			}
			else {
				nameInHierarchy = "Bullet";
			}
			
			
			position = firstPosition;
			_isCurve = isCurve;
			if ( _isCurve ) {
				_vx = 6 * MapUtils.TileSize.x;
				
				var endPosition = _target.view.position + _target.viewBounds.center;
				_start = position;
				// The apex sits 100 units above the higher of the two ends, so the arc always
				// rises before it falls.
				_h = Mathf.Max(_start.y, endPosition.y) + 100;
				_ay = -3500;
				
				var h1 = _h - _start.y; //发射点的高度差
				var h2 = _h - endPosition.y; // 落地点的高度差
				
				// t1 is the rise time from the start to the apex and t2 the fall time from the
				// apex to the target, both from h = a·t²/2. Example: with both ends at y 0, h1 =
				// h2 = 100 and t1 = t2 ≈ 0.239 s. A 478-unit gap then gives _vx ≈ 1000 and _vy0 ≈
				// 837, which peaks exactly 100 above the start.
				var t1 = Mathf.Sqrt(h1*2 / Mathf.Abs(_ay));
				var t2 = Mathf.Sqrt(h2*2 / Mathf.Abs(_ay));
				
				var w1 = endPosition.x - _start.x;
				_vx = Mathf.Abs(w1) / (t1 + t2);
				
				_vy0 = -t1 * _ay;
				_elapsed = 0;
			}
			else
				_vx = 12 * MapUtils.TileSize.x;
			
			// Flip the movie when the target lies to the right. Tilt angles are later multiplied
			// by this sign, so the tilt mirrors too.
			if ( FloatUtils.Big(target.view.positionX, positionX) ) {
				_movie.view.scaleX = -1;
			}
			
			scheduleUpdateWithPriority(0);
			// update ignores its argument and always advances one frame interval, so this call
			// places and tilts the bullet before its first scheduled frame.
			update(0);
		}
		
		public override void update (float dt)
		{
			// Fixed step, so the flight follows the frame count rather than real elapsed time.
			dt = CCDirector.sharedDirector.animationInterval;
			if ( _map.isPaused )
				return;
			
			var endPosition = _target.view.position + new Vector2(0, _target.viewBounds.center.y);
			var startPosition = position;
			var dist = Vector2.Distance(endPosition, startPosition);
			// Step length for this frame, capped at the remaining distance so a straight bullet
			// never overshoots. It uses _vx from before any recalculation below, so a new _vx only
			// takes effect on the next frame.
			var dist2 = Mathf.Min(_vx * dt, dist);
			
			if ( _isCurve ) {
				// projectile
				_elapsed += dt;
				var vy = _vy0 + _elapsed * _ay;
				var y = _vy0 * _elapsed + _ay * (_elapsed*_elapsed) / 2 + _start.y;
				var x = startPosition.x;
				if ( FloatUtils.Big(vy, 0) ) {
					// 如果运动方向是向上的, 为了保证落点准确, 调整vx值
					var h2 = _h - endPosition.y;
					// While rising, the remaining flight time is the time to the apex plus the
					// fall from the apex to the target height. _vx is re-solved, signed, so the
					// arc still lands on a target that may have moved.
					var t1 = Mathf.Abs(vy / _ay);
					var t2 = Mathf.Sqrt(h2*2 / Mathf.Abs(_ay));
					_vx = (endPosition.x - startPosition.x) / (t1 + t2);
					
					x += dist2;
				}
				else {
					// 因为速度影响, 可能出现未到达目标点, 下落高度已经到达目标高度, 此时为了保证落点准确, 需要调整_vx值
					var deltaH1 = startPosition.y - endPosition.y;
					if ( FloatUtils.EQ(deltaH1, 0) == false ) {
						var a = Mathf.Abs(_ay);
						var v0 = Mathf.Abs(vy);
						// Solves deltaH1 = v0·t + a·t²/2 for the time left to drop to the target
						// height, and spreads the remaining horizontal gap over that time.
						var t = (Mathf.Sqrt(v0*v0+2*a*deltaH1) - v0)/a;
						_vx = (endPosition.x - startPosition.x)/t;
						
						y = Mathf.Max(y, endPosition.y);
	
						x += dist2;
					}
					else {
						// Already level with the target, so snap onto it.
						y = endPosition.y;
						x = endPosition.x;
					}
				}
				
				// Tilt angle from the velocity direction. A NaN result, for instance when both
				// components are zero, falls back to level.
				var rot = Mathf.Asin(vy/Mathf.Sqrt(_vx*_vx+vy*vy));
				rot = ccUtils.CC_RADIANS_TO_DEGREE(rot) * _movie.view.scaleX;
				if ( float.IsNaN(rot) )
					rot = 0;
				
				var pos = startPosition;
				pos.x = x;
				pos.y = y;
				if ( float.IsInfinity(pos.x) )
					pos.x = endPosition.x;
				if ( float.IsInfinity(pos.y) )
					pos.y = endPosition.y;
						
				position = pos;
				rotation = rot;
				
				// It counts as a hit within 10 units of the target, or once it drops below y 0.
				if ( FloatUtils.Small(Vector2.Distance(position, endPosition), 10) || y < 0 ) {
					shotSfx();
					removeFromParent();
				}	
			}
			else {
				Vector2 v = endPosition - position;
				float rot = Mathf.Asin(v.y/Vector2.Distance(v, Vector2.zero));
				rot = ccUtils.CC_RADIANS_TO_DEGREE(rot) * _movie.view.scaleX;
				
				// Scale the direction vector down to this frame's step length.
				v *= dist2 / dist;
				
				position += v;
				rotation = rot;
				
				if ( FloatUtils.Small(Vector2.Distance(position, endPosition), 10) ) {
					shotSfx();
					removeFromParent();
				}
			}
		}
		
		private void shotSfx()
		{
			// Use the shooter's own range-hit sound from its assets, else the arrow default.
			if ( _shooter != null ) {
				PPSound.Sound(_shooter.model.asset["sndRangeHit"].Value);
			}
			else {
				// 弓箭击中音效
				PPSound.Sound("atk-arrow-hit");
			}
			
			// 说明：clip的方向指向当前武器的方向
			var shotSfx = Flash.GetMovie(Flash.BATTLE, _shotMovieName);
			shotSfx.loop = false;
			// One-shot effect, removed from the scene when its animation ends.
			shotSfx.play(a=> {
				shotSfx.view.removeFromParent();
			});
			// Ground effects sit beside the target in its parent, at its z order. Others attach to
			// the target at its vertical centre and copy the bullet's tilt and flip.
			if ( _shotOnGround ) {
				shotSfx.view.position = _target.view.position;
				shotSfx.view.zOrder = _target.view.zOrder;
				_target.view.parent.addChild(shotSfx.view);
			}
			else {
				var pos = new Vector2(0, _target.viewBounds.center.y);
				shotSfx.view.position = pos;
				shotSfx.view.rotation = rotation;
				shotSfx.view.scaleX = _movie.view.scaleX;
				_target.view.addChild(shotSfx.view, Monster.Z_TEMP);
			}
			
			// Damage only a living target; when there is a shooter, the damage is attributed to
			// it.
			if ( _target.isDead == false ) {
				_target.playAttackedMovie();
				if ( _shooter != null )
					_target.takeDamage(_shooter, _damage, false, false);
				else
					_target.takeDamage(_damage, false, false, false);
			}
		}
	};
}
