/*
 * Base class for the end-of-battle and escape dialogs. It caches the battle's map, map model and
 * UI, and it provides buildLossesOnNode, which draws the hero's losses on a dialog movie.
 */
using game.model;
using BBGamelib;
using UnityEngine;

namespace game.battle
{
	public class BattleDialog : DialogLayerNoEvent
	{
		protected Battle _battle;
		protected Map _map;
		protected MapModel _mapModel;
		protected BattleUI _ui;

		public BattleDialog(Battle battle) : base(null)
		{
			_battle = battle;
			_map = _battle.map;
			_mapModel = _battle.mapModel;
			_ui = _battle.ui;

			isHolding = true;
		}

		/// <summary>
		/// Adds one looping idle animation and a loss-count label for each hero monster with fewer
		/// units left than its model count, spaced 120 apart from (0,-90), and returns whether any
		/// were lost.
		/// </summary>
		protected bool buildLossesOnNode(BBFlashMovie mc)
		{
			CCNode node = new CCNode();
			mc.view.addChild(node, 100);
		
			//被杀数量
			int num = 0;
		
			Vector2 pos = new Vector2(0, -90);
			float dis = 120f;
			foreach (Monster m in _map.placementLayer.heroMonsters)
			{
				int leftNum = m.getNum();
				if (leftNum < m.model.num)
				{
					int lost = m.model.num - leftNum;
				
					BBFlashMovie monsterMovie = Flash.GetMovie(Flash.MONSTERS, m.model.asset["flash"].Value);
					monsterMovie.loop = true;
					monsterMovie.gotoAndPlay("wait_start", "wait_end");
					monsterMovie.view.position = pos;
					//限定大小
					float monsterScale = Mathf.Min(1, 100f / monsterMovie.bounds.size.y);
					if (m.model.type == "7")
					{
						monsterScale = Mathf.Min(1, 100f / monsterMovie.bounds.size.y * 1.3f);
					}
					monsterMovie.view.scale = monsterScale;

					node.addChild(monsterMovie.view);
					pos.x += dis;
	
					BitmapLabel lostLabel = new BitmapLabel(lost.ToString(), "font2");
					lostLabel.position = monsterMovie.view.position + new Vector2(BattleUtils.TileSize2x2.x / 2, 0);
					lostLabel.anchorPoint = new Vector2(1, 0.5f);
					node.addChild(lostLabel, 110);
				
					num++;
				}
			}
			// Centres the row: with 3 entries it shifts left by 150; past 4 entries the shift is
			// fixed at 170.
			if (num <= 4)
			{
				node.positionX -= num / 2f * 100;
			}
			else
			{
				node.positionX -= 170;
			}

			return num > 0;
		}
	}
}
