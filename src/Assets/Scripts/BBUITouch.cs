/*
 * Provides an invisible touch area that attaches to a node, tracks one touch at a time, and runs
 * callbacks on begin, end and cancel. Each callback is wrapped as a BBUITouchEventI, with or
 * without a bound argument. The area registers with the director's touch dispatcher in onEnter
 * when enabled and leaves it in onExit. A touch begins only when the area and every ancestor are
 * visible and the point is inside the bounds. Sliding out cancels the touch, and lifting it after
 * that fires no end callback.
 */
using System;
using UnityEngine;
using BBGamelib;

public class BBUITouchEvent : BBUITouchEventI
{
	public delegate void Callback();

	private Callback _call = null;
    
    public BBUITouchEvent(Callback callback)
    {
        _call = callback;
    }

	public void call()
	{
		_call();
	}
}

public class BBUITouchEventWithParam : BBUITouchEventI
{
	public delegate void Callback(object obj);

	private Callback _call = null;
	private object _obj;

	public BBUITouchEventWithParam(Callback callback, object obj)
	{
		_call = callback;
		_obj = obj;
	}

	public void call()
	{
		_call(_obj);
	}
}

public class BBUITouch : CCNodeRGBA, CCTouchOneByOneDelegate
{
	private kBBUITouchState _state;
	private bool _touchEnabled;
	private BBUITouchEventI _beganTouch;
	private BBUITouchEventI _endTouch;
	private BBUITouchEventI _cancelTouch;
	private int _touchPriority;
	private bool _isAutoFixTouch;
	private Rect _touchBounds;

	/// <summary>
	/// The tracked touch; while it is set, no other touch can begin.
	/// </summary>
	private UITouch _touch;
    
    public BBUITouch()
    {
    }

	protected override void init()
	{
		base.init();

		isAutoFixTouch = true;

		state = kBBUITouchState.waiting;
		anchorPoint = new Vector2(0.5f, 0.5f);
		
		_touchBounds = new Rect(0, 0, 0, 0);
		
		_touchEnabled = true;
	}

	public override void onEnter()
	{
		base.onEnter();
		if (_touchEnabled) {
			registerWithTouchDispatcher();
		}
	}

	/// <summary>
	/// Unregisters regardless of isTouchEnabled and drops any tracked touch, so a re-entered area
	/// starts idle.
	/// </summary>
	public override void onExit()
	{
		var director = CCDirector.sharedDirector;
		director.touchDispatcher.removeDelegate(this);
		_touch = null;
		state = kBBUITouchState.waiting;
		base.onExit();
	}

	public Rect touchBounds
	{
		get { return _touchBounds; }
		set { _touchBounds = value; }
	}

	public kBBUITouchState state
	{
		get { return _state; }
		set { _state = value; }
	}

	public BBUITouchEventI beganTouch
	{
		set { _beganTouch = value; }
	}

	public BBUITouchEventI endTouch
	{
		set { _endTouch = value; }
	}

	public BBUITouchEventI cancelTouch
	{
		set { _cancelTouch = value; }
	}

	/// <summary>
	/// Acts only on a change. While running it registers or unregisters at once; otherwise onEnter
	/// reads the flag later. Disabling resets state but leaves _touch set.
	/// </summary>
	public bool isTouchEnabled
	{
		get { return _touchEnabled; }
		set
		{
			bool enabled = value;
			if (_touchEnabled != enabled) {
				_touchEnabled = enabled;
				if (_isRunning) {
					if (enabled) {
						registerWithTouchDispatcher();
					}
					else {
						var director = CCDirector.sharedDirector;
						director.touchDispatcher.removeDelegate(this);
						state = kBBUITouchState.waiting;
					}
				}
			}
		}
	}

	public int touchPriority
	{
		get { return _touchPriority; }
		set
		{
			int priority = value;
			// Priority is passed at registration, so an enabled area is toggled off and on to
			// register again with the new value. When running, this also resets state.
			if (_touchPriority != priority) {
				_touchPriority = priority;
				if (_touchEnabled) {
					isTouchEnabled = false;
					isTouchEnabled = true;
				}
			}
		}
	}

	public bool isAutoFixTouch
	{
		get { return _isAutoFixTouch;}
		set{ _isAutoFixTouch = value; }
	}
	
	public virtual bool ccTouchBegan(UITouch touch)
	{
		if (!visible || !_touchEnabled) {
			return false;
		}
		if (state != kBBUITouchState.waiting || !isTouchEnabled) {
			return false;
		}
		// A hidden ancestor makes the area untouchable even if its own visible flag is true.
		for (CCNode node = parent; node != null; node = node.parent) {
			if (!node.visible) {
				return false;
			}
		}
		if (!containsTouchLocation(touch)) {
			return false;
		}
		if (_touch == null) {
			_touch = touch;
		}else {
			return false;	
		}
		state = kBBUITouchState.trackingTouch;
		beganCall();
		return true;
	}

