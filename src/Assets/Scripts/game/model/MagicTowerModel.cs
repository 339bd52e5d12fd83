/*
 * Tracks whether a magic tower tile has been visited, restoring the flag from
 * mapSave["magicTowers"] under the tile's row-col save id. toSave returns null until the tower is
 * visited, so unvisited towers add nothing to the save.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class MagicTowerModel : PlacementModel
    {
        private bool _isVisited;
        public bool isVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        public MagicTowerModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // Stays false when there is no save or no entry for this tower.
            _isVisited = false;

            if (mapSave != null)
            {
                var magicTowers = mapSave["magicTowers"];
                var tower = magicTowers[_saveId];
                if (tower != null)
                {
                    _isVisited = tower["visited"].AsBool;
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
