/*
 * Runs the pre-battle phase in which the player drags hero monsters between allowed cells before
 * pressing the fight button. onEnter lists the allowed cells and shows a marker on each. A touch
 * picks a hero, and moving and releasing record a target cell in _toGrids by monster id. update
 * glides each queued monster toward its target and commits it to the placement layer once no drag
 * is active. Dropping onto another hero swaps the two by queueing the displaced one to the mover's
 * old cell. The fight button stays disabled while a move is pending or a drag is active; pressing
 * it starts the battle and removes this layer.
 */
using System.Collections.Generic;
using BBGamelib;
using game.model;
using UnityEngine;

namespace game.battle
{
	public class BattlePrepare : CCLayer
	{
		private Battle _battle;
		
		/** 可放置的所有格子 */
		private List<Grid> _emptyGrids;
		/// <summary>
		/// Subset of _emptyGrids the dragged monster fits into; it is rebuilt at each touch start
		/// and used to snap drag positions.
		/// </summary>
		private List<Grid> _placeableGrids;
		/** 格子上显示的提示 */
		private Dictionary<Grid, CCNodeRGBA> _tips;

		/** 正在拖拽的怪兽 */
		private Monster _dragingMonster;
		
		/** 拖拽怪兽时的中心点偏移 */
		private Vector2 _touchOffset;
		
		/** 每个怪兽要移向的格子，下标为怪兽 id */
		private Grid[] _toGrids;
		
		/** 开始战斗按钮 */
		private BBFlashMovie _fight;
		private BBUITouch _fightTouch;

		public BattlePrepare(Battle battle)
		{
			_battle = battle;
			nameInHierarchy = "BattlePrepare";

			// 计算最大 id
			int maxId = 0;
			foreach (Monster mon in _battle.map.placementLayer.heroMonsters)
			{
				// Sized by the highest hero id so update and the touch handlers can index by id.
				maxId = System.Math.Max(maxId, mon.id);
			}

			// 初始化到格子数组
			_toGrids = new Grid[maxId + 1];
			for (int i = 0; i < _toGrids.Length; i++)
			{
				// NULL_GRID marks a monster with no pending move.
				_toGrids[i] = Grid.NULL_GRID;
			}

			// 添加开始战斗按钮
			Vector2 viewSize = CCDirector.sharedDirector.winSize;
			_fight = Flash.GetMovie(Flash.UI_BATTLE, "jingong");
			_fight.view.position = new Vector2(viewSize.x / 2f + 150f, viewSize.y / 2f + 50f);
			_fight.play();
			addChild(_fight.view);

			_fightTouch = BBUIOneShotEndTouch.AddTouchEndToNode(_fight.view, start, 600);
			_fightTouch.touchBounds = _fight.bounds;
		}

		public override void onEnter()
		{
			base.onEnter();
			
			touchPriority = 800;
			isTouchEnabled = true;
			touchMode = kCCTouchesMode.OneByOne;
			
			// 获得可放置的所有格子
			_emptyGrids = _battle.map.placementLayer.getHeroArmyInitGrids(true, true);
			
			// 显示所有可用的格子
			_tips = new Dictionary<Grid, CCNodeRGBA>();
			foreach (Grid grid in _emptyGrids)
			{
				// Each marker sits one tile width right of and half a tile height above the cell's
				// lower-left pixel.
				Vector2 tipPos = BattleUtils.Grid2x2ToPixels(grid.row, grid.col) +
								 new Vector2(BattleUtils.TileSize2x2.x, BattleUtils.TileSize2x2.y / 2);
				
				BBFlashMovie tip = Flash.GetMovie(Flash.SPELLS, "chuansongC");
				tip.play();
				tip.view.position = tipPos;
				
				_battle.map.tipOnGroundLayer.addChild(tip.view);
				
				_tips.Add(grid, tip.view);
			}
			
			// 过滤出可用的位置
			_placeableGrids = new List<Grid>(_emptyGrids.Count);
			
			scheduleUpdateWithPriority(0);
		}

