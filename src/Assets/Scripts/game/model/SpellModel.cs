/*
 * Wraps a spell's definition, which is looked up by type id in DataManager's "items" table when
 * the object is constructed. Only attack is filled from that definition; the other stat fields
 * stay 0 until code outside sets them.
 */
using UnityEngine;
using BBGamelib;
using SimpleJSON;

namespace game.model
{
    public class SpellModel
    {
        private JSONNode _asset;
        private string _typeId;

        public SpellModel(string typeId)
        {
            this._typeId = typeId;

            // The asset is fetched once here, and the asset property returns this same node
            // afterwards.
            this._asset = DataManager.Instance.asset["items"][this._typeId];

            attack = _asset["attack"].AsInt;
        }

        public string typeId
        {
            get { return _typeId; }
        }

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

        public JSONNode asset
        {
            get
            {
                return _asset;
            }
        }
    }
}
