/*
 * Turns drags into hero movement through a floating virtual joystick and turns taps into touches
 * on enemies and cities. Only one touch is tracked at a time, and no touch starts while the hero
 * is visiting. A drag over 10 units becomes a slide that places the joystick under the finger and
 * moves the hero. A tap hit-tests enemy and city placements, or otherwise moves the joystick to
 * the tap. Every tracked touch that ends or is cancelled calls hero.wait().
 */
using UnityEngine;
using System;

using BBGamelib;


namespace game.map {
/*
 * ---------------------
 * -- HeroControl --
 * ---------------------
 */

public class HeroControl: CCLayerRGBA {
	/// <summary>
	/// Idle until a drag passes 10 units, then Sliding until the touch ends.
	/// </summary>
	enum kState {
		Idle,
		Sliding,
	}

	HeroLogic _hero;
	MapLogic _map;

	BBFlashMovie _joystick;
	BBFlashMovie _joystickKnob;
	BBFlashMovie _joystickArrow;

	/// <summary>
	/// The one touch being followed; others are rejected until it ends or is cancelled.
	/// </summary>
	UITouch _scrollTouch;
	Vector2 _startPoint;
	kState _touchState;
	/// <summary>
	/// Distance from the joystick centre the finger may reach before the joystick is dragged along.
	/// </summary>
	float _slideRadius;


	public HeroControl(HeroLogic hero, MapLogic map) {
		nameInHierarchy = "HeroControl";
		
		_hero = hero;
		_map = map;

		_joystick = Flash.GetMovie(Flash.UI_MAIN, "yaogan");
		_joystick.gotoAndStop(0);
		_joystickKnob = _joystick.getChildByInstanceName("m");
		_joystickArrow = _joystick.getChildByInstanceName("ro");
		addChild(_joystick.view);

		// Starts invisible; the first slide makes it opaque, and after that it rests at half
		// opacity.
		_joystick.view.opacity = 0;
		_joystickArrow.view.visible = false;

		_joystick.view.visible = Config.SHOW_VIRTUAL_BOARD;

		touchPriority = 799;
		isTouchEnabled = true;
		touchMode = kCCTouchesMode.OneByOne;
	}

	public override bool ccTouchBegan(UITouch touch) {
		if(_hero.visitingStatus != HeroLogic.kVisitingStatus.NoVisiting) {
			return false;
		}

		if(_scrollTouch == null) {
			_scrollTouch = touch;
		}
		else {
			return false;
		}

		_touchState = kState.Idle;

		Vector2 p = convertTouchToNodeSpace(touch);
		_startPoint = p;

		return true;
	}

