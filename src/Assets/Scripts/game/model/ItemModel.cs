/*
 * Represents an item placement whose type id and visited flag come from mapSave["items"]. Its save
 * key is the tile's id property, not the row-col string. The asset property looks up the item's
 * definition in DataManager's "items" table by type id on first use. toSave returns null while no
 * type id is set.
 */
using BBGamelib;
using UnityEngine;
using SimpleJSON;

namespace game.model
{
    public class ItemModel : PlacementModel
    {
        private JSONNode _asset;
        public JSONNode asset
        {
            get
            {
                // The asset is cached after the first lookup that returns non-null. A null result
                // is looked up again on the next read, and a later change of typeId does not
                // refresh an asset that is already cached.
                if (_asset == null)
                    _asset = DataManager.Instance.asset["items"][_typeId];
                return _asset;
            }
        }

        private string _typeId;
        public string typeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }

        private bool _isVisited;
        public bool isVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        public ItemModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // Replaces the row-col key unconditionally, so the tile's id property is the only key
            // used to look up this item's save entry.
            _saveId = tile.getProperty("id");

            _isVisited = false;
            if (mapSave != null)
            {
                var items = mapSave["items"];
                if (items != null)
                {
                    var item = items[_saveId];
                    if (item != null)
                    {
                        _typeId = item["typeId"];
                        _isVisited = item["visited"].AsBool;
                    }
                }
            }
        }

        public override JSONNode toSave()
        {
            if (_typeId == null)
                return null;

            var save        = new JSONClass();
            save["typeId"]      = _typeId;
            save["visited"]     = new JSONData(_isVisited);
            return save;
        }
    }
}
