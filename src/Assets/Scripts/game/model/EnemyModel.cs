/*
 * Builds an enemy placement from a map tile, with a level, a list of allowed monster ids and two
 * progress flags. The beaten and adGoldFetched flags come back from mapSave["enemies"] under the
 * row-col save id. toSave writes them only once the enemy has been beaten.
 */
using UnityEngine;
using System;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class EnemyModel : PlacementModel
    {
        private byte _level;
        public int level
        {
            get { return _level; }
        }

        private string[] _monsterIds;
        public string[] mosnterIds
        {
            get { return _monsterIds; }
        }

        private bool _beaten;
        public bool beaten
        {
            get { return _beaten; }
            set { _beaten = value; }
        }

        private bool _adGoldFetched;
        public bool adGoldFetched
        {
            get { return _adGoldFetched; }
            set { _adGoldFetched = value; }
        }

        public EnemyModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // The level is first parsed from the image name after removing "small-1" and ".png",
            // so "small-105.png" gives 5, plus nine per revolution. This parse runs even when an
            // lv property exists, and it throws if the name leaves other text.
            _level = (byte)(byte.Parse(tile.file.Replace("small-1", string.Empty).Replace(".png", string.Empty)) + DataManager.Instance.hero.revolution * 9);
            string lv = tile.getProperty("lv");
            // An lv property replaces the level taken from the name and gets the same revolution
            // bonus.
            if (!string.IsNullOrEmpty(lv))
                _level = (byte)(byte.Parse(lv) + DataManager.Instance.hero.revolution * 9);

            _monsterIds = null;
            string monStr = tile.getProperty("monIDs");
            if (!string.IsNullOrEmpty(monStr))
                _monsterIds = monStr.Split(',');

            _beaten = false;

            _adGoldFetched = false;

            if (mapSave != null)
            {
                var enemies = mapSave["enemies"];
                var enemy = enemies[_saveId];
                if (enemy != null)
                {
                    _beaten = enemy["beaten"].AsBool;
                    _adGoldFetched = enemy["adGoldFetched"].AsBool;
                }
            }
        }

        public override JSONNode toSave()
        {
            if (!_beaten)
                return null;

            var save = new JSONClass();
            save["beaten"] = new JSONData(_beaten);
            save["adGoldFetched"] = new JSONData(_adGoldFetched);
            return save;
        }
    }
}
