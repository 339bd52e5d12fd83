/*
 * Builds the battlefield layer that creates both armies' monsters, places them on the map's 2x2
 * tile grid and tracks which monster occupies each cell. The constructor numbers monsters from 1,
 * heroes first. It puts heroes on free cells in the left columns and each enemy on a random free
 * row of the rightmost column that has room. Occupancy lives in _monsterTiles, which holds a
 * monster id or 0 for empty, and _idMonsters maps that id back to its Monster. placeMonster,
 * removeMonster, clearMonsterTiles and addMonster keep these two in step, and isPlaceable reads
 * both together with the map's own tiles.
 */
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;
using game.model;

namespace game.battle
{
	/**
	 * 此层被添加在地图上，放置双方军队。
	 * 可以获得双方军队的信息：所有怪兽对象，所有怪兽占用格子。
	 */
	public class BattlePlacementLayer : CCNodeRGBA
	{
		/** 当前地图 */
		private Map _map;
		private Theme _theme;
		
		/** 记录每个格子被怪兽占用了否。用0、1、2.... 代表怪兽 id */
		private byte[][] _monsterTiles;
		
		/** 本方军队 */
		private List<Monster> _heroMonsters;
		/** 敌方军队 */
		private List<Monster> _evilMonsters;
		
		/** 存放 Monster 对象，下标为 id。此数组大小为双方军队怪兽数量之和 +1。 */
		private Monster[] _idMonsters;

		/**
		 * 构造函数
		 * @param map 各次级地图存放 2x2 格子数据的二维数组
		 */
        public BattlePlacementLayer(Map map, Army heroArmy, Army enemyArmy, Theme theme)
        {
            cascadeColorEnabled = true;
            
            _map = map;
            _theme = theme;
            
            byte[][] tiles = _map.tiles2x2;
            
            // Content size spans the whole map in pixels, with tiles.Length rows and the first
            // row's length as columns.
            contentSize = BattleUtils.Grid2x2ToPixels(tiles.Length, tiles[0].Length);
            anchorPoint = new Vector2(0.5f, 0.5f);
			
			//创建被怪兽占用格子数组
			_monsterTiles = new byte[tiles.Length][];
			for (int i = 0; i < _monsterTiles.Length; i++)
			{
				_monsterTiles[i] = new byte[tiles[i].Length];
			}
			
			// 用于存放 Monster 对象，所以大小为双方军队怪兽数量之和 + 1。
			_idMonsters = new Monster[10 + 1];

			// 生成怪兽组
			int id = 1;

			// => 己方怪兽
			_heroMonsters = new List<Monster>(5);
			// Ids are handed out in order across both armies, so with three heroes the heroes get
			// 1 to 3 and the first enemy gets 4.
			foreach (MonsterModel monsterModel in heroArmy.monsters)
			{
				// 生成怪兽
				Monster monster = new Monster(id++, map, monsterModel, false, theme);
				
				// 放入 _heroMonsters
				_heroMonsters.Add(monster);
				
				// 存放引用，方便查找
				_idMonsters[monster.id] = monster;
			}
			
			// => 布置己方部队
			List<Grid> heroGrids = getHeroArmyInitGrids(false, false);
			// The first five candidates are tried middle-first in this order, so if column 0 holds
			// five free cells the first hero takes the third from the top and later heroes spread
			// outward.
			int[] gridIndexs = new int[] { 2, 1, 3, 0, 4 };
			foreach (Monster hMon in _heroMonsters)
			{
				bool placed = false;
				
				for (int gridIndexsCounter = 0; gridIndexsCounter < gridIndexs.Length; gridIndexsCounter++)
				{
					Grid grid = heroGrids[gridIndexs[gridIndexsCounter]];
					// Checks the monster's real size rather than the 2x2 unit, so a larger monster
					// passes over a candidate that only fits a 2x2 footprint.
					if (isPlaceable(tiles, grid.row, grid.col, hMon.size))
					{
						placeMonster(tiles, hMon, grid.row, grid.col);
						placed = true;
						break;
					}
				}
				
				if (placed) continue;
				
				// When none of the first five fits, the rest of the list is scanned in order; a
				// monster that fits nowhere is left unplaced.
				for (int heroGridsIndex = 5; heroGridsIndex < heroGrids.Count; heroGridsIndex++)
				{
					Grid grid = heroGrids[heroGridsIndex];
					if (isPlaceable(tiles, grid.row, grid.col, hMon.size))
					{
						placeMonster(tiles, hMon, grid.row, grid.col);
						placed = true;
						break;
					}
				}
			}

			// => 敌方怪兽
			_evilMonsters = new List<Monster>(5);
			foreach (MonsterModel monsterModel in enemyArmy.monsters)
			{
				// 生成怪兽
				Monster monster = new Monster(id++, map, monsterModel, true, theme);
				
				// 放入 _evilMonsters
				_evilMonsters.Add(monster);
				
				// 存放引用，方便查找
				_idMonsters[monster.id] = monster;
			}

			// => 布置敌方部队
			foreach (Monster eMon in _evilMonsters)
			{
				// 生成所有布置敌方怪兽可用格子
				for (int col = tiles[0].Length - 2; col >= 0; col -= 2)
				{
					Grid[] grids = new Grid[5];
					int found = 0;
					
					for (int row = tiles.Length - 2; row >= 0; row -= 2)
					{
						if (isPlaceable(tiles, row, col, eMon.size))
						{
							grids[found++] = new Grid(row, col);
						}
					}
					
					if (found > 0){
						// Random.Range with int arguments excludes the upper bound, so this picks
						// one of the found rows uniformly.
						Grid grid = grids[Random.Range(0, found)];
						placeMonster(tiles, eMon, grid.row, grid.col);
						// Stops at the first column that yielded a cell; columns further left are
						// not tried for this monster.
						break;
					}
				}
			}
        }
		
