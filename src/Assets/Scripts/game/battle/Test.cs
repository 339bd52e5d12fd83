/*
 * Debug layer over a battle map. One button starts every hero and evil monster, and tapping a
 * monster replaces it with the next monster type. Touches are handled one at a time at priority
 * 800. A touch that hits no monster is not claimed, so other handlers can still receive it.
 */
using System;
using BBGamelib;
using game.model;
using BBGamelib.net.sf_http;
using UnityEngine;

//testing

namespace game.battle
{
	public class Test : CCLayer
	{
		private Map _map;
		private CCSprite _fight;
		public Test (Map map, Theme theme)
		{
			this._map = map;
			this.touchPriority = 800;
			this.isTouchEnabled = true;
			touchMode = kCCTouchesMode.OneByOne;
			nameInHierarchy = "Test";
			Vector2 size = CCDirector.sharedDirector.winSize;
			
			_fight = new CCSprite("battle-fight.png");
			this.addChild(_fight);
			_fight.position = new Vector2(size.x - 300, size.y / 2);
			BBUITouch.AddTouchEndToNode(_fight, start);
			
			CCSprite reset = new CCSprite("battle-fight.png");
			this.addChild(reset);
			reset.position = new Vector2(60, 60);
			// The second button reuses the same image at (60, 60), and its handler does nothing.
			BBUITouch.AddTouchEndToNode(reset, this.reset);
		}

		private void start()
		{
			foreach(Monster mon in _map.placementLayer.heroMonsters){
				mon.start();
			}
			
			foreach(Monster mon in _map.placementLayer.evilMonsters){
				mon.start();
			}
			
			// The start button hides itself after one press, and nothing here shows it again.
			_fight.visible = false;
		}

		private void reset()
		{
		}
		
		public override bool ccTouchBegan(UITouch touch)
		{
			//测试点击怪物，并改变怪物
			foreach(Monster mon in _map.placementLayer.heroMonsters){
				// Hero monsters are tested before evil ones. The first whose bounds contain the
				// touch, in its view's anchor-relative space, takes the touch.
				Vector2 touchPos = mon.view.convertTouchToNodeSpaceAR(touch);
				if(mon.viewBounds.Contains(touchPos)){
					touchMonster(mon);
					return true;
				}
			}
			foreach(Monster mon in _map.placementLayer.evilMonsters){
				Vector2 touchPos = mon.view.convertTouchToNodeSpaceAR(touch);
				if(mon.viewBounds.Contains(touchPos)){
					touchMonster(mon);
					return true;
				}
			}
			return false;
		}
		
		public override void ccTouchMoved(UITouch touch)
		{
		}
		
		public override void ccTouchEnded(UITouch touch)
		{
		}
		
		public override void ccTouchCancelled(UITouch touch)
		{
		}
		
		private void touchMonster(Monster mon){
			// Types cycle through 1 to 20, so type "7" becomes "8" and "20" becomes "1". The type
			// must parse as an integer, and the new monster always gets num 10.
			int monId = ((int.Parse(mon.model.type) % 20) + 1);
			MonsterModel model = new MonsterModel();
			model.type = (monId).ToString();
			model.num = 10;
			_map.placementLayer.removeMonster(mon);
			Monster mon1 = _map.placementLayer.addMonster(model, mon.currentGrid.row, mon.currentGrid.col);
			// If placement at the old grid returns null, one retry is made one column over: -1 for
			// evil monsters and +1 for hero monsters.
			if(mon1 == null){
				mon1 = _map.placementLayer.addMonster(model, mon.currentGrid.row, mon.currentGrid.col + (mon.isEvil ? -1 : 1));
			}
		}
	}
}