	public override void ccTouchMoved(UITouch touch) {
		if(_hero.visitingStatus != HeroLogic.kVisitingStatus.NoVisiting) {
			_touchState = kState.Idle;

			return;
		}

		if(_scrollTouch != touch) {
			return;
		}

		Vector2 p = convertTouchToNodeSpace(touch);

		float dis = Vector2.Distance(p, _startPoint);

		if(FloatUtils.Small(dis, 1)) {
			return;
		}
		
		// Starting a slide recentres on the finger. The joystick's x is clamped so its bounds stay
		// on screen.
		if(_touchState != kState.Sliding && FloatUtils.Big(dis, 10)) {
			_touchState = kState.Sliding;
			_startPoint = p;
			_slideRadius = 50;

			Vector2 wsize = CCDirector.sharedDirector.winSize;
			p.x = Mathf.Max(p.x, -_joystick.bounds.xMin);
			p.x = Mathf.Min(p.x, wsize.x - _joystick.bounds.xMax);
			
			_joystick.view.opacity = 255;
			_joystick.view.position = p;
			
			_joystickKnob.view.position = Vector2.zero;
		}

		if(_touchState == kState.Sliding) {
			dis = Vector2.Distance(p, _startPoint);
			
			if(FloatUtils.ES(dis, 10)) {
				return;
			}
			
			Vector2 d = p - _startPoint;


			// Past the radius, the centre follows the finger by half the excess. E.g. radius 50
			// and distance 70 move the centre 10 units toward the finger, and the radius grows to
			// 60.
			if(FloatUtils.Big(dis, _slideRadius)) {
				float factor = 0.5f;

				Vector2 attach = (dis - _slideRadius) / dis * d * factor;
				_startPoint += attach;
				Vector2 wsize = CCDirector.sharedDirector.winSize;
				_startPoint.x = Mathf.Max(_startPoint.x, -_joystick.bounds.xMin);
				_startPoint.x = Mathf.Min(_startPoint.x, wsize.x - _joystick.bounds.xMax);

				_joystick.view.position = _startPoint;
				
				d -= attach;
				_joystickKnob.view.position = _joystick.view.contentSize * 0.5f + d;

				_slideRadius += (dis - _slideRadius) * factor;
			}

			// The knob offset is capped at 0.2 of the joystick's bounds diagonal, e.g. about 28.3
			// for 100 by 100 bounds.
			float maxDis = Vector2.Distance(_joystick.bounds.size, Vector2.zero) * .2f;
			d *= Mathf.Min(maxDis / dis, 1);
			_joystickKnob.view.position = d;


			_hero.move(d);
			_joystickArrow.view.visible = true;
			// Acos gives 0 to 180 degrees; when d.y is positive the angle is mirrored to 360 - a,
			// covering the full circle before the 90-degree offset.
			float a = Mathf.Acos(d.x / Vector2.Distance(d, Vector2.zero));
			a = ccUtils.CC_RADIANS_TO_DEGREE(a);
			if(FloatUtils.Big(d.y, 0)) {
				a = 360 - a;
			}

			_joystickArrow.view.rotation = a + 90;

		}
	}

	public override void ccTouchEnded(UITouch touch) {
		if(_scrollTouch != touch) {
			return;
		}
		
		_scrollTouch = null;
		
		if(_touchState == kState.Sliding) {
			Vector2 p = convertTouchToNodeSpace(touch);

			Vector2 wsize = CCDirector.sharedDirector.winSize;
			p.x = Mathf.Max(p.x, -_joystick.bounds.xMin);
			p.x = Mathf.Min(p.x, wsize.x - _joystick.bounds.xMax);

			_joystick.view.position = p;
			_joystick.view.opacity = 128;
			
			_joystickKnob.view.position = Vector2.zero;

			_joystickArrow.view.visible = false;
		}
		else {
			// A tap checks enemies and cities in placement order and touches only the first whose
			// bounds contain the point.
			bool checkEnemies = false;
			foreach(Placement p in _map.placementLayer.placements) {
				if(p is Enemy || p is City) {
					CCNode ico = p.takeView(false);
					if(ico == null) {
						continue;
					}

					Rect rect = p.touchBounds;
					Vector2 tp = ico.convertTouchToNodeSpace(touch);
					if(rect.Contains(tp)) {
						p.onTouched(_hero);
						checkEnemies = true;

						break;
					}
				}
			}

			if(!checkEnemies) {
				Vector2 p = convertTouchToNodeSpace(touch);
				
				Vector2 wsize = CCDirector.sharedDirector.winSize;
				p.x = Mathf.Max(p.x, -_joystick.bounds.xMin);
				p.x = Mathf.Min(p.x, wsize.x - _joystick.bounds.xMax);

				_joystick.view.position = p;
				// The joystick snaps to the tap, but it is reset only if it has been shown by an
				// earlier slide.
				if(_joystick.view.opacity != 0) {
					_joystick.view.opacity = 128;
					_joystickKnob.view.position = Vector2.zero;
					
					_joystickArrow.view.visible = false;
				}
			}
		}

		_touchState = kState.Idle;
		_startPoint = Vector2.zero;
		

		_hero.wait();

		
	}

	/// <summary>
	/// Resets the same state as a finished slide, without hit-testing placements.
	/// </summary>
	public override void ccTouchCancelled(UITouch touch) {
		if(_scrollTouch == touch) {
			_scrollTouch = null;
			
			_touchState = kState.Idle;
			
			_startPoint = Vector2.zero;
			
			_hero.wait();
			
			_joystick.view.opacity = 128;

			_joystickKnob.view.position = Vector2.zero;
			
			_joystickArrow.view.visible = false;
		}
	}
}

}
