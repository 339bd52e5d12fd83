using UnityEngine;
using BBGamelib;

namespace game.map {
    public class FireLayer : CloudLayer {
        public FireLayer(int rows, int cols) : base(rows, cols) {
            nameInHierarchy = "Fire";

            // the lava tile is laid on the map grid, as MiniMapScene lays "sea.png" for the fire theme
            _tSize = MapUtils.TileSize;
        }

        /// <summary>
        /// Every tile is a new "sea.png" sprite laid at the map tile size set in the constructor.
        /// </summary>
        protected override CCNode createTile() {
            var fireImg = new CCSprite("sea.png");
            return fireImg;
        }
    }
}
