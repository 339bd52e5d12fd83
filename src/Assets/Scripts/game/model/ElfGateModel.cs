/*
 * Tracks whether an elf gate tile has been visited, restoring the flag from mapSave["elfGates"]
 * under the tile's row-col save id. toSave returns null until the gate is visited, so unvisited
 * gates add nothing to the save.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class ElfGateModel : PlacementModel
    {
        private bool _isVisited;
        public bool isVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        public ElfGateModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // Stays false when there is no save or no entry for this gate.
            _isVisited = false;
            if (mapSave != null)
            {
                var elfGates = mapSave["elfGates"];
                var gate = elfGates[_saveId];
                if (gate != null)
                {
                    _isVisited = gate["visited"].AsBool;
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
