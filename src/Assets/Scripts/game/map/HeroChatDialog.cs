/*
 * Shows a bottom-of-screen dialog with the hero's head and types the message out at 80 characters
 * per second. The first touch while typing shows the whole text at once; the next touch closes the
 * dialog and lets the touch pass on.
 */
using UnityEngine;

using BBGamelib;

using game.model;


namespace game.map {
/*
 * --------------------------------
 * -- HeroChatDialog --
 * --------------------------------
 */

public class HeroChatDialog: CCLayer {
	/// <summary>
	/// Characters revealed per second, e.g. after 0.5 seconds 40 characters are shown.
	/// </summary>
	const int MSG_SPEED = 80;

	BBFlashMovie _dialog;
	CCNode _headSlot;
	CCLabelTTF _messageLabel;

	string _currentMsg;
	int _currentMsgIndex;
	float _elapsed;
	
	public HeroChatDialog(HeroLogic hero, string msg) {
		Vector2 wsize = CCDirector.sharedDirector.winSize;
		
		_dialog = Flash.GetMovie(Flash.UI_BLUE, "herodl");
		_dialog.gotoAndStop(0);
		// Stretches the dialog art to 960 by 200 units.
		_dialog.view.scaleY = 200f / _dialog.bounds.size.y;
		_dialog.view.scaleX = 960f / _dialog.bounds.size.x;
		// Lifting by the scaled bottom bound puts the dialog's lower edge at y 0.
		_dialog.view.position = new Vector2(wsize.x / 2, -(_dialog.bounds.yMin * _dialog.view.scaleY));
		addChild(_dialog.view);
		
		_headSlot = new CCNode();
		_headSlot.position = _dialog.view.position + new Vector2(_dialog.bounds.xMin * _dialog.view.scaleX + 100, 0);
		addChild(_headSlot);
		BBFlashMovie headIco = Flash.GetMovie(Flash.UI_MAIN, "yinxiongtou");
		headIco.gotoAndStop(0);
		_headSlot.addChild(headIco.view);
		
		_messageLabel = new CCLabelTTF(string.Empty, "fonts/DTLNobelT-Bold.otf", 20);
		_messageLabel.dimensions = new Vector2(650, 200);
		_messageLabel.horizontalAlignment = CCTextAlignment.Left;
		_messageLabel.verticalAlignment = CCVerticalTextAlignment.Top;
		_messageLabel.anchorPoint = new Vector2(0, 1);
		_messageLabel.position = _headSlot.position + new Vector2(100, 30);
		addChild(_messageLabel);

		_currentMsg = msg;
		_currentMsgIndex = 0;
		scheduleUpdateWithPriority(0);
		
		CCLabelTTF nextLabel = new CCLabelTTF("NEXT", "fonts/DTLNobelT-Bold.otf", 20);
		nextLabel.position = _dialog.view.position + new Vector2(_dialog.bounds.xMax * _dialog.view.scaleX - 100, -60);
		addChild(nextLabel);

		isTouchEnabled = true;
		touchMode = kCCTouchesMode.OneByOne;
		touchPriority = 500;
	}

	public override void update(float dt) {
		if(_currentMsgIndex >= _currentMsg.Length) {
			return;
		}

		_elapsed += dt;
		// The index is derived from the total time rather than incremented, so a long frame
		// reveals several characters at once.
		_currentMsgIndex = Mathf.FloorToInt(_elapsed * MSG_SPEED);
		
		updateText();
	}

	void updateText() {
		// Clamps the index so Substring never runs past the end; the shown text grows from the
		// first character.
		_currentMsgIndex = Mathf.Min(_currentMsg.Length, _currentMsgIndex);
		_messageLabel.text = _currentMsg.Substring(0, _currentMsgIndex);
	} 

	/// <summary>
	/// While text is still typing, the touch is claimed and finishes the text. Otherwise the dialog
	/// removes itself and returns false, leaving the touch unclaimed.
	/// </summary>
	public override bool ccTouchBegan(UITouch touch) {
		if(_currentMsg != null) {
			if(_currentMsgIndex < _currentMsg.Length) {
				_currentMsgIndex = _currentMsg.Length;
				updateText();
				return true;
			}
		}

		removeFromParent();

		return false;
	}
}

}
