/*
 * Places a portal that moves the hero to another map. Entering plays a short walk-in and fade on
 * the hero. After 0.6 s a transaction saves the hero with the target map, saves the current map,
 * unloads this map's resources and opens the target map at the gate's target grid.
 */
using BBGamelib;
using game.battle;
using game.model;

namespace game.map
{
    public class Gate : MoviePlacement
    {
        private MapModel _map = null;
        private GateModel _model = null;

        public Gate(GateModel model, MapModel map)
        {
            _map = map;
            _model = model;
            _position = MapUtils.GridToPixels(_model.grid) + MapUtils.TileSize * 0.5f;
            _movie = null;

            UnityEngine.Vector2 tileSize = MapUtils.GridToPixels(1, 1);
            _viewBounds = new UnityEngine.Rect(-tileSize.x / 2.0f, -tileSize.y / 2.0f, tileSize.x, tileSize.y);
            _touchBounds = new UnityEngine.Rect(0, 0, 0, 0);
            _colliderBounds = new UnityEngine.Rect(0, 0, 0, 0);
            _enterBounds = new UnityEngine.Rect(-tileSize.x * 0.4f, -tileSize.y * 0.4f, tileSize.x * 0.8f, tileSize.y * 0.6f);
        }

        protected override CCNode createViewCache()
        {
            // Target ids that start and end with "0" use the up hole; all others use the down one.
            if (_model.toMap.StartsWith("0") && _model.toMap.EndsWith("0"))
            {
                _movie = Flash.GetMovie(Flash.BUILDING, "didong_up");
            }
            else
            {
                _movie = Flash.GetMovie(Flash.BUILDING, "didong_down");
            }

            _movie.view.position = _position;
            _movie.loop = true;
            _movie.play();

            _viewBounds = _movie.bounds;
            _touchBounds = _viewBounds;
            _colliderBounds = _viewBounds;
            // The collider spans from 100 below the position to half a tile above it.
            _colliderBounds.yMax = MapUtils.TileSize.y / 2.0f;
            _colliderBounds.yMin = -100;

            return _movie.view;
        }

        public override void onHeroEnter(HeroLogic hero)
        {
			PPSound.Sound("fade");
            hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingGate;

            // The hero slides to 10 pixels below the gate centre and is drawn above the gate.
            UnityEngine.Vector2 p = _position - new UnityEngine.Vector2(0, 10);

            hero.view.zOrder = _movie.view.zOrder + 1;
            // Both actions run together: the scene switch starts at 0.6 s, the move lasts 0.3 s,
            // and the fade runs from 0.2 s to 0.8 s.
            hero.view.runAction(CCSequence.Actions(new CCDelayTime(0.6f), new CCCallFunc(this, gotoMapWithTran)));
            hero.view.runAction(CCSpawn.Actions(new CCMoveTo(0.3f, p), CCSequence.Actions(new CCDelayTime(0.2f), new CCFadeOut(0.6f))));
        }

        private void gotoMapWithTran()
        {
            PPTransaction.StartTransaction(gotoMap);
        }

        private void gotoMap()
        {
            NSNotificationCenter.defaultCenter.postNotification(MapMain.EVENT_SCENE_TO_EXIT, this, null);

            HeroModel hero = DataManager.Instance.hero;
            hero.currentMap = _model.toMap;
            // The position is cleared, and the new scene is built from the target grid instead.
            hero.currentPosition = UnityEngine.Vector2.zero;
            DataManager.Instance.saveHero(hero);

            DataManager.Instance.saveMap(_map);

            // Hero and map are both saved before this map's resources are unloaded and the new
            // scene is presented.
            ResourcesManager.UnloadMapResourcesToPortal(_map.theme);

            CCDirector.sharedDirector.presentScene(MapMain.SceneWithRowGrid(_model.toGrid, true));
        }
    }
}
