/*
 * Covers the view with a screen-sized grid of cloud sprites. The grid is built on the first
 * showView call and moved to the window's position on every call, so the same sprites follow the
 * visible area.
 */
using UnityEngine;
using BBGamelib;

namespace game.map {
    public class CloudLayer : MapLayer {
        public CloudLayer(int rows, int cols) {
            nameInHierarchy = "Cloud";
            
            contentSize = MapUtils.GridToPixels(rows, cols);

            _tSize = new Vector2(200f, 200f);
        }

        CCNode _view;
        protected Vector2 _tSize;

        public override void showView(Rect window) {
            if (_view == null) {
                _view = new CCNode();
                addChild(_view);

                var winSize = CCDirector.sharedDirector.winSize;

                // Rounds up so the grid covers the whole window; a 960 by 640 window gives 4 rows
                // of 5 tiles.
                int rows = Mathf.CeilToInt(winSize.y / _tSize.y);
                int cols = Mathf.CeilToInt(winSize.x / _tSize.x);
                for (int i = 0; i < rows; ++i) {
                    for (int j = 0; j < cols; ++j) {
                        var cloudImg = createTile();
                        cloudImg.position = new Vector2(j * _tSize.x, i * _tSize.y) + _tSize * 0.5f;
                        cloudImg.scale *= 1.02f;
                        _view.addChild(cloudImg);
                    }
                }
            }
            _view.position = window.position;
        }

        /// <summary>
        /// Subclasses can override this to supply a different node for each tile.
        /// </summary>
        protected virtual CCNode createTile() {
            var cloudImg = new CCSprite("cloud00x.png");
            return cloudImg;
        } 
    }
}
