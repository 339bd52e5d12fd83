/*
 * Holds a village's boat price and its list of quest rewards, each a monster type and a level. The
 * list is null until it is restored from mapSave["villages"] under the row-col save id or created
 * by addQuestReward, and toSave returns null while it is null. Saved rewards are an array under
 * "rewardMonsterIds", and each element holds "level" and "monsterId".
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using BBGamelib;
using System.Linq;

namespace game.model
{
    public class VillageModel : PlacementModel
    {
        private int _boatPrice;
        public int boatPrice
        {
            get { return _boatPrice; }
            set { _boatPrice = value; }
        }

        public class Quest
        {
            public int level;
            public string monType;
        }

        private List<Quest> _questReards;
        public List<Quest> questReards
        {
            get { return _questReards; }
        }

        public VillageModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // The boat price is 500 unless the tile has a boat property.
            _boatPrice = 500;
            var boatStr = tile.getProperty("boat");
            if (!string.IsNullOrEmpty(boatStr))
                _boatPrice = int.Parse(boatStr);

            if (mapSave != null)
            {
                var villages = mapSave["villages"];
                var village = villages[_saveId];
                if (village != null)
                {
                    var arr = village["rewardMonsterIds"] as JSONArray;
                    // A saved entry always produces a list, possibly empty, so that village is
                    // written again by toSave even when it has no rewards.
                    _questReards = new List<Quest>();

                    foreach (JSONNode node in arr)
                    {
                        var q       = new Quest();
                        q.level     = node["level"].AsInt;
                        q.monType   = node["monsterId"];
                        _questReards.Add(q);
                    }
                }
            }
        }

        public override JSONNode toSave()
        {
            if (_questReards == null)
                return null;

            var save = new JSONClass();

            var questsSave          = new JSONArray();
            foreach (var q in _questReards)
            {
                var questSave           = new JSONClass();
                questSave["level"]      = new JSONData(q.level);
                questSave["monsterId"]  = q.monType;
                questsSave.Add(questSave);
            }
            save["rewardMonsterIds"] = questsSave;

            return save;
        }

        public void addQuestReward(int level, string monType)
        {
            // Adds a reward only when the list is missing or empty. Once the list holds a reward,
            // later calls change nothing.
            if (_questReards == null)
                _questReards = new List<Quest>();
            else if (_questReards.Any())
                return;

            var q = new Quest();
            q.level = level;
            q.monType = monType;
            _questReards.Add(q);
        }
    }
}
