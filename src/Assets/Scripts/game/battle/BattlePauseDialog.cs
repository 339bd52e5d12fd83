/*
 * Escape dialog shown when BattleUI posts its escape event, while the battle is already paused and
 * dimmed. Escape trims the army to its survivors and returns to the map without granting rewards.
 * Cancel resumes the battle and removes the dialog.
 */
using game.model;
using BBGamelib;
using UnityEngine;

namespace game.battle
{
	public class BattlePauseDialog : BattleDialog
	{
		public BattlePauseDialog(Battle battle) : base(battle)
		{
			BBFlashMovie pause = Flash.GetMovie(Flash.UI_BATTLE, "taopao");
			pause.gotoAndStop(0);
			pause.view.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
			addChild(pause.view);
	
			CCLabelTTF escapeLabel = new CCLabelTTF("ESCAPE", "fonts/DTLNobelT-Bold.otf", 18);
			// Labels are children of the dialog rather than of the movie, so their position is the
			// movie's position plus the named child's offset.
			escapeLabel.position = pause.view.position + pause.getChildByInstanceName("escape").view.position;
			addChild(escapeLabel);
			BBUITouch escapeTouch = BBUIOneShotEndTouch.AddTouchEndToNode(escapeLabel, () => { gobackMapForEscape(); }, 400);
			escapeTouch.touchBounds = pause.getChildByInstanceName("escape").bounds;

			CCLabelTTF noLabel = new CCLabelTTF("CANCEL", "fonts/DTLNobelT-Bold.otf", 18);
			noLabel.position = pause.view.position + pause.getChildByInstanceName("no").view.position;
			addChild(noLabel);
			BBUITouch noTouch = BBUIOneShotEndTouch.AddTouchEndToNode(noLabel, () => { onResumeTouched(); }, 400);
			noTouch.touchBounds = pause.getChildByInstanceName("no").bounds;
		}

		private void gobackMapForEscape()
		{
			_battle.checkArmyNum();
			_battle.gobackMapWithTran();
		}

		private void onResumeTouched()
		{
			// resume also relights the map and UI that onEscape dimmed.
			PPSound.SoundBtn();
			_battle.resume();
			removeFromParent();
		}
	}
}
