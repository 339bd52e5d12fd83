/*
 * Defeat dialog that slides in with the hero's losses, the count of resurrect scrolls, and
 * resurrect and retreat buttons. With a scroll, resurrect resets the map, spends the scroll,
 * resumes the battle and revives every placed hero monster with an effect, then removes the
 * dialog. Without a scroll, it pushes the shop scene, and on return the count label is refreshed
 * and the button is enabled again. Retreat goes through Battle.gobackMapForFailWithTran.
 */
using game.model;
using BBGamelib;
using UnityEngine;
using game.map;

namespace game.battle
{
	public class BattleFailDialog : BattleDialog
	{
		private CCLabelTTF _ressurectNum;
		private BBUITouch _resurrectTouch;
		private float _adBtnY;

		public BattleFailDialog(Battle battle) : base(battle)
		{
			BBFlashMovie fail = Flash.GetMovie(Flash.UI_BATTLE, "zhanbai");
			fail.gotoAndStop(0);
			fail.view.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
			addChild(fail.view);
		
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			// The movie starts just left of the screen, its right edge at x=0, then eases to 50
			// above centre over 0.3s.
			fail.view.position = new Vector2(-fail.bounds.xMax, winSize.y / 2 + 50);
			Vector2 target = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0, 50);
			fail.view.runAction(new CCEaseBackOut(new CCMoveTo(0.3f, target)));
	
			buildLossesOnNode(fail);

			CCLabelTTF label = new CCLabelTTF("Would you like to resurrect your army ?", "fonts/DTLNobelT-Bold.otf", 20);
			label.position = new Vector2(0, 120);
			fail.view.addChild(label, 100);
		
			_ressurectNum = new CCLabelTTF(string.Format("x{0}", DataManager.Instance.hero.resurrectScrollsNum), "fonts/DTLNobelT-Bold.otf", 20);
			_ressurectNum.anchorPoint = new Vector2(0, 0);
			_ressurectNum.position = new Vector2(320, 70);
			fail.view.addChild(_ressurectNum, 100);

			CCLabelTTF resurrectLabel = new CCLabelTTF("RESURRECT", "fonts/DTLNobelT-Bold.otf", 18);
			resurrectLabel.position = fail.getChildByInstanceName("fuhuo").view.position;
			fail.view.addChild(resurrectLabel, 100);
			// Kept in a field so resurrect can disable it and onShopExit can enable it again;
			// retreat uses a one-shot touch instead.
			_resurrectTouch = BBUITouch.AddTouchEndToNode(resurrectLabel, resurrect);
			_resurrectTouch.touchPriority = 400;
			_resurrectTouch.touchBounds = fail.getChildByInstanceName("fuhuo").bounds;

			CCLabelTTF retreatLabel = new CCLabelTTF("RETREAT", "fonts/DTLNobelT-Bold.otf", 18);
			retreatLabel.position = fail.getChildByInstanceName("retreat").view.position;
			fail.view.addChild(retreatLabel, 100);
			BBUITouch retreatTouch = BBUIOneShotEndTouch.AddTouchEndToNode(retreatLabel, _battle.gobackMapForFailWithTran, 400);
			retreatTouch.touchBounds = fail.getChildByInstanceName("retreat").bounds;
		}

		private void resurrect()
		{
			// Disabled first so repeated taps cannot spend extra scrolls or start a second shop
			// transition.
			_resurrectTouch.isTouchEnabled = false;

			MapUtils.TurnOn(_map);

			if (_map.hero.model.resurrectScrollsNum > 0)
			{
				//复位到原点
				_map.scale = 1;
				_map.position = Vector2.zero;
				_map.isGameover = false;

				//消耗一个复活卷轴
				PPSound.SoundVolume = 2;
				PPSound.Sound("ui-resurrect");
				// The volume reset runs on the battle rather than on this dialog, which removes
				// itself below.
				_battle.runAction(CCSequence.Actions(new CCDelayTime(1), new CCCallBlock(PPSound.ResetSoundVolume)));
				_map.hero.model.resurrectScrollsNum--;
				_battle.resume();	//开始战斗

				//主角色全部满血状态复活
				foreach (Monster monster in _map.placementLayer.heroMonsters)
				{
					monster.resurrect(int.MaxValue);
				
					//添加复活特效
					BBFlashMovie resurrectSfx = Flash.GetMovie(Flash.SPELLS, "fuhuo");
					resurrectSfx.loop = false;
					resurrectSfx.play(onResurrectSfxEnd);
					resurrectSfx.view.position = monster.view.position;
					// The effect is raised above the monster by half its view height plus 30.
					resurrectSfx.view.positionY += monster.viewBounds.size.y / 2 + 30;
					_map.sfxLayer.addChild(resurrectSfx.view);
				}

				removeFromParent();
			}
			else
			{
				// Item assets are preloaded before the shop transition starts.
				Flash.PreLoadFlash(Flash.ITEMS);

				//去商店
				PPTransaction.StartTransaction(goShop);
			}
		}

		private void onResurrectSfxEnd(BBFlashMovie sfx)
		{
			sfx.view.removeFromParent();
		}

		private void goShop()
		{
			// pushScene keeps the battle scene underneath, and onShopExit is the shop's exit
			// callback.
			CCDirector.sharedDirector.pushScene(ShopScene.Scene(null, onShopExit));
		}

		private void onShopExit()
		{
			_ressurectNum.text = string.Format("x{0}", DataManager.Instance.hero.resurrectScrollsNum);
			_resurrectTouch.isTouchEnabled = true;
			// Ends the transaction begun in resurrect, now that the count label and the touch are
			// restored.
			PPTransaction.EndTransaction(this, null);
		}
	}
}
