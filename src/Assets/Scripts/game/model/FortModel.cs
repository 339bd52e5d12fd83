/*
 * Reads a fort tile's id property into cityId; the fort keeps no saved state, so the base toSave
 * returns null.
 */
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class FortModel : PlacementModel
    {
        public string cityId;

        public FortModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            cityId = tile.getProperty("id");
        }
    }
}
