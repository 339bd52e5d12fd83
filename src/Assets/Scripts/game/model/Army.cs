/*
 * Generates and holds a monster army of up to five types, each a MonsterModel with a type id and a
 * count. init picks types either from a given id list or from the config's monsters by level and
 * map type. Each pick is sized by CalculateNum from a hit-point budget that halves after every
 * pick. Randomness comes from a System.Random seeded with randomSeed, plus the stored DataManager
 * seed in the high-level path. addMonster merges repeated types into one stack, and
 * resetMonsterOrders sorts stacks by total hit points.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using BBGamelib;

namespace game.model
{
	public class Army
	{
		const int MAX_TYPE_NUM = 5;
		
		List<MonsterModel> _monsters;
		
		public Army ()
		{
			_monsters = new List<MonsterModel>(MAX_TYPE_NUM);
		}
		
		public List<MonsterModel> monsters {
			get { return _monsters; }
		}

		public void init(int level
			, int monsterNum
			, int randomSeed
			, string[] monsterIds
			, MapModel.kType mapType
			, int maxMonLevel = int.MaxValue
			, bool levelLocked = false)
		{
			// The budget doubles per level: level 3 gives 12*8=96.
			int baseTotalHP = 12 * Mathf.FloorToInt(Mathf.Pow(2, level));
			
			int div = baseTotalHP / 5;
			// Adds up to a fifth of the base as a seeded bonus. With level 3 and seed 100: div=19,
			// and 100%19=5 gives 101.
			int totalHP = baseTotalHP + randomSeed % div;
			
			var random = new System.Random(randomSeed);
			
			JSONNode monstersAsset = DataManager.Instance.asset["monsters"];
			if (monsterIds != null)
			{
				// Caps the pick count at the number of ids on offer.
				monsterNum = Math.Min(monsterIds.Length, monsterNum);//这里需要确保怪物数量 小于等于 最大数量
				
				var added = new HashSet<string>();
				
				for (int i = 0; i < monsterNum; ++i)
				{
					var randIdx = random.Next(0, monsterIds.Length);
					var type = monsterIds[randIdx];
					
					//当循环数量 大于 monsterstable中的数量时，会出问题，这里解决他
					if (added.Contains(type))
					{
						// A repeat gets one redraw only. If it repeats again, addMonster adds its
						// count to the existing stack.
						randIdx = random.Next(0, monsterIds.Length);
						type = monsterIds[randIdx];
					}
					
					JSONNode monNode = monstersAsset[type];
					
					int num = CalculateNum(monNode, totalHP);
					
					addMonster(type, num);
					// Each later pick gets half the budget: 96, then 48, then 24.
					totalHP = Mathf.RoundToInt(totalHP * 0.5f);
					
					added.Add(type);
				}
			}
			else
			{
				int n = 0;
				for (int i = 0; i < monsterNum; ++i)
				{
					string type = null;
					
					var rand = random.Next(0, 150);
					// Above level 9, any monster in the config can be drawn.
					int realLevel = Math.Min(level, maxMonLevel);
					if (realLevel > 9)
					{
						type = GetRandomMonsterType(rand);
					}
					else
					{
						// The level lock only applies to the first pick.
						type = GetRandomMonsterTypeOfLevel(realLevel, rand, mapType, levelLocked && n == 0);
					}
					
					// Stops on a failed pick and keeps the stacks already added.
					if (type == null) return;
					
					JSONNode monNode = GetMonsterAsset(type);
					int num = CalculateNum(monNode, totalHP);
					
					addMonster(type, num);
					totalHP = Mathf.RoundToInt(totalHP * 0.5f);
					// The level shrinks by a fifth per pick but never drops below 1: 5, 4, 3, 2.
					level = Mathf.RoundToInt(level * 0.8f);
					level = Math.Max(level, 1);
					
					++n;
				}
			}			
		}
		
		public void addMonster(string type, int num)
		{
			// A sixth new type is refused by the equality check below, while a full army can still
			// grow existing stacks.
			if (_monsters.Count > MAX_TYPE_NUM) return;
			
			var monster = getMonster(type);
			if (monster != null)
			{
				monster.num += num;
			}
			else
			{
				if (_monsters.Count == MAX_TYPE_NUM) return;
				monster = new MonsterModel {
					type = type,
					num = num
				};
				_monsters.Add(monster);
			}
		}
		
		public void removeMonster(MonsterModel mon)
		{
			_monsters.Remove(mon);
		}
		
		public void clearMonsters()
		{
			_monsters.Clear();
		}
		
		public MonsterModel getMonster(string type)
		{
			foreach (var monster in _monsters)
			{
				if (monster.type == type) return monster;
			}
			
			return null;
		}
		
		public void resetMonsterOrders()
		{
			//根据总hp 排序
			_monsters.Sort(delegate(MonsterModel x, MonsterModel y) {
				// Sorts descending by count times per-unit hp.
				return (y.num * y.asset["hp"].AsInt).CompareTo(x.num * x.asset["hp"].AsInt);
			});
		}
		
		public static string GetRandomMonsterType(int random)
		{
			// Mixes the saved seed with the caller's number: seed 10 and random 3 give 20+513=533.
			int rand = DataManager.Instance.seed * 2 + random * 171;
			var randGen = new System.Random(rand);
			
			JSONNode monstersAsset = DataManager.Instance.monstersAsset;			
			// Picks a config entry by position and reads the "type" key written by the DataManager
			// constructor.
			var type = monstersAsset[randGen.Next(0, monstersAsset.Count)]["type"];
			return type;
		}
		
		public static string GetRandomMonsterTypeOfLevel(int level, int random, MapModel.kType mapType, bool levelLocked = false)
		{
			JSONNode val = null;
			
			level = Math.Max(level, 1);
			// Clamps the level to 1..9.
			level = Math.Min(level, 9);
			
			var collected = new List<JSONNode>();
			var num = 0;
			bool hasRevolution = DataManager.Instance.hero.revolution > 0;
			foreach (var node in DataManager.Instance.monstersAsset.Children)
			{
				int monLevel = node["level"].AsInt;
				MapModel.kType monMapType = (MapModel.kType)(node["mapType"].AsInt);
				// A monster matches on its exact level, or one or two levels lower when unlocked,
				// and on a compatible map type. Any hero with revolution above 0 accepts every
				// monster.
				if ((monLevel == level || (!levelLocked && (monLevel == level - 1 || monLevel == level - 2))) && 
					(monMapType == MapModel.kType.any || monMapType == mapType || mapType == MapModel.kType.any)
					|| hasRevolution)
				{
					collected.Add(node);
					++num;
				}
			}
			
			if (num > 0)
			{
				// With 4 matches and random 10, index 2 is chosen.
				var idx = random % num;
				val = collected[idx];
				return val["type"];
			}
			
			if (levelLocked)
			{
				//再搜一遍
				val = GetRandomMonsterTypeOfLevel(level, random, mapType);
				return val;
			}
			
			// val is still null here, so the assert reports the failure, and init stops on the
			// null return.
			NSUtils.Assert(val != null, "GetRandomMonsterTypeOfLevel: can't not found monster", new object[0]);
			return null;
		}
		
		public static JSONNode GetMonsterAsset(string type)
		{
			return DataManager.Instance.monstersAsset[type];
		}
		
		/*
		 * 根据怪物 和 总hp 算出数量 
		 */
		//根据怪总HP生成随机怪给他
		public static int CalculateNum(JSONNode monNode, int totalHP)
		{
			int hp = monNode["hp"].AsInt;
			int attackMax = monNode["damageMax"].AsInt;
			int attackMin = monNode["damageMin"].AsInt;
			
			//战斗回合数按4算
			int num = Mathf.FloorToInt(totalHP / Mathf.FloorToInt((hp + Mathf.RoundToInt((attackMax + attackMin) / 2) * 4) / 2f));
			num = Math.Max(1, num);
			
			return num;
		}
	}
}
