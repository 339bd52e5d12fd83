/*
 * Builds a monster camp from a map tile. Its level comes from the tile image name, and its allowed
 * monsters come from the comma-separated monIDs property. A saved monster and count are restored
 * from mapSave["camps"] under the base class's row-col save id, but only when that monster is
 * still in the allowed list. toSave writes a record only once a monster is assigned.
 */
using UnityEngine;
using System;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class CampModel : PlacementModel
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

        private string _monsterId;
        public string monsterId
        {
            get { return _monsterId; }
            set { _monsterId = value; }
        }

        private int _count;
        public int count
        {
            get { return _count; }
            set { _count = value; }
        }

        public CampModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // Strips "big-0" and ".png" from the image name and adds nine levels per hero
            // revolution, so "big-03.png" at revolution 2 gives 3 + 18 = 21. byte.Parse throws if
            // anything other than a number is left in the name.
            _level = (byte)(byte.Parse(tile.file.Replace("big-0", string.Empty).Replace(".png", string.Empty)) + DataManager.Instance.hero.revolution * 9);

            _monsterIds = null;
            string monStr = tile.getProperty("monIDs");
            if(!string.IsNullOrEmpty(monStr))
                _monsterIds = monStr.Split(',');

            _monsterId = null;
            // A count of -1 goes with a null monster id and means nothing is stored.
            _count = -1;

            if (mapSave != null)
            {
                var camps = mapSave["camps"];
                var camp = camps[_saveId];
                if (camp != null)
                {
                    _monsterId = camp["monster"];
                    _count = camp["count"].AsInt;

                    if (_monsterIds != null)
                    {
                        var ok = true;
                        for(int i = 0; i < _monsterIds.Length; ++i)
                        {
                            var monId = _monsterIds[i];
                            if (monId == _monsterId)
                            {
                                ok = false;
                                break;
                            }
                        }

                        // A saved monster that is not in monIDs is dropped together with its
                        // count. When the tile has no monIDs, the saved values are kept as they
                        // are.
                        if (ok)
                        {
                            _monsterId = null;
                            _count = -1;
                        }
                    }
                }
            }
        }

        public override JSONNode toSave()
        {
            if (_monsterId == null)
                return null;

            var save = new JSONClass();
            save["monster"] = _monsterId;
            save["count"] = new JSONData(_count);
            return save;
        }
    }
}