		public override void update(float dt)
		{
			// Becomes true when any monster still has a target, which keeps the fight button off.
			bool hasActions = false;
			
			// 实时获知是否需要调整怪兽位置
			//	1.存在待移动的
			int i = 0;
			for (; i < _toGrids.Length; i++)
			{
				Grid toGrid = _toGrids[i];
				
				// 如果此怪兽需要被调整
				if (toGrid != Grid.NULL_GRID)
				{
					hasActions = true;
					
					Monster mon = _battle.map.placementLayer.getMonster(i);
					
					// 到格子的距离
					Vector2 toPos = BattleUtils.Grid2x2ToPixels(toGrid.row, toGrid.col) +
									new Vector2(BattleUtils.TileSize2x2.x * mon.size.col / 2f, 0);
					float dPos = Vector2.Distance(toPos, mon.view.position);
					
					if (FloatUtils.Big(dPos, 0f))
					{
						// 实际移动的距离
						float rPos = Mathf.Min(dPos, 1000f * dt);
							
						// 实际位移增量
						Vector2 posIncrement = (toPos - mon.view.position) / dPos * rPos;
						mon.view.position += posIncrement;
					}
					
					// 如果已经完成位移调整，且没有在拖拽
					if (mon.view.position == toPos && _dragingMonster == null)
					{
						// Commits only after arrival and once no drag is active, so a monster
						// being dragged around stays uncommitted until release. If another monster
						// holds the target cell, that monster is queued to move to this one's
						// current cell, swapping the two.
						Monster swapTarget = _battle.map.placementLayer.getMonster(toGrid);
						
						// 此格子有怪兽
						if (swapTarget != null)
						{
							// 替换目标怪兽
							_toGrids[swapTarget.id] = mon.currentGrid;
						}
						
						// 清除格子数据
						// 如果此格子的怪兽是自己
						if (_battle.map.placementLayer.getMonster(mon.currentGrid) == mon)
						{
							// After a swap, the other monster may already have overwritten this
							// footprint, so the cells are cleared only while they still hold this
							// monster's id.
							_battle.map.placementLayer.clearMonsterTiles(mon);
						}

						// 放下怪兽。格子以左下角计算。
						_battle.map.placementLayer.placeMonster(mon, toGrid);
						
						// 标记为已调整
						_toGrids[i] = Grid.NULL_GRID;
					}
				}
			}
			
			if (_dragingMonster != null || hasActions)
			{
				// Turn off the fight button when dragging or moving a monster
				_fightTouch.isTouchEnabled = false;
				MapUtils.TurnOff(_fight.view);
			}
			else
			{
				_fightTouch.isTouchEnabled = true;
				MapUtils.TurnOn(_fight.view);
			}
		}

		public override bool ccTouchBegan(UITouch touch)
		{
			// 还有怪兽未就位时，直接返回。
			for (int i = 0; i < _toGrids.Length; i++)
			{
				Grid toGrid = _toGrids[i];
				
				// 如果此怪兽需要被调整
				if (toGrid != Grid.NULL_GRID)
				{
					// Refuses a new touch while any queued move is still running.
					return false;
				}
			}
			
			// 拖拽判断
			_dragingMonster = null;
			foreach (Monster mon in _battle.map.placementLayer.heroMonsters)
			{
				Vector2 posInMonView = mon.view.convertTouchToNodeSpace(touch);

				// 取怪物的宽度、最大 2x3。
				Rect monRect = mon.viewBounds;
				// The hit box is always two 2x2 tiles wide and at most three tiles tall. It is
				// centred on the view's x origin, because views are positioned at their
				// footprint's horizontal centre.
				Vector2 monRectSize = monRect.size;
				monRectSize.x = BattleUtils.TileSize2x2.x * 2;
				monRectSize.y = Mathf.Min(BattleUtils.TileSize2x2.y * 3, monRectSize.y);
				monRect.size = monRectSize;
				// 中心坐标置 x 为 0，以方便事件判断。
				Vector2 monRectCenter = monRect.center;
				monRectCenter.x = 0;
				monRect.center = monRectCenter;

				// 判断是否在区域
				if (monRect.Contains(posInMonView))
				{
					// 拖拽开始瞬间：记录怪兽。
					_dragingMonster = mon;
					
					// 找到可以放下怪兽的格子集合
					_placeableGrids.Clear();
					
					// 怪兽中心点偏移。
					// 用于准确判断其将要落入，而不是拿其鼠标点落入来判断。
					_touchOffset = - posInMonView + new Vector2(-BattleUtils.TileSize2x2.x, 15f);
					
					// 显示可放置提示
					foreach (Grid grid in _emptyGrids)
					{
						CCNodeRGBA tip = _tips[grid];
						
						// 如果是可放置格子，提高不透明度
						if (_battle.map.placementLayer.isPlaceable(mon, grid, true))
						{
							// Occupancy is ignored here, so cells held by other heroes stay
							// droppable and lead to a swap. These cells get full opacity and the
							// rest get half.
							_placeableGrids.Add(grid);
							tip.opacity = 255;
						}
						else
						{
							tip.opacity = 128;
						}
					}

					foreach (Monster otherMon in _battle.map.placementLayer.heroMonsters)
					{
						if (otherMon != mon)
						{
							// Other heroes are dimmed during the drag; ccTouchEnded and
							// ccTouchCancelled turn them back on.
							otherMon.turnOff();
						}
					}

					return true;
				}
			}
			
			return false;
		}

