// Stand-in for BBGamelib (not the real engine): layers, which take touches through the touch dispatcher while they run.
using System.Collections.Generic;
using UnityEngine;

namespace BBGamelib
{
	public enum kCCTouchesMode
	{
		AllAtOnce,
		OneByOne,
	}

	public class CCLayer : CCNode, CCTouchOneByOneDelegate
	{
		bool _isTouchEnabled;
		kCCTouchesMode _touchMode = kCCTouchesMode.AllAtOnce;
		protected int _touchPriority;

		public CCLayer()
		{
			contentSize = CCDirector.sharedDirector.winSize;
		}

		public bool isTouchEnabled {
			get { return _isTouchEnabled; }
			set {
				if (_isTouchEnabled != value) {
					_isTouchEnabled = value;
					if (_isRunning) {
						if (value) {
							registerWithTouchDispatcher();
						}
						else {
							CCDirector.sharedDirector.touchDispatcher.removeDelegate(this);
						}
					}
				}
			}
		}

		public int touchPriority {
			get { return _touchPriority; }
			set {
				if (_touchPriority != value) {
					_touchPriority = value;
					reregister();
				}
			}
		}

		public kCCTouchesMode touchMode {
			get { return _touchMode; }
			set {
				if (_touchMode != value) {
					_touchMode = value;
					reregister();
				}
			}
		}

		void reregister()
		{
			if (_isTouchEnabled && _isRunning) {
				CCDirector.sharedDirector.touchDispatcher.removeDelegate(this);
				registerWithTouchDispatcher();
			}
		}

		protected virtual void registerWithTouchDispatcher()
		{
			var dispatcher = CCDirector.sharedDirector.touchDispatcher;
			if (_touchMode == kCCTouchesMode.OneByOne) {
				dispatcher.addTargetedDelegate(this, _touchPriority, true);
			}
			else {
				dispatcher.addStandardDelegate(this, _touchPriority);
			}
		}

		public override void onEnter()
		{
			if (_isTouchEnabled) {
				registerWithTouchDispatcher();
			}
			base.onEnter();
		}

		public override void onExit()
		{
			CCDirector.sharedDirector.touchDispatcher.removeDelegate(this);
			base.onExit();
		}

		public virtual bool ccTouchBegan(UITouch touch)
		{
			return false;
		}

		public virtual void ccTouchMoved(UITouch touch)
		{
		}

		public virtual void ccTouchEnded(UITouch touch)
		{
		}

		public virtual void ccTouchCancelled(UITouch touch)
		{
		}

		public virtual void ccTouchesMoved(HashSet<UITouch> touches)
		{
		}
	}

	public class CCLayerRGBA : CCLayer, CCRGBAProtocol
	{
		Color32 _color = new Color32(255, 255, 255, 255);
		byte _opacity = 255;

		public bool cascadeColorEnabled;
		public bool cascadeOpacityEnabled;

		public Color32 color {
			get { return _color; }
			set { _color = value; }
		}

		public byte opacity {
			get { return _opacity; }
			set { _opacity = value; }
		}
	}
}
