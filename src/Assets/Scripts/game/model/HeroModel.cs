/*
 * Holds the player hero's lasting state: stats, position, army, items, spells and progress flags.
 * It converts that state to and from a SimpleJSON object keyed by the string constants below. A
 * new game starts from the constructor's defaults. A saved game is restored by calling loadSave on
 * an instance the constructor built, because loadSave clears lists the constructor created rather
 * than creating them. toSave writes the same keys back, plus the running bundle version that
 * loadSave compares on the next load. Skill levels live in static Skill objects, so loading and
 * saving also touch that shared state.
 */
using System;
using System.Collections.Generic;
using BBGamelib;
using SimpleJSON;
using UnityEngine;

namespace game.model
{
    // ------------------------------------------------------------------------
    public class HeroModel
    {
        /// <summary>
        /// Starting spell power for a new hero, assigned in the constructor.
        /// </summary>
        public const int INIT_SPELL_POWER = 60;
 
		/// <summary>
		/// Each constant is a key in the JSON object that toSave writes and loadSave reads, so
		/// changing a value stops existing saves from loading that field.
		/// </summary>
		private const string SAVE_VERSION = "SAVE_VERSION";
        private const string LEVEL 		="lv";
        private const string EXP 		="exp";
         private const string POSITION 	="position";
        private const string FLIP 		="flip";
         private const string MAP 		="map";
       private const string MONEY 		="money";
       private const string MANA 		="mana";
       private const string SPELL_POWER ="spellPower";
       private const string LEADERSHIP 	="leadership";
       private const string ATTACK 		="attack";
       private const string DEFENSE 	="defense";
       private const string SALARY 		="salary";
       private const string TACTIC 		="tactic";
       private const string DIPLOMACY 	="diplomacy";
      private const string SPELL_NUM 	="maxSpellNum";
       private const string STAGE 	="currentStage";
       private const string SKILLS 		="skills";
       private const string ARMY ="army";
       private const string ARRANGE_ITEMS="arrangedItems";
		private const string EQUIPS="equops";
       private const string ARRANGE_SPELLS="arrangedSpells";
       private const string SPELLS="spells";
		private const string LAST_SALARY_TIME="lastSalaryTime";
		private const string CURRENT_ENCHANCE_TYPE="currentEnhancedType";
		private const string VISITED_SNS="visistedSNS";
		private const string VISITED_RATE="visistedRate";
		private const string RESURRECT_SCROLLS_NUM = "resurrectScrollNum";

        private const string UNLOCKED_STAGES = "unlockedStages";

        private const string REVOLUTION = "revolution";

        private const string START_STORY = "startStory";
        private const string WORLD_STRIKE = "WORLD_STRIKE";
        private const string CURRENT_ENEMY_LEVEL = "CURRENT_ENEMY_LEVEL";
        private const string FIRST_TIME_STATUS = "FIRST_TIME_STATUS";
        public string name; 
        public int currentStage; 
        public string currentMap;
        /// <summary>
        /// Stored in the save as text through ccUtils.PointToString and read back with
        /// ccUtils.PointFromString.
        /// </summary>
        public Vector2 currentPosition;
        public bool isFlip;

        public int level;       
		public int exp; 
        public int attack; 
        public int defense;
        public int spellPower;
        public int mana;
        public int salary;
        public int leadership;
        public int tactic;
		public int diplomacy;
        public int morale;
        public int maxSpellNum;
        public int money;
        
        public Army army;
        
        /// <summary>
        /// Only each equip's typeId goes into the save, so loadSave rebuilds every EquipModel from
        /// that id alone.
        /// </summary>
        public List<EquipModel> equips;
        public List<string>     arrangedItemTypeIds;
        public List<string>     tookSpellIds;         // 已学会的魔法
        public List<string>     arrangedSpellTypeIds; // 已排列的技能

		public int				resurrectScrollsNum;
		
		// 用来作为上次发工资时间
		public DateTime lastSalaryTime;
		//强化类型
		public string    currentEnhancedType;

		public bool 	visitedSNS;

		public bool visitedRate;

		public bool firstTimeShowStatus;

        /// <summary>
        /// 通过的关卡
        /// </summary>
        public List<int> unlockedStages;

		public bool isShowStartStory;

        public int currentWorldStrike;

        public int currentEnemyLevel;

        public int revolution;