		/**
		 * 获得占格子数组
		 */
		public byte[][] monsterTiles
		{
			get { return _monsterTiles; }
		}
		
		/**
		 * 本方军队数组
		 */
		public List<Monster> heroMonsters
		{
			get { return _heroMonsters; }
		}
		
		/**
		 * 敌方军队数组
		 */
		public List<Monster> evilMonsters
		{
			get { return _evilMonsters; }
		}
		
		/// <summary>
		/// Lists every even-aligned cell where a 2x2 footprint fits, column by column from the left
		/// and top-down within a column. With tacticLimit the scan stops before column tactic*2, so
		/// a tactic of 3 covers columns 0, 2 and 4; otherwise it covers every column that can start
		/// a two-wide footprint. ignorMonsterTiles lets occupied cells count as free.
		/// </summary>
		public List<Grid> getHeroArmyInitGrids(bool tacticLimit, bool ignorMonsterTiles)
		{
			HeroModel hero = DataManager.Instance.hero;
			int rightPlacementLimit = _monsterTiles[0].Length - 1;
			
			if (tacticLimit)
			{
				rightPlacementLimit = SharedRules.GetTactic(hero) * 2;
			}
			
			List<Grid> grids = new List<Grid>(32);
			
			Grid unitGrid = new Grid(2, 2);
			byte[][] tiles = _map.tiles2x2;
			for (int col = 0; col < rightPlacementLimit; col += 2)
			{
				for (int row = tiles.Length - 2; row >= 0; row -= 2)
				{
					if (isPlaceable(tiles, row, col, unitGrid, ignorMonsterTiles))
						grids.Add(new Grid(row, col));
				}
			}
			
			return grids;
		}
		
