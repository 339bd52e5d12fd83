/*
 * Item stats read once from the config's "items" entry for the given type id, through
 * DataManager's singleton. The fields are public and stay writable after construction. typeId is
 * the only read-only value.
 */
using SimpleJSON;
using BBGamelib;

namespace game.model
{
	public class EquipModel
	{
		string _typeId;
				
		public string name;
		public string desc;
		public int attack;
		public int defense;
		public int spellPower;
		public int mana;

		public int salary;

		public int leadershipBonus;

		public int tactic;
		public int diplomacy;
		public int morale;
		
		public int spellNum;
		
		public EquipModel (string typeId)
		{
			_typeId = typeId;
			
			JSONNode root = DataManager.Instance.asset["items"];
			var node = root[_typeId];
			
			name = node["name"].Value;
			desc = node["desc"].Value;
			
			attack = node["attack"].AsInt;
			defense = node["defense"].AsInt;
			spellPower = node["spellPower"].AsInt;
			mana = node["mana"].AsInt;
			
			salary = node["salary"].AsInt;
			
			// The config key "leadership" fills the leadershipBonus field.
			leadershipBonus = node["leadership"].AsInt;
			
			tactic = node["tactic"].AsInt;
			diplomacy = node["diplomacy"].AsInt;
			morale = node["morale"].AsInt;
			
			spellNum = node["spellNum"].AsInt;
		}
		
		public string typeId {
			get { return _typeId; }
		}
	}
}
