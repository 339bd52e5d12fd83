/*
 * Shows the stage-clear dialog: a bottom banner that types two messages at 80 characters per
 * second, first the hero's and then the boss's, which names the next stage. Taps go through
 * nextStep whether they land on the banner or reach the layer's own ccTouchBegan. While text is
 * still typing, a tap shows the rest of it at once; otherwise it advances the step. Step 1 swaps
 * in the boss head and message. Step 2 moves the hero model to the next stage, fades the hero and
 * starts a transaction into portal. Portal saves, unloads the theme's resources and presents a
 * fresh map scene.
 */
using System;
using game.model;
using BBGamelib;
using UnityEngine;
using SimpleJSON;

namespace game.map
{
	public class NextStageDialog : DialogLayerNoEvent
	{
		private const string MSG_HERO = "Give me the princess, or else I'll destroy your city and kill all your people";
		private const string MSG_BOSS = "You defeated me, hero! But your princess is in another castle in {0}!";
		
		/// <summary>
		/// Characters revealed per second of elapsed time.
		/// </summary>
		private const int MSG_SPEED = 80;

		private HeroLogic _hero;
		private MapModel _map;
		
		private BBFlashMovie _dialog;
		private CCNode _headSlot;
		private CCLabelTTF _messageLabel;
		private string _currentMsg;
		private int _currentMsgIndex;
		/// <summary>
		/// 0 while the hero speaks, 1 while the boss speaks, 2 once the stage switch has started.
		/// </summary>
		private int _currentStep;
		private float _elapsed;

		public NextStageDialog(HeroLogic hero, MapModel map):base(null)
		{
			_hero = hero;
			_map = map;
			
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			_dialog = Flash.GetMovie(Flash.UI_BLUE, "herodl");
			_dialog.gotoAndStop(0);
			
			BBUITouch touch = BBUITouch.AddTouchEndToNode(_dialog.view, nextStep);
			touch.touchBounds = _dialog.bounds;
			touch.touchPriority = 499;
			
			// Scales the banner to 200 units tall and 960 wide, whatever size its flash art has.
			_dialog.view.scaleY = 200/_dialog.bounds.size.y;
			_dialog.view.scaleX = 960/_dialog.bounds.size.x;
			
			// Offsets by the scaled bottom edge so the banner sits on the screen's bottom: with
			// yMin -50 and scaleY 2 the node goes to y 100 and its bottom edge lands at 0.
			_dialog.view.position = new Vector2(winSize.x/2, -_dialog.bounds.yMin*_dialog.view.scaleY);
			
			addChild(_dialog.view);
			
			_headSlot = new CCNode();
			// The head slot sits 100 units inside the banner's scaled left edge; the message box
			// is anchored top-left, 100 right and 30 above it.
			_headSlot.position = _dialog.view.position + new Vector2(_dialog.bounds.xMin*_dialog.view.scaleX+100, 0);
			addChild(_headSlot);
			
			BBFlashMovie heroHead = Flash.GetMovie(Flash.UI_MAIN, "yinxiongtou");
			heroHead.gotoAndStop(0);
			_headSlot.addChild(heroHead.view);
			
			_messageLabel = new CCLabelTTF(string.Empty, "fonts/DTLNobelT-Bold.otf", 20);
			_messageLabel.dimensions = new Vector2(650, 200);
			_messageLabel.horizontalAlignment = CCTextAlignment.Left;
			_messageLabel.verticalAlignment = CCVerticalTextAlignment.Top;
			
			_messageLabel.anchorPoint = new Vector2(0, 1);
			_messageLabel.position = _headSlot.position + new Vector2(100, 30);
			
			addChild(_messageLabel);
			
			_currentMsg = MSG_HERO;
			_currentMsgIndex = 0;
			_currentStep = 0;
			
			// Starts the per-frame update that drives the typing effect.
			scheduleUpdateWithPriority(0);
			
			CCLabelTTF nextLbl = new CCLabelTTF("NEXT", "fonts/DTLNobelT-Bold.otf", 20);
			nextLbl.position = _dialog.view.position + new Vector2((_dialog.bounds.xMax)*_dialog.view.scaleX - 100, -60);
			addChild(nextLbl);
		}

		private void nextStep()
		{
			if (_currentMsg != null && _currentMsgIndex < _currentMsg.Length)
			{
				// Jumping the index to the full length makes update return early from then on.
				_currentMsgIndex = _currentMsg.Length;
				updateText();
			}
			else
			{
				_currentStep++;
				
				int curStage = DataManager.Instance.hero.currentStage;
				int nextStage = curStage+1;
				
				if (_currentStep == 1)
				{
					_headSlot.removeAllChildrenAndCleanup(true);
					BBFlashMovie heroHead = Flash.GetMovie(Flash.UI_MAIN, "dlhead");
					// The head frame label is the current stage with two digits: stage 3 selects
					// "h03".
					heroHead.gotoAndStop(string.Format("h{0:00}", DataManager.Instance.hero.currentStage));
					_headSlot.addChild(heroHead.view);
					
					JSONNode stages = DataManager.Instance.asset["stages"];
					// Stage entries are keyed by their number as a string, so from stage 2 the
					// message reads the name under "3".
					JSONNode stage = stages[nextStage.ToString()];
					
					_currentMsgIndex = 0;
					_currentMsg = string.Format(MSG_BOSS, stage["name"].Value.ToUpper());
					// Resetting the elapsed time starts the new message typing from its first
					// character.
					_elapsed = 0;
				}
				else if (_currentStep == 2)
				{
					_map.boats.Clear();
					
					_hero.model.currentStage = nextStage;
					_hero.model.currentMap = null;
					_hero.model.currentPosition = Vector2.zero;
					
					_hero.view.runAction(new CCFadeOut(0.6f));
					_hero.view.runAction(new CCCallFunc(this, portalWithTran));
				}
			}
		}
		
		public override void update(float dt)
		{
			if (_currentMsgIndex >= _currentMsg.Length)
			{
				return;
			}
			
			_elapsed += dt;
			
			// The index comes from total elapsed time, not added per frame: after 0.5 s it is
			// floor(0.5*80) = 40 characters.
			_currentMsgIndex = Mathf.FloorToInt(_elapsed*MSG_SPEED);
			
			updateText();
		}
		
		private void updateText()
		{
			// Clamps so Substring never reads past the message, since the time-based index can
			// overshoot the length.
			_currentMsgIndex = Mathf.Min(_currentMsg.Length, _currentMsgIndex);
			_messageLabel.text = _currentMsg.Substring(0, _currentMsgIndex);
		}

		private void portalWithTran()
		{
			PPTransaction.StartTransaction(portal);
		}

		private void portal()
		{
			NSNotificationCenter.defaultCenter.postNotification(MapMain.EVENT_SCENE_TO_EXIT, this);
			
			// Hero and map are saved before the theme's resources are unloaded and the new scene
			// is presented.
			DataManager.Instance.saveHero(_hero.model);
			DataManager.Instance.saveMap(_map);
			
			// unload resources
			ResourcesManager.UnloadMapResourcesToPortal(_map.theme);
			
			PPSound.Sound("newday");
			CCDirector.sharedDirector.presentScene(MapMain.Scene(true));
		}

		public override bool ccTouchBegan(UITouch touch)
		{
			nextStep();
			// Always claims the touch, so taps anywhere on this layer advance the dialog.
			return true;
		}
	}
}