		/**
		 * 给定一个怪兽，获得可以放置的所有格子
		 */
		public List<Grid> getEmptyGridsForMonster(Monster mon)
		{
			// Same scan over the full width as getHeroArmyInitGrids, but it uses the monster's own
			// size and treats occupied cells as blocked.
			int rightPlacementLimit = _monsterTiles[0].Length - 1;
			
			List<Grid> grids = new List<Grid>(32);
			
			Grid grid = mon.size;
			byte[][] tiles = _map.tiles2x2;
			for (int col = 0; col < rightPlacementLimit; col += 2)
			{
				for (int row = tiles.Length - 2; row >= 0; row -= 2)
				{
					if (isPlaceable(tiles, row, col, grid, false))
						grids.Add(new Grid(row, col));
				}
			}
			
			return grids;
		}
		
		/**
		 * 通过怪兽 id 找到 Monster 对象
		 */
		public Monster getMonster(int id)
		{
			return _idMonsters[id];
		}
		
		/**
		 * 获得占据该格子的怪兽
		 */
		public Monster getMonster(Grid grid)
		{
			// The stored byte is the monster id; 0 means the cell is empty, so no lookup is done.
			int id = _monsterTiles[grid.row][grid.col];
			if (id == 0) return null;
			
			return _idMonsters[id];
		}
		
		/**
		 * 判断给出怪兽是否可以放置于给出格子
		 * @param ignorMonsterTiles 忽略检查被怪兽占用格子
		 */
		public bool isPlaceable(Monster mon, Grid grid, bool ignorMonsterTiles)
		{
			return isPlaceable(_map.tiles2x2, grid.row, grid.col, mon.size, ignorMonsterTiles);
		}
		
		/**
		 * 判断是否可以放置，起始左下角坐标是 (row, col)。
		 * @param tiles 基础格子数组
		 * @param row 起始左下角坐标
		 * @param col 起始左下角坐标
		 * @param monSize 怪兽大小
		 * @param ignorMonsterTiles 是否忽略被怪兽格子：否（全部格子）/是（空格子）
		 * @return 是否可以放置
		 */
		private bool isPlaceable(byte[][] tiles, int row, int col, Grid monSize, bool ignorMonsterTiles = false)
		{
			// 留给大怪兽的空间
			Grid grid = monSize;
			
			// 超过边界
			if (grid.row + row - 1 >= tiles.Length) return false;
			// As with rows: on a 12-wide map, a two-wide monster at column 10 uses columns 10 and
			// 11 and passes, while at column 11 it would need column 12 and fails.
			if (grid.col + col - 1 >= tiles[0].Length) return false;
			
			for (int i = 0; i < grid.row; i++)
			{
				for (int j = 0; j < grid.col; j++)
				{
					int r = row + i;
					int c = col + j;
					
					// 基础格子
					byte baseTile = tiles[r][c];
					
					// 怪兽格子
					byte monTile = _monsterTiles[r][c];
					
					// 基础格子不可放置
					// 怪兽格子不可放置
					if (baseTile != 0 || (!ignorMonsterTiles && monTile != 0))
					{
						// A non-zero base tile always rejects; an occupied monster cell rejects
						// only when ignorMonsterTiles is false.
						return false;
					}
				}
			}
			
			return true;
		}
		
		/**
		 * 将怪兽放置到给出的地图格子数组的坐标
		 */
		private void placeMonster(byte[][] tiles, Monster mon, int row, int col)
		{
			// 设定怪兽的格子坐标
			mon.currentGrid = new Grid(row, col);
			
			// 放置怪兽，调整坐标
			CCNode monView = mon.view;
			// Starts from the footprint's lower-left pixel and shifts right by half the footprint
			// width, so a two-column monster moves one TileSize2x2.x to the right and is centred
			// over its cells.
			Vector2 pos = BattleUtils.Grid2x2ToPixels(row, col) + new Vector2(BattleUtils.TileSize2x2.x * mon.size.col / 2f, 0);
			monView.position = pos;
			
			// 如果怪兽还没被放置到此地图时
			if (monView.parent == null)
			{
				// A monster already on this layer is only repositioned; its view is added as a
				// child the first time only.
				addChild(monView);
			}
			
			// 设置zOrder
			mon.ajustZOrder();
			
			// 遍历怪兽所占格子
			Grid grid = mon.size;
			for (int i = 0; i < grid.row; i++)
			{
				for (int j = 0; j < grid.col; j++)
				{
					int r = row + i;
					int c = col + j;
					// Marks every cell of the footprint with the monster's id. The previous
					// footprint is not cleared here, so moving a monster needs clearMonsterTiles
					// first.
					_monsterTiles[r][c] = (byte)mon.id;
				}
			}
		}
		