        // ------------------------------------------------------------------------
        public HeroModel()
        {
            // New-game defaults; loadSave overwrites every field it reads, so a default only
            // survives on a hero that is never loaded.
            name     = "Knight";
            money    = 1000;
            mana     = 10;
            spellPower = HeroModel.INIT_SPELL_POWER;
            leadership = 50;
            attack   = 1;
            defense  = 1;

			salary   = 100;
            tactic   = 1;
            // 外交
			diplomacy   = 1;
            maxSpellNum = 5;
            currentStage = 1;
            isFlip = false;
			resurrectScrollsNum = 1;
            // 军队
            army = new Army();
            // 构建装备
            arrangedItemTypeIds = new List<string>();
            equips = new List<EquipModel>();

            // 拥有的技能
            // 构建魔法
            arrangedSpellTypeIds = new List<string>();
            tookSpellIds = new List<string>();
			resurrectScrollsNum = 0;
			// Starts the salary clock at creation time in UTC, the same kind of value that
			// loadSave produces from a saved time.
			lastSalaryTime= DateTime.UtcNow;
			currentEnhancedType = null;
			visitedSNS = false;
			visitedRate = false;
			firstTimeShowStatus = true;
            unlockedStages = new List<int>();
			isShowStartStory = true;
            currentWorldStrike = 0;
            currentEnemyLevel = 1;
        }

