/*
 * Shows at most one dialog node at a time, driven by notifications. EVENT_SHOW_DIALOG replaces any
 * current dialog with the "dialog" entry of userInfo, and EVENT_CLOSE_DIALOG removes it. Observers
 * are added in onEnter and removed in onExit.
 */
using UnityEngine;
using System.Collections.Generic;

using BBGamelib;

public class DialogLayer : CCLayer 
{
	public const string EVENT_SHOW_DIALOG = "EVENT_SHOW_DIALOG";
	public const string EVENT_CLOSE_DIALOG = "EVENT_CLOSE_DIALOG";

	private CCNode _dialog;
    private bool _isHoldTouch;
    
	public DialogLayer()
	{
		nameInHierarchy = "DialogLayer";
	}
	
	public override void onEnter()
	{
		base.onEnter();
		NSNotificationCenter.defaultCenter.addObserver(this, onEventShowDialog, EVENT_SHOW_DIALOG, null);
		NSNotificationCenter.defaultCenter.addObserver(this, onEventCloseDialog, EVENT_CLOSE_DIALOG, null);
		isTouchEnabled = true;
		touchPriority = 500;
		touchMode = kCCTouchesMode.OneByOne;
	}
	
	public override void onExit()
	{
		NSNotificationCenter.defaultCenter.removeObserver(this);
		base.onExit();
	}
	
	private void onEventShowDialog(NSNotification no)
	{
		if (_dialog != null) {
			_dialog.removeFromParent();
			_dialog = null;
		}
		_dialog = no.userInfo["dialog"] as CCNode;
		addChild(_dialog);
        _isHoldTouch = no.userInfo.objectForKey<bool>("isHoldTouch");
	}
	
	private void onEventCloseDialog(NSNotification no)
	{
        _isHoldTouch = false;
		if (_dialog != null) {
			_dialog.removeFromParent();
			_dialog = null;
		}
	}
	
	/// <summary>
	/// With a dialog open, a touch is either claimed (when isHoldTouch is set) or closes the dialog
	/// and returns false, so the touch goes on to other handlers. With no dialog open, the touch is
	/// left alone.
	/// </summary>
	public override bool ccTouchBegan(UITouch touch)
	{
		if (_dialog != null) {
            if (_isHoldTouch) {
                return true;
            }
			_dialog.removeFromParent();
			_dialog = null;
		}
		return false;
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
