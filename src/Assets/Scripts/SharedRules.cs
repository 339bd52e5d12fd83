using System;
using UnityEngine;
using game.model;

public static class SharedRules {
	// the most kinds of troops an army holds (Army.MAX_TYPE_NUM)
	private const int MAX_TYPE_NUM = 5;
	// the battle bar has 8 spell slots (BattleUI)
	private const int MAX_SPELL_SLOTS = 8;

	// level is the hero's shown level (hero.level + 1); an army of level L holds about 12*2^L hp, which is its exp (Army.init, BattleToEnemy), so about two fights of the hero's level make a level
	public static int GetHeroExpForNextLevel(int level) {
		// Levels below 1 count as 1. Level 1 needs 50 and level 3 needs 200. From level 27,
		// 50*2^26 passes int.MaxValue, so the result is clamped there.
		double exp = 50 * Math.Pow(2, Math.Max(level, 1) - 1);
		return (int)Math.Min(exp, int.MaxValue);
	}

	// the loot formula of BattleToEnemy and DEFWinDialog, (level^2*0.7+1)*(rand(1..50)+100)/2, with the seed for the random part so that a place always gives the same
	public static int GetGoldCountForLevel(int level, int seed) {
		// seed % 50 is negative for a negative seed, and Abs keeps rand in 1..50. For example,
		// level 2 with seed 7 gives rand 8 and (2.8+1)*108/2 = 205.2, which rounds to 205.
		int rand = Math.Abs(seed % 50) + 1;
		return Mathf.RoundToInt((level * level * 0.7f + 1) * (rand + 100) / 2f);
	}

	// 1 at the start; every point above 1 adds 10% damage to the army (Monster.getDamage)
	public static int GetHeroAttack(HeroModel hero) {
		return hero.attack + Skill.ATTACK_LV.level + equips(hero, e => e.attack);
	}

	// 1 at the start; every point above 1 takes 10% off the damage received (Monster.takeDamage)
	public static int GetDefense(HeroModel hero) {
		return hero.defense + Skill.DEFENSE_LV.level + equips(hero, e => e.defense);
	}

	// kept in 60ths (HeroModel.INIT_SPELL_POWER = 60 is shown as 1), so a skill level or an item point adds 60
	public static int GetSpellpower(HeroModel hero) {
		return hero.spellPower + (Skill.SPELL_POWER_LV.level + equips(hero, e => e.spellPower)) * HeroModel.INIT_SPELL_POWER;
	}

	// a skill level adds half of the starting pool of 10
	public static int GetMana(HeroModel hero) {
		return hero.mana + Skill.MANA_LV.level * 5 + equips(hero, e => e.mana);
	}

	// a level of Economy adds the starting weekly wage of 100
	public static int GetSalary(HeroModel hero) {
		return hero.salary + Skill.SALARY_LV.level * 100 + equips(hero, e => e.salary);
	}

	// the hp one troop may hold: a troop of n creatures of h hp needs n*h (Map.Enemy, MonsterDetail "num/max")
	public static int GetHeroLeadership(HeroModel hero) {
		return hero.leadership + equips(hero, e => e.leadershipBonus);
	}

	// the army is placed within tactic*2 half-tile columns (BattlePlacementLayer); the skill is offered up to level 4 (Skill.GetRandomSkill)
	public static int GetTactic(HeroModel hero) {
		return hero.tactic + Skill.TACTIC_LV.level + equips(hero, e => e.tactic);
	}

	// each point above 1 is one 5% roll for an enemy to join or flee (Map.Enemy)
	public static int GetDiplomacy(HeroModel hero) {
		return hero.diplomacy + Skill.DIPLOMACY_LV.level + equips(hero, e => e.diplomacy);
	}

	// the percentage of double hits of the hero's troops; the enemy's troops have 5 (Monster.takeDamage), so the hero's start level with them
	public static int GetMorale(HeroModel hero) {
		return 5 + hero.morale + equips(hero, e => e.morale);
	}

	public static int GetMaxSpell(HeroModel hero) {
		// Never above 8 slots, however many the items add.
		return Math.Min(hero.maxSpellNum + equips(hero, e => e.spellNum), MAX_SPELL_SLOTS);
	}

	// what the items the hero wears add to one of his fields
	static int equips(HeroModel hero, Func<EquipModel, int> field) {
		int ret = 0;
		foreach (EquipModel equip in hero.equips) {
			ret += field(equip);
		}
		return ret;
	}

	public static int GetMaxCountForAccept(HeroModel hero, int hp) {
		// Math.Max keeps an hp of 0 from dividing by zero. For example, leadership 100 with hp 30
		// allows 3.
		return GetHeroLeadership(hero) / Math.Max(hp, 1);
	}

	/// <summary>
	/// A type the army already has adds to that troop's count and takes no new slot. A new type
	/// needs one of the 5 slots free.
	/// </summary>
	public static bool IsCanAcceptMonster(HeroModel hero, MonsterModel monster) {
		int num = monster.num;
		MonsterModel own = hero.army.getMonster(monster.type);
		if (own != null) {
			num += own.num;
		}
		else if (hero.army.monsters.Count >= MAX_TYPE_NUM) {
			return false;
		}
		// The combined count must fit within the leadership limit for this monster's hp.
		return num <= GetMaxCountForAccept(hero, monster.asset["hp"].AsInt);
	}

	// the usual words for the size of a band of creatures
	public static string GetMonsterNumDesc(int num) {
		// Each bound is exclusive: 5 is "Several" and 1000 is "Legion".
		if (num < 5) {
			return "Few";
		}
		if (num < 10) {
			return "Several";
		}
		if (num < 20) {
			return "Pack";
		}
		if (num < 50) {
			return "Lots";
		}
		if (num < 100) {
			return "Horde";
		}
		if (num < 250) {
			return "Throng";
		}
		if (num < 500) {
			return "Swarm";
		}
		if (num < 1000) {
			return "Zounds";
		}
		return "Legion";
	}
}
