/*
 * Defines seven fixed skills as shared static instances, each with a display id and a flash name.
 * Each skill's level is mutable and stored on that shared instance. GetRandomSkill picks a skill
 * from the DataManager seed, the hero level and a retry counter. It rerolls when the pick is the
 * excluded skill, or when the pick is Tactic and Tactic has reached level 4.
 */
using BBGamelib;
using UnityEngine;

namespace game.model
{
	public class Skill
	{
		public readonly string		id;
		public readonly string 		name;
		public readonly string		flash;

		public static readonly Skill MANA_LV		            = new Skill("Mana", "mofazhi");	
		public static readonly Skill SPELL_POWER_LV		        = new Skill("Spell Power", "mogong");	
		public static readonly Skill ATTACK_LV		            = new Skill("Attack", "gongji");	
		public static readonly Skill DEFENSE_LV		            = new Skill("Defense", "fangyu");	
		public static readonly Skill SALARY_LV		            = new Skill("Economy", "licai");	
		public static readonly Skill TACTIC_LV		            = new Skill("Tactic", "zhanshu");
		public static readonly Skill DIPLOMACY_LV		        = new Skill("Diplomacy", "waijiao");

		private Skill(string id, string flash)
		{
			this.id		    = id;
			this.name		= id;
			this.flash		= flash;
            level           = 0;
		}

        private int _level;
        public int level
        {
            get { return _level; }
            set { _level = value; }
        }

		public static Skill GetRandomSkill(int heroLevel, Skill exceptSkillId = null, int rndSeed = 0)
		{
            // Seed 100, hero level 5 and rndSeed 0 give 105, and 105 % 7 = 0 selects Attack. A
            // retry with rndSeed 1 adds 13257 * 13 = 172341, giving 172446 % 7 = 1, which selects
            // Defense.
            int seed    = DataManager.Instance.seed + heroLevel + Mathf.RoundToInt(rndSeed * 13257) * 13;
            int num     = seed % 7;
            var skill   = (Skill)null;
            switch(num)
            {
                case 0:  skill = ATTACK_LV;         break;
                case 1:  skill = DEFENSE_LV;        break;
                case 2:  skill = SPELL_POWER_LV;    break;
                case 3:  skill = SALARY_LV;         break;
                case 4:  skill = TACTIC_LV;         break;
                case 5:  skill = DIPLOMACY_LV;      break;
                case 6:  skill = MANA_LV;           break;
            }

            // Each reroll raises rndSeed by one, so the retry uses a different seed. The exclusion
            // check below then runs on the rerolled result.
            if(skill == TACTIC_LV && TACTIC_LV.level >= 4)
            {
                skill = GetRandomSkill(heroLevel, exceptSkillId, rndSeed += 1);
            }

            if(skill == exceptSkillId)
            {
                skill = GetRandomSkill(heroLevel, exceptSkillId, rndSeed += 1);
            }

            return skill;
		}
	}
}
