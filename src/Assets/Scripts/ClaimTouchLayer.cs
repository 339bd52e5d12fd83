using UnityEngine;
using System;
using System.Collections.Generic;
using BBGamelib;

/// <summary>
/// Claim touch layer. CCLayer harbors all legitimate touches.
/// The exception is any layer that claims given touches,
/// thereby preempting the touch dispatcher from sending the touches down the pipeline.
/// </summary>
public abstract class ClaimTouchLayer : CCLayer
{
	protected ClaimTouchLayer() : base()
	{
	}

	protected override void registerWithTouchDispatcher()
	{
		var touchDispatcher = CCDirector.sharedDirector.touchDispatcher;
		int priority = this._touchPriority;
		// Registered without swallowing, so touches still reach lower-priority handlers until
		// claimTouch takes one.
		touchDispatcher.addTargetedDelegate(this, priority, false);
	}

	protected virtual void claimTouch(UITouch aTouch)
	{
		var touchDispatcher = CCDirector.sharedDirector.touchDispatcher;
		foreach (CCTargetedTouchHandler handler in touchDispatcher.getTargetedHandlers()) {
			if (handler.delegate_ == this) {
				if (!handler.claimedTouches.Contains(aTouch)) {
					handler.claimedTouches.Add(aTouch);
				}
			}
			else if (handler.claimedTouches.Contains(aTouch)) {
				// Every other handler holding this touch is told it was cancelled and drops it,
				// leaving this layer the only claimant.
				CCTouchOneByOneDelegate h = (CCTouchOneByOneDelegate)handler.delegate_;
				if (h != null) {
					h.ccTouchCancelled(aTouch);
				}
				handler.claimedTouches.Remove(aTouch);
			}
		}
	}
}
