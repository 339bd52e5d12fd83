/*
 * Base class for map placements. It turns a tile position into a grid cell and a row-col save key,
 * which subclasses use to find their entry in mapSave before overriding toSave.
 */
using UnityEngine;
using BBGamelib;
using SimpleJSON;

namespace game.model
{
    public class PlacementModel
    {
        protected string _saveId;
        public string saveId
        {
            get { return _saveId; }
        }

        protected Grid _grid;
        public Grid grid
        {
            get { return _grid; }
        }

        public PlacementModel(CCTMXMap map, CCTMXTile tile)
        {
            // Flips the row axis, so in a 20-row map tile row 0 becomes grid row 19, giving save
            // id "19-3" for column 3.
            int r           = map.rows - tile.row - 1;
            int c           = tile.col;
            this._grid       = new Grid(r, c);
            this._saveId    = this._grid.row + "-" + this._grid.col;
        }

        public virtual JSONNode toSave()
        {
            return null;
        }
    }
}
