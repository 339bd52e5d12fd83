/*
 * Turns one touch into at most one four-way swipe and passes it to the subclass through
 * handleSwipe. Only the first touch is tracked until it ends or is cancelled. A drag becomes a
 * swipe once it covers 30 units within one second of the touch starting; a slower drag gives no
 * swipe. After that, _swiped ignores further movement until a new touch begins.
 */
using System;
using UnityEngine;
using BBGamelib;

public abstract class SwipeLayer : ClaimTouchLayer
{
	const float MinimumTouchLengthToTrigerSlide = 10f;
	const float MinimumTouchLengthToSlide = 30f;
	const float MaxmumTouchDurationToSlide = 1f;

	protected bool _swiping;
	protected bool _swiped;
	private Vector2 _lastPosition;
	private DateTime _lastTouchTime;

    protected UITouch scrollTouch_ = null;
    
	public enum SwipeDirection
	{
		Up,
		Down,
		Right,
		Left,
	}

	public abstract void handleSwipe(SwipeDirection direction);

	protected SwipeLayer()
	{
	}
	
	public override void onEnter()
	{
		base.onEnter();
		isTouchEnabled = true;
	}
	
    public override bool ccTouchBegan(UITouch touch)
    {
        // A second finger is refused while scrollTouch_ holds the first one.
        if (null == scrollTouch_) {
            scrollTouch_ = touch;
        } else {
            return false;
        }

		if (!_swiping) {
			_swiped = false;
			_lastPosition = convertTouchToNodeSpace(touch);
			_lastTouchTime = DateTime.UtcNow;
		}
		return true;
    }

    public override void ccTouchMoved(UITouch touch)
    {
        if (scrollTouch_ != touch) {
            return;
        }

		if (_swiped) {
			return;
		}

		Vector2 pos = convertTouchToNodeSpace(touch);
		float length = Vector2.Distance(pos, _lastPosition);
		if (FloatUtils.EB(length, MinimumTouchLengthToTrigerSlide)) {
			_swiping = true;
		}
		// The gesture resolves only once. For example, a move of (40, -10) within one second has
		// |x| > |y| and x > 0, so it gives Right. An equal |x| and |y| falls to the vertical
		// branch.
		if (_swiping && FloatUtils.EB(length, MinimumTouchLengthToSlide)) {
			if (FloatUtils.ES((float)((DateTime.UtcNow - _lastTouchTime).TotalMilliseconds / 1000d), MaxmumTouchDurationToSlide)) {
				Vector2 v = pos - _lastPosition;
				if (FloatUtils.Big(Mathf.Abs(v.x), Mathf.Abs(v.y))) {
					if (FloatUtils.Big(v.x, 0f)) {
						handleSwipe(SwipeDirection.Right);
					}
					else {
						handleSwipe(SwipeDirection.Left);
					}
				}
				else if (FloatUtils.Big(v.y, 0f)) {
					handleSwipe(SwipeDirection.Up);
				}
				else {
					handleSwipe(SwipeDirection.Down);
				}
			}
			// Set even when the one-second limit failed, so a late drag is simply ignored.
			_swiping = false;
			_swiped = true;
		}
    }
    
    public override void ccTouchEnded(UITouch touch)
    {
        if (scrollTouch_ != touch) {
            return;
        }

        scrollTouch_ = null;
		_swiping = false;
    }
	
    public override void ccTouchCancelled(UITouch touch)
    {
        if (scrollTouch_ == touch) {
            scrollTouch_ = null;
			_swiping = false;
        }
    }
}