		/**
		 * 清除怪兽所占据的格子
		 */
		public void removeMonster(Monster mon)
		{
			/*
			 * 怪兽记录了其所处怪兽格子的格子坐标。
			 */
			
			int row = mon.currentGrid.row;
			// Uses currentGrid, set by placeMonster, to find the footprint to clear.
			int col = mon.currentGrid.col;
			
			// 清除怪兽占据的格子信息
			Grid grid = mon.size;
			for (int i = 0; i < grid.row; i++)
			{
				for (int j = 0; j < grid.col; j++)
				{
					int r = row + i;
					int c = col + j;
					_monsterTiles[r][c] = 0;
				}
			}
			
			// 清除 Monster 对象
			_heroMonsters.Remove(mon);
			// Removing from both lists covers either side without checking which army the monster
			// is in.
			_evilMonsters.Remove(mon);
			
			// 清除引用
			_idMonsters[mon.id] = null;
			
			// 从布置层移除怪兽
			mon.view.removeFromParent();
		}
		
		/**
		 * 添加怪兽
		 */
		public Monster addMonster(MonsterModel model, int row, int col)
		{
			// 找到可用的 id
			int id = 0;
			// Keeps the last free slot found, so the highest unused id is taken. If only slot 0 is
			// free, id stays 0.
			for (int i = 0; i < _idMonsters.Length; i++)
			{
				if (_idMonsters[i] == null)
				{
					id = i;
				}
			}
			
			// Returning null means no id was free. The side follows the column: on a 12-wide map,
			// a column above 6 joins the enemy and a column of 6 or below joins the hero.
			if (id == 0) return null;
			// 怪兽的所属方
			bool isEvil = col > _monsterTiles[0].Length / 2;
			// 生成怪兽对象
			Monster mon = new Monster(id, _map, model, isEvil, _theme);
			_idMonsters[id] = mon;
			
			// 放置怪兽。放置前检查唯一。
			if(isPlaceable(_map.tiles2x2, row, col, mon.size, false))
			{
				// 将怪兽放置到地图上
				if (isEvil)
				{
					evilMonsters.Add(mon);
				}
				else
				{
					heroMonsters.Add(mon);
				}
				
				// The footprint was just checked against both the map and the occupancy grid, so
				// no other monster's cells are overwritten.
				placeMonster(_monsterTiles, mon, row, col);
				
				// 放置格子成功：返回怪兽
				return mon;
			}
			else
			{
				// 放置格子失败：需要销毁 Monster 对象
				_idMonsters[id] = null;
				// On failure the id slot is released again and the view is cleaned up; the monster
				// never enters either army list.
				mon.view.cleanup();
			}
			
			return null;
		}

		/// <summary>
		/// Public entry for dropping a monster on a new cell; callers clear its old footprint first
		/// when it is moving.
		/// </summary>
		public void placeMonster(Monster mon, Grid toGrid)
		{
			placeMonster(_monsterTiles, mon, toGrid.row, toGrid.col);
		}

		/// <summary>
		/// Clears only the occupancy cells at currentGrid. The monster stays in its army list, the
		/// id table and the scene, so it can be placed again with placeMonster.
		/// </summary>
		public void clearMonsterTiles(Monster mon)
		{
			int row = mon.currentGrid.row;
			int col = mon.currentGrid.col;
			
			// 清除怪兽占据的格子信息
			Grid grid = mon.size;
			for (int i = 0; i < grid.row; i++)
			{
				for (int j = 0; j < grid.col; j++)
				{
					int r = row + i;
					int c = col + j;
					_monsterTiles[r][c] = 0;
				}
			}
		}
    }
}