		public override void ccTouchMoved(UITouch touch)
		{
			// 找到最近的放置位置
			Vector2 posInMapView = _battle.map.placementLayer.convertTouchToNodeSpace(touch) + _touchOffset;
			Grid grid = getClosestGrid(posInMapView, _placeableGrids);
			
			// 如果新要求的位置，跟怪兽当前位置不一致时。
			if (!grid.Equals(_dragingMonster.currentGrid))
			{
				// Only queues the target; update slides the view there but leaves occupancy alone
				// until release.
				_toGrids[_dragingMonster.id] = grid;
			}
		}

		public override void ccTouchEnded(UITouch touch)
		{
			// 找到最近的放置位置
			Vector2 posInMapView = _battle.map.placementLayer.convertTouchToNodeSpace(touch) + _touchOffset;
			Grid grid = getClosestGrid(posInMapView, _placeableGrids);
			
			// 如果新要求的位置，跟怪兽当前位置不一致时。
			if (!grid.Equals(_dragingMonster.currentGrid))
			{
				// The last snapped cell becomes the final target; update commits it now that
				// _dragingMonster is cleared below.
				_toGrids[_dragingMonster.id] = grid;
			}
			
			// 停止拖拽
			_dragingMonster = null;

			foreach (Monster mon in _battle.map.placementLayer.heroMonsters)
			{
				mon.turnOn();
			}

			// 恢复放置提示
			foreach (KeyValuePair<Grid, CCNodeRGBA> kv in _tips)
			{
				CCNodeRGBA tip = kv.Value;
				tip.opacity = 255;
			}
		}

		public override void ccTouchCancelled(UITouch touch)
		{
			_dragingMonster = null;
			// A cancelled drag keeps any target already queued by ccTouchMoved.
			_placeableGrids.Clear();

			foreach (Monster mon in _battle.map.placementLayer.heroMonsters)
			{
				mon.turnOn();
			}

			// 恢复放置提示
			foreach (KeyValuePair<Grid, CCNodeRGBA> kv in _tips)
			{
				kv.Value.opacity = 255;
			}
		}

		private CCActionInterval createMoveMonsterAction(Grid grid, Grid monSize)
		{
			// Uses the same centred position placeMonster gives a monster of this size, reached in
			// 0.12 seconds.
			Vector2 pos = BattleUtils.Grid2x2ToPixels(grid.row, grid.col) +
						  new Vector2(BattleUtils.TileSize2x2.x * monSize.col / 2f, 0);
			
			return new CCMoveTo(0.12f, pos);
		}

		private Grid getClosestGrid(Vector2 pos, List<Grid> grids)
		{
			Grid closestGrid = Grid.NULL_GRID;
			// Starts from int.MaxValue; with an empty list the result stays NULL_GRID.
			float closestDp = int.MaxValue;

			foreach (Grid grid in grids)
			{
				Vector2 posInMapView = BattleUtils.Grid2x2ToPixels(grid.row, grid.col);
				float dp = Vector2.Distance(posInMapView, pos);

				if (FloatUtils.Small(dp, closestDp))
				{
					closestGrid = grid;
					closestDp = dp;
				}
			}

			return closestGrid;
		}

		private void start()
		{
			
			PPSound.SoundVolume = 2;
			PPSound.Sound("ui-battle-start");
			
			// The delayed volume reset is scheduled on _battle, which stays in the scene, while
			// this layer removes itself below.
			_battle.runAction(CCSequence.Actions(
				new CCDelayTime(1),
				new CCCallBlock(delegate{
					PPSound.ResetSoundVolume();
				})));
			_battle.start();
			removeFromParent();
		}
	}
}
