/*
 * A touch-dismissed overlay that removes itself on the first touch unless isHolding is set. It
 * runs the optional onClosed callback whenever it leaves the stage, not only when dismissed by a
 * touch.
 */
using UnityEngine;
using System.Collections.Generic;

using BBGamelib;

public class DialogLayerNoEvent : CCLayer 
{
    public delegate void DialogLayerNoEventDelegate();
    
	private DialogLayerNoEventDelegate _onClosed;
	public bool isHolding;
	public bool isHoldingAfterRemoved;
    
	public DialogLayerNoEvent(DialogLayerNoEventDelegate onClosed = null)
	{
		_onClosed = onClosed;
		isHolding = false;
		isHoldingAfterRemoved = false;
		touchPriority = 500;
	}
	
	public override void onEnter()
	{
		base.onEnter();
		isTouchEnabled = true;
		touchMode = kCCTouchesMode.OneByOne;
	}
	
	public override void onExit()
	{
		if (_onClosed != null) {
			_onClosed();
		}
		base.onExit();
	}
	
	public override bool ccTouchBegan(UITouch touch)
	{
		if (isHolding) {
            return true;
		}
		removeFromParent();
		
		// Decides whether the dismissing touch is also claimed or passed on to other handlers.
		return isHoldingAfterRemoved;
	}
	
	public override void ccTouchesMoved(HashSet<UITouch> touches)
	{
	}
	
	public override void ccTouchEnded(UITouch touch)
	{
	}
	
	public override void ccTouchMoved(UITouch touch)
	{
	}
}
