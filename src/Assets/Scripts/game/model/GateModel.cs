/*
 * Describes a gate tile's destination: the target map name from the map property and the target
 * grid from the pos property. It keeps no save state.
 */
using UnityEngine;
using BBGamelib;

namespace game.model
{
    public class GateModel : PlacementModel
    {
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

        public GateModel(CCTMXMap map, CCTMXTile tile)
            : base(map, tile)
        {
            _toMap = tile.getProperty("map");

            this._toGrid = Grid.NULL_GRID;
            string toPos = tile.getProperty("pos");
            if (!string.IsNullOrEmpty(toPos))
            {
                // The pos text is wrapped in braces before parsing, then x is rounded to the
                // column and y to the row, so "3,7" gives col 3, row 7. Without pos the target
                // stays Grid.NULL_GRID.
                var pos = ccUtils.PointFromString(string.Format("{{{0}}}", toPos));
                this._toGrid = new Grid(0, 0);
                this._toGrid.col = Mathf.RoundToInt(pos.x);
                this._toGrid.row = Mathf.RoundToInt(pos.y);
            }
        }
    }
}
