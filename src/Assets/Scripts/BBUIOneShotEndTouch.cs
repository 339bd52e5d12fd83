/*
 * A touch area whose end callback fires only once. After it runs, the area disables itself, which
 * unregisters it from the touch dispatcher while it is on stage.
 */
using UnityEngine;

public class BBUIOneShotEndTouch : BBUITouch
{
    public BBUIOneShotEndTouch()
    {
    }
    
	/// <summary>
	/// Hides the base factory so the helpers below create this subclass. Placement and bounds match
	/// BBUITouch.AddTouchToNode.
	/// </summary>
	public static new BBUITouch AddTouchToNode(BBGamelib.CCNode node)
	{
		BBUIOneShotEndTouch button = new BBUIOneShotEndTouch();
		button.position = node.anchorPointInPixels;
		node.addChild(button, int.MaxValue);
		Rect bounds;
		bounds = new Rect();
		bounds.position = -node.anchorPointInPixels;
		bounds.size = node.contentSize;
		button.touchBounds = bounds;
		return button;
	}

	public static BBUITouch AddTouchEndToNode(BBGamelib.CCNode node, BBUITouchEvent.Callback pack, int priority)
	{
		BBUITouchEvent call = new BBUITouchEvent(pack);
		BBUITouch button = AddTouchToNode(node);
		button.endTouch = call;
		// Set after the area is attached; when the area is enabled, the setter re-registers it
		// with this priority.
		button.touchPriority = priority;
		return button;
	}

	public static BBUITouch AddTouchEndToNode(BBGamelib.CCNode node, BBUITouchEventWithParam.Callback pack, object obj, int priority)
	{
		BBUITouchEventWithParam call = new BBUITouchEventWithParam(pack, obj);
		BBUITouch button = AddTouchToNode(node);
		button.endTouch = call;
		button.touchPriority = priority;
		return button;
	}
    
    protected override void endCall()
    {
		base.endCall();
        isTouchEnabled = false;
    }
}
