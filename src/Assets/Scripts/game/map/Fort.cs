/*
 * Places a fort building on the map whose movie shows open or closed depending on whether its
 * linked city still has an enemy. The state is decided only when the view is created, by finding a
 * city whose saveId equals the fort's cityId. isBlocked exposes the result.
 */
using BBGamelib;
using game.battle;
using game.model;

namespace game.map
{
    public class Fort : MoviePlacement
    {
        private MapModel _map = null;
        private FortModel _model = null;
        private bool _isBlocked;

        public bool isBlocked
        {
            get { return _isBlocked; }
        }

        public Fort(FortModel model, MapModel map): base()
        {
            _map = map;
            _model = model;
            // Offsets the grid origin by a full tile in x and 0.7 of a tile in y.
            _position = MapUtils.GridToPixels(_model.grid) + new UnityEngine.Vector2(MapUtils.TileSize.x, MapUtils.TileSize.y * 0.7f);
            _movie = null;

            UnityEngine.Vector2 tileSize = MapUtils.GridToPixels(1, 3);
            _viewBounds = new UnityEngine.Rect(-tileSize.x / 2.0f, -tileSize.y / 2.0f, tileSize.x, tileSize.y * 3);
            _touchBounds = new UnityEngine.Rect(0, 0, 0, 0);
            _colliderBounds = new UnityEngine.Rect(0, 0, 0, 0);

            UnityEngine.Vector2 a = MapUtils.TileSize;
            // The enter area is one tile wide and 0.4 of a tile high, centred on the position.
            _enterBounds = new UnityEngine.Rect(-a.x * 0.5f, -a.y * 0.2f, a.x * 1.0f, a.y * 0.4f);
        }

        protected override CCNode createViewCache()
        {
            _movie = Flash.GetMovie(Flash.BUILDING, "yaosai");
            _movie.view.position = _position;

            // When the fort has enemy, blocked it.

            bool hasEnemy = false;
            int i, l;

            // Stops at the first matching city that has an enemy. With no such city the fort stays
            // open.
            for (i = 0, l = _map.cities.Count; i < l; i++)
            {
                CityModel c = _map.cities[i];

                if (c.saveId == _model.cityId)
                {
                    if (c.hasEnemy)
                    {
                        hasEnemy = true;
                        break;
                    }
                }
            }

            if (hasEnemy)
            {
                _isBlocked = true;
                _movie.gotoAndStop("close");
            }
            else
            {
                _isBlocked = false;
                _movie.gotoAndStop("open");
            }

            _viewBounds = _movie.bounds;
            _touchBounds = _viewBounds;
            _colliderBounds = _viewBounds;
            // The collider keeps the movie's width but runs from 40 below the position to three
            // tiles above it.
            _colliderBounds.yMax = MapUtils.TileSize.y * 3;
            _colliderBounds.yMin = -40;

            return _movie.view;
        }

        protected override void resetViewCahce()
        {
            // Reusing a cached view does not recheck the city, so the open or closed frame stays
            // as first set.
            _movie.view.visible = true;
        }
    }
}