	public virtual void ccTouchMoved(UITouch touch)
	{
		if (_touch != touch) {
			return;
		}
		// Moving inside the area does nothing. Leaving it fires the cancel callback and sets
		// waiting, but _touch stays set, so the touch's end is consumed without an end callback.
		if (containsTouchLocation(touch)) {
			return;
		}
		if (_cancelTouch != null) {
			_cancelTouch.call();
		}
		state = kBBUITouchState.waiting;
	}

	public virtual void ccTouchEnded(UITouch touch)
	{
		if (_touch != touch) {
			return;
		}
		// Cleared before the early returns, so a new touch can begin even when no end callback
		// fires.
		_touch = null;
		if (!visible) {
			return;
		}
		if (state == kBBUITouchState.waiting) {
			return;
		}
		endCall();
		state = kBBUITouchState.waiting;
	}

	public virtual void ccTouchCancelled(UITouch touch)
	{
		if(_touch == touch){
			_touch = null;	
		}
		if (!visible) {
			return;
		}
		state = kBBUITouchState.waiting;
		cancelCall();
	}

	/// <summary>
	/// With isAutoFixTouch, each side is raised to at least 80 and its offset is scaled by the same
	/// factor, so the rect grows around the same relative point; a zero side is centred on the
	/// node's origin instead. Example: position (-20,-10) with size (40,20) becomes position
	/// (-40,-40) with size (80,80).
	/// </summary>
	private bool containsTouchLocation(UITouch touch)
	{
		Rect bounds = _touchBounds;
		
		if (_isAutoFixTouch) {
			Vector2 size = bounds.size;
			
			size.x = Mathf.Max(80, size.x);
			size.y = Mathf.Max(80, size.y);
			
			Vector2 position = bounds.position;
			if (!FloatUtils.EQ(bounds.size.x, 0)) {
				float scale = size.x / bounds.size.x;
				position.x *= scale;
			}
			else {
				position.x = -size.x / 2;
			}
			if (!FloatUtils.EQ(bounds.size.y, 0)) {
				float scale = size.y / bounds.size.y;
				position.y *= scale;
			}
			else {
				position.y = -size.y / 2;
			}
			
			bounds.size = size;
			bounds.position = position;
		}
		return containsTouchLocation(touch, bounds);
	}

	private bool containsTouchLocation(UITouch touch, Rect r)
	{
		Vector2 touchPos = convertTouchToNodeSpace(touch);
		return r.Contains(touchPos);
	}

	private void registerWithTouchDispatcher()
	{
		CCDirector director = CCDirector.sharedDirector;
		director.touchDispatcher.addTargetedDelegate(this, _touchPriority, true);
	}

	protected virtual void beganCall()
	{
		if (_beganTouch != null) {
			_beganTouch.call();
		}
	}

	protected virtual void endCall()
	{
		if (_endTouch != null) {
			_endTouch.call();
		}
	}

	protected virtual void cancelCall()
	{
		if (_cancelTouch != null) {
			_cancelTouch.call();
		}
	}

    public override Vector2 contentSize
    {
        set {
            base.contentSize = value;
        }
    }
    
	/// <summary>
	/// Puts the area at the node's anchor in pixels as its topmost child (z int.MaxValue). Bounds
	/// start at minus that anchor, so the rect spans the node's content from its corner to
	/// contentSize.
	/// </summary>
	public static BBUITouch AddTouchToNode(CCNode node)
	{
		var button = new BBUITouch();
		button.position = node.anchorPointInPixels;
		node.addChild(button, int.MaxValue);
		Rect bounds;
		bounds = new Rect();
		bounds.position = -node.anchorPointInPixels;
		bounds.size = node.contentSize;
		button.touchBounds = bounds;
		return button;
	}

	/// <summary>
	/// A null callback becomes EmptyTouch, so call() always has a delegate. Priority keeps its
	/// current value.
	/// </summary>
	public static BBUITouch AddTouchBeganToNode(CCNode node, BBUITouchEvent.Callback pack = null)
	{
		if (pack == null) {
			pack = EmptyTouch;
		}
		var call = new BBUITouchEvent(pack);
		var button = AddTouchToNode(node);
		button.beganTouch = call;
		return button;
	}

	public static BBUITouch AddTouchBeganToNode(CCNode node, BBUITouchEventWithParam.Callback pack, object obj)
	{
		var call = new BBUITouchEventWithParam(pack, obj);
		var button = AddTouchToNode(node);
		button.beganTouch = call;
		return button;
	}

	public static BBUITouch AddTouchEndToNode(CCNode node, BBUITouchEvent.Callback pack = null)
	{
		if(pack == null){
			pack = EmptyTouch;	
		}
		var call = new BBUITouchEvent(pack);
		var button = AddTouchToNode(node);
		button.endTouch = call;
		return button;
	}

	public static BBUITouch AddTouchEndToNode(CCNode node, BBUITouchEventWithParam.Callback pack, object obj)
	{
		var call = new BBUITouchEventWithParam(pack, obj);
		var button = AddTouchToNode(node);
		button.endTouch = call;
		return button;
	}
	
	static void EmptyTouch(){
	}
}