        public void resetArmy()
        {
            // Replaces whatever the army holds with a fixed starting set: three of monster type
            // "5" and two of type "7".
            army.clearMonsters();
            army.addMonster("5", 3);
            army.addMonster("7", 2);
        }
        public void loadSave(JSONNode save)
        {

            // A key missing from the save reads as 0, false or an empty string through
            // SimpleJSON's lazy nodes, not as the constructor default. For example, a save without
            // CURRENT_ENEMY_LEVEL loads currentEnemyLevel as 0 rather than 1, and one without
            // FIRST_TIME_STATUS loads firstTimeShowStatus as false.
            level = save[LEVEL].AsInt;
            exp = save[EXP].AsInt;
            currentPosition = ccUtils.PointFromString(save[POSITION].Value);
            currentMap = save[MAP].Value;
            // An empty map name is turned back into null to match toSave, which leaves the key out
            // for a null map, so a hero with no map round-trips as null.
            if (string.IsNullOrEmpty(currentMap))
            {
                currentMap = null;
            }
            isFlip = save[FLIP].AsBool;
            money = save[MONEY].AsInt;
            mana = save[MANA].AsInt;
            spellPower = save[SPELL_POWER].AsInt;
            leadership = save[LEADERSHIP].AsInt;
            attack = save[ATTACK].AsInt;
            defense = save[DEFENSE].AsInt;
            salary = save[SALARY].AsInt;
            tactic = save[TACTIC].AsInt;
            diplomacy = save[DIPLOMACY].AsInt;
            maxSpellNum = save[SPELL_NUM].AsInt;
            currentStage = save[STAGE].AsInt;
            resurrectScrollsNum = save[RESURRECT_SCROLLS_NUM].AsInt;
            revolution = save[REVOLUTION].AsInt;
            isShowStartStory = save[START_STORY].AsBool;
            currentWorldStrike = save[WORLD_STRIKE].AsInt;
            currentEnemyLevel = save[CURRENT_ENEMY_LEVEL].AsInt;
            firstTimeShowStatus = save[FIRST_TIME_STATUS].AsBool;

            // Levels are written into static Skill instances, so loading changes state shared by
            // every reader of Skill, not just this model; each level is looked up under that
            // skill's own id.
            JSONNode skillsSave = save[SKILLS];
            Skill.ATTACK_LV.level = skillsSave[Skill.ATTACK_LV.id].AsInt;
            Skill.DEFENSE_LV.level = skillsSave[Skill.DEFENSE_LV.id].AsInt;
            Skill.SPELL_POWER_LV.level = skillsSave[Skill.SPELL_POWER_LV.id].AsInt;
            Skill.MANA_LV.level = skillsSave[Skill.MANA_LV.id].AsInt;
            Skill.TACTIC_LV.level = skillsSave[Skill.TACTIC_LV.id].AsInt;
            Skill.SALARY_LV.level = skillsSave[Skill.SALARY_LV.id].AsInt;
            Skill.DIPLOMACY_LV.level = skillsSave[Skill.DIPLOMACY_LV.id].AsInt;

            // The army is replaced by a new instance, so anything still holding the previous Army
            // keeps the old one. The lists below are instead cleared in place, so existing
            // references to them see the loaded contents.
            army = new Army();
            JSONArray armySave = save[ARMY].AsArray;
                     
            // Each entry is an object with a type string and a count, the shape toSave writes, and
            // stacks are re-added in saved order.
            foreach (JSONNode monSave in armySave)
            {
                string     type = monSave["type"].Value;
                int        num     = monSave["num"].AsInt;
                army.addMonster(type, num);
            }
            // Arrays are read in order, so the arranged item and spell lineups come back in the
            // same slot order they were saved in.
            arrangedItemTypeIds.Clear();
            JSONArray itemsSave = save[ARRANGE_ITEMS].AsArray;
            foreach (JSONData itemString in itemsSave)
            {
                arrangedItemTypeIds.Add(itemString.Value);
            }
            equips.Clear();
            JSONArray equipsSave = save[EQUIPS].AsArray;
            foreach (JSONData equipSave in equipsSave)
            {
                
                // A saved equip is just its type id string, from which a fresh EquipModel is
                // built.
                EquipModel equip = new EquipModel(equipSave.Value);
                equips.Add(equip);
            }
            arrangedSpellTypeIds.Clear();
            JSONArray lineupSpellsSave = save[ARRANGE_SPELLS].AsArray;
            foreach (JSONData spellString in lineupSpellsSave)
            {
                arrangedSpellTypeIds.Add(spellString.Value);
            }
            tookSpellIds.Clear();
            JSONArray spellsSave = save[SPELLS].AsArray;
            foreach (JSONData spellString in spellsSave)
            {
                tookSpellIds.Add(spellString.Value);
            }
			// Defaults to the load time when the save has no salary time, so such a save starts a
			// new salary period now.
			lastSalaryTime= DateTime.UtcNow;
			string lastSalary = save[LAST_SALARY_TIME].Value;
			// The sortable layout is tried first; the fallback parses with the current culture and
			// throws FormatException if the text fits neither layout. Both paths return a UTC
			// value, the same kind as the default set just above.
			if(!string.IsNullOrEmpty(lastSalary)){
				// written in the sortable UTC layout; a save written before has the device's own layout
				if(!DateTime.TryParseExact(lastSalary, "s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out lastSalaryTime))
					lastSalaryTime = DateTime.Parse(lastSalary, null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
			}
			// A missing key gives an empty string here, not null, and toSave writes back any
			// non-null value, so after such a load an empty type is saved explicitly.
			currentEnhancedType = save[CURRENT_ENCHANCE_TYPE].Value;
			visitedSNS = save[VISITED_SNS].AsBool;
			visitedRate = save[VISITED_RATE].AsBool;

            unlockedStages.Clear();
            JSONArray unlockedStagesSave = save[UNLOCKED_STAGES].AsArray;
            foreach (JSONData numSave in unlockedStagesSave)
            {
                // Stage numbers are read with AsInt, so an entry that is not numeric becomes 0.
                unlockedStages.Add(numSave.AsInt);
            }

			// A save written by a different bundle version clears visitedSNS and visitedRate, so
			// those two flags persist only within one version.
			string saveVersion = save[SAVE_VERSION].Value;
			string bundleVersion = BundleInfo.bundleVersion;
			if(saveVersion != bundleVersion){
				visitedSNS = false;
				visitedRate = false;
			}
        }
        // ------------------------------------------------------------------------
        public JSONNode toSave()
        {
            // Builds a new JSON object on each call, using the same keys loadSave reads.
            JSONNode result = new JSONClass();
            result[LEVEL] = new JSONData(level);
            result[EXP] = new JSONData(exp);
            result[POSITION] = ccUtils.PointToString(currentPosition);
            // With a null map the key is left out; loadSave then reads an empty string and
            // restores null.
            if (currentMap != null)
            {
                result[MAP] = currentMap;

            }
            result[FLIP] = new JSONData(isFlip);
            result[MONEY] = new JSONData(money);
            result[MANA] = new JSONData(mana);
            result[SPELL_POWER] = new JSONData(spellPower);
            result[LEADERSHIP] = new JSONData(leadership);
            result[ATTACK] = new JSONData(attack);
            result[DEFENSE] = new JSONData(defense);
            result[SALARY] = new JSONData(salary);
            result[TACTIC] = new JSONData(tactic);
            result[DIPLOMACY] = new JSONData(diplomacy);
            result[SPELL_NUM] = new JSONData(maxSpellNum);
            result[STAGE] = new JSONData(currentStage);
			result[VISITED_SNS] = new JSONData(visitedSNS);
			result[VISITED_RATE] = new JSONData(visitedRate);
			result[RESURRECT_SCROLLS_NUM] = new JSONData(resurrectScrollsNum);
            result[REVOLUTION] = new JSONData(revolution);
            result[START_STORY] = new JSONData(isShowStartStory);
            result[WORLD_STRIKE] = new JSONData(currentWorldStrike);
            result[CURRENT_ENEMY_LEVEL] = new JSONData(currentEnemyLevel);
            result[FIRST_TIME_STATUS] = new JSONData(firstTimeShowStatus);
            // Read back by loadSave's version check.
            result[SAVE_VERSION] = new JSONData(BundleInfo.bundleVersion);
            
            //skills
            JSONNode skillsSave = new JSONClass();
            // Levels come from the shared static Skill instances; write order does not matter
            // because each is keyed by its skill id.
            skillsSave[Skill.ATTACK_LV.id] = new JSONData(Skill.ATTACK_LV.level);
            skillsSave[Skill.DEFENSE_LV.id] = new JSONData(Skill.DEFENSE_LV.level);
            skillsSave[Skill.DIPLOMACY_LV.id] = new JSONData(Skill.DIPLOMACY_LV.level);
            skillsSave[Skill.MANA_LV.id] = new JSONData(Skill.MANA_LV.level);
            skillsSave[Skill.SALARY_LV.id] = new JSONData(Skill.SALARY_LV.level);
            skillsSave[Skill.SPELL_POWER_LV.id] = new JSONData(Skill.SPELL_POWER_LV.level);
            skillsSave[Skill.TACTIC_LV.id] = new JSONData(Skill.TACTIC_LV.level);
            result[SKILLS] = skillsSave;

            //army
            JSONArray armySave = new JSONArray();
            // Each monster stack becomes a {type, num} object, which loadSave feeds back to
            // addMonster in the same order.
            foreach (MonsterModel monster in army.monsters)
            {
                JSONNode monSave = new JSONClass();
                monSave["type"] = new JSONData(monster.type);
                monSave["num"] = new JSONData(monster.num);
                armySave.Add(monSave);
            }
            result[ARMY] = armySave;

            //arrangedItems
            JSONArray itemsSave = new JSONArray();
            foreach (string  typeId in arrangedItemTypeIds)
            {
                itemsSave.Add(new JSONData(typeId));
            }
            result[ARRANGE_ITEMS] = itemsSave;
            //equips
            JSONArray equipsSave = new JSONArray();
            foreach (EquipModel equip in equips)
            {
                equipsSave.Add(new JSONData(equip.typeId));
            }
            result[EQUIPS] = equipsSave;
            //arrangedspells
            JSONArray lineupSpellsSave = new JSONArray();
            foreach (string typeId in arrangedSpellTypeIds)
            {
                lineupSpellsSave.Add(new JSONData(typeId));
            }
            result[ARRANGE_SPELLS] = lineupSpellsSave;
            JSONArray spellsSave = new JSONArray();
            foreach (string typeId in tookSpellIds)
            {
                spellsSave.Add(new JSONData(typeId));
            }
            result[SPELLS] = spellsSave;

            JSONArray unlockedStagesSave = new JSONArray();
            foreach (int id in unlockedStages)
            {
                unlockedStagesSave.Add(new JSONData(id));
            }
            result[UNLOCKED_STAGES] = unlockedStagesSave;
            
			// Written in the invariant sortable layout, which carries no zone marker; the value is
			// UTC because the constructor and loadSave both produce UTC, and loadSave parses it
			// assuming UTC.
			result[LAST_SALARY_TIME] = lastSalaryTime.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
			// The key is written only when a type is set, so a null value is left out of the save.
			if(currentEnhancedType != null)
				result[CURRENT_ENCHANCE_TYPE] = currentEnhancedType;

			return result;
        }

        /// <summary>
        /// Diamonds are not part of this model's save: the getter and setter go straight to the
        /// StoreKitManager singleton, so every read gives its current count.
        /// </summary>
        public int diamond
        {
            get
            {
                return StoreKitManager.Instance.getDiamondsNum();

            }
            set
            {
                StoreKitManager.Instance.setDiamonds(value);
            }
        }
    }
}
