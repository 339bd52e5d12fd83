/*
 * Holds the boat's map position and horizontal flip, and converts them to and from a JSON save
 * record. The save constructor and toSave are a matched pair over the keys "position" and "flipX",
 * and the position is stored as a string through ccUtils.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class BoatModel
    {
        public BoatModel()
        {

        }

        public BoatModel(JSONNode save)
        {
            _position   = ccUtils.PointFromString(save["position"]);
            _flipX      = save["flipX"].AsBool;
        }

        private Vector2 _position;
        public Vector2 position
        {
            get { return _position; }
            set { _position = value; }
        }

        private bool _flipX;
        public bool flipX
        {
            get { return _flipX; }
            set { _flipX = value; }
        }

        public JSONNode toSave()
        {
            var save                = new JSONClass();
            save["position"]        = ccUtils.PointToString(_position);
            save["flipX"]           = new JSONData(_flipX);
            return save;
        }
    }
}
