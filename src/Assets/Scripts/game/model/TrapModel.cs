/*
 * Describes a trap tile with a destination map, a destination grid and a visited flag. The
 * destination comes from the tile's map and pos properties, and the visited flag comes from
 * mapSave["traps"] under the row-col save id. toSave writes a record only once the trap is
 * visited.
 */
using UnityEngine;
using BBGamelib;
using SimpleJSON;

namespace game.model
{
    public class TrapModel : PlacementModel
    {
        private bool _isVisited;
        public bool isVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        private string _toMap;
        public string toMap
        {
            get { return _toMap; }
        }

        private Grid _toGrid;
        public Grid toGrid
        {
            get { return _toGrid; }
        }

        public TrapModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            _toMap = tile.getProperty("map");

            this._toGrid      = Grid.NULL_GRID;
            string toPos    = tile.getProperty("pos");
            // Only a null pos skips parsing, so an empty pos still goes to PointFromString as
            // "{}". Otherwise "2,5" becomes col 2, row 5 after rounding.
            if (toPos != null)
            {
                var pos = ccUtils.PointFromString(string.Format("{{{0}}}",toPos));
                this._toGrid          = new Grid(0, 0);
                this._toGrid.col      = Mathf.RoundToInt(pos.x);
                this._toGrid.row      = Mathf.RoundToInt(pos.y);
            }

            // Stays false when there is no save or no entry for this trap.
            _isVisited = false;
            if (mapSave != null)
            {
                var traps = mapSave["traps"];
                var trap = traps[_saveId];
                if (trap != null)
                {
                    _isVisited = trap["visited"].AsBool;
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
