/*
 * Tracks whether a scroll tile has been visited, restoring the flag from mapSave["scrolls"] under
 * the row-col save id when that section exists. Unlike the other visited-flag models here, toSave
 * always writes a record, so unvisited scrolls are saved with visited set to false.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class ScrollModel : PlacementModel
    {
        private bool _isVisited;
        public bool isVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        public ScrollModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            _isVisited = false;

            if (mapSave != null)
            {
                var scrolls = mapSave["scrolls"];
                if (scrolls != null)
                {
                    var scroll = scrolls[_saveId];
                    if (scroll != null)
                    {
                        _isVisited = scroll["visited"].AsBool;
                    }
                }
            }
        }

        public override JSONNode toSave()
        {
            var save = new JSONClass();
            save["visited"] = new JSONData(_isVisited);
            return save;
        }
    }
}
