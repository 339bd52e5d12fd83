/*
 * Tracks whether a chest tile has been visited, reading the flag from mapSave["chests"] under the
 * tile's row-col save id. toSave returns null for unvisited chests, so only visited ones produce a
 * record.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class ChestModel : PlacementModel
    {
        private bool _isVisited;
        public bool isVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        public ChestModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // Stays unvisited when there is no save or no entry for this tile.
            _isVisited = false;
            if (mapSave != null)
            {
                var chests = mapSave["chests"];
                var chest = chests[_saveId];
                if (chest != null)
                {
                    _isVisited = chest["visited"].AsBool;
                }
            }
        }

        public override JSONNode toSave()
        {
            if (!_isVisited)
                return null;

            var save = new JSONClass();
            save["visited"] = new JSONData(_isVisited);
            return save;
        }
    }
}
