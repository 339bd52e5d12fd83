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
	enum kState {
		Idle,
		Sliding,
	}

	HeroLogic _hero;
	MapLogic _map;

	BBFlashMovie _keybord1;
	BBFlashMovie _keybord2;
	BBFlashMovie _keybord3;

	UITouch _scrollTouch;
	Vector2 _startPoint;
	kState _touchState;
	float _slideRadius;


	public HeroControl(HeroLogic hero, MapLogic map) {
		nameInHierarchy = "HeroControl";
		
		_hero = hero;
		_map = map;

		_keybord1 = Flash.GetMovie(Flash.UI_MAIN, "yaogan");
		_keybord1.gotoAndStop(0);
		_keybord2 = _keybord1.getChildByInstanceName("m");
		_keybord3 = _keybord1.getChildByInstanceName("ro");
		addChild(_keybord1.view);

		_keybord1.view.opacity = 0;
		_keybord3.view.visible = false;

		_keybord1.view.visible = Config.SHOW_VIRTUAL_BOARD;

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
		
		if(_touchState != kState.Sliding && FloatUtils.Big(dis, 10)) {
			_touchState = kState.Sliding;
			_startPoint = p;
			_slideRadius = 50;

			Vector2 wsize = CCDirector.sharedDirector.winSize;
			p.x = Mathf.Max(p.x, -_keybord1.bounds.xMin);
			p.x = Mathf.Min(p.x, wsize.x - _keybord1.bounds.xMax);
			
			_keybord1.view.opacity = 255;
			_keybord1.view.position = p;
			
			_keybord2.view.position = Vector2.zero;
		}

		if(_touchState == kState.Sliding) {
			dis = Vector2.Distance(p, _startPoint);
			
			if(FloatUtils.ES(dis, 10)) {
				return;
			}
			
			Vector2 d = p - _startPoint;


			if(FloatUtils.Big(dis, _slideRadius)) {
				float factor = 0.5f;

				Vector2 attach = (dis - _slideRadius) / dis * d * factor;
				_startPoint += attach;
				Vector2 wsize = CCDirector.sharedDirector.winSize;
				_startPoint.x = Mathf.Max(_startPoint.x, -_keybord1.bounds.xMin);
				_startPoint.x = Mathf.Min(_startPoint.x, wsize.x - _keybord1.bounds.xMax);

				_keybord1.view.position = _startPoint;
				
				d -= attach;
				_keybord2.view.position = _keybord1.view.contentSize * 0.5f + d;

				_slideRadius += (dis - _slideRadius) * factor;
			}

			float maxDis = Vector2.Distance(_keybord1.bounds.size, Vector2.zero) * .2f;
			d *= Mathf.Min(maxDis / dis, 1);
			_keybord2.view.position = d;


			_hero.move(d);
			_keybord3.view.visible = true;
			float a = Mathf.Acos(d.x / Vector2.Distance(d, Vector2.zero));
			a = ccUtils.CC_RADIANS_TO_DEGREE(a);
			if(FloatUtils.Big(d.y, 0)) {
				a = 360 - a;
			}

			_keybord3.view.rotation = a + 90;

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
			p.x = Mathf.Max(p.x, -_keybord1.bounds.xMin);
			p.x = Mathf.Min(p.x, wsize.x - _keybord1.bounds.xMax);

			_keybord1.view.position = p;
			_keybord1.view.opacity = 128;
			
			_keybord2.view.position = Vector2.zero;

			_keybord3.view.visible = false;
		}
		else {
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
				p.x = Mathf.Max(p.x, -_keybord1.bounds.xMin);
				p.x = Mathf.Min(p.x, wsize.x - _keybord1.bounds.xMax);

				_keybord1.view.position = p;
				if(_keybord1.view.opacity != 0) {
					_keybord1.view.opacity = 128;
					_keybord2.view.position = Vector2.zero;
					
					_keybord3.view.visible = false;
				}
			}
		}

		_touchState = kState.Idle;
		_startPoint = Vector2.zero;
		

		_hero.wait();

		
	}

	public override void ccTouchCancelled(UITouch touch) {
		if(_scrollTouch == touch) {
			_scrollTouch = null;
			
			_touchState = kState.Idle;
			
			_startPoint = Vector2.zero;
			
			_hero.wait();
			
			_keybord1.view.opacity = 128;

			_keybord2.view.position = Vector2.zero;
			
			_keybord3.view.visible = false;
		}
	}
}

}
