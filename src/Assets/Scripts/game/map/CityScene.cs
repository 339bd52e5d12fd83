/*
 * Builds the friendly-city screen on the town base. It may switch the music to "city", adds a
 * description and a DEFEND button that closes a curtain and opens the DEF mini-game with this
 * city's map, model and position. It places the exit and boat controls, and Scene wraps the layer
 * in a CCScene that fades in.
 */
using BBGamelib;
using game.model;
using UnityEngine;

namespace game.map {
    // the screen of a friendly city: buy a boat, or defend the city in the DEF mini-game
    public class CityScene : CitiAndVillageBaseScene {
        CityModel _model;
        public CityScene(MapModel map
            , CityModel model
            , Vector2 cityPosition
            , bool resetBgm) : base(map, model.grid, model.boatPrice, cityPosition) {
            // buildScene passes false, so the rebuild after a boat purchase skips this call.
            if (resetBgm) {
                PPSound.BGM("city");
            }

            // Assigned only after the base constructor has run its add* steps, so the overrides
            // called there cannot use it.
            _model = model;

            var winSize = CCDirector.sharedDirector.winSize;

            var descLabel = new CCLabelTTF("Monsters are marching on the city. Hold the gate and earn gold!", FONT, 20);
            descLabel.position = new Vector2(winSize.x * 0.5f, 170);
            addChild(descLabel, 10);

            var defend = Flash.GetMovie(Flash.TOWN_AND_CITY, "btn");
            // Frame 1 of the same button movie; the buy button uses frame 0.
            defend.gotoAndStop(1);
            defend.view.position = new Vector2(winSize.x * 0.5f, 80);
            addChild(defend.view, 10);

            var defendLabel = new CCLabelTTF("DEFEND", FONT, 18);
            defendLabel.position = defend.bounds.center;
            defend.view.addChild(defendLabel, 100);

            var touch = BBUIOneShotEndTouch.AddTouchEndToNode(defend.view, onDefendTouched, 600);
            touch.touchBounds = defend.bounds;
        }

        private void onDefendTouched() {
            PPSound.SoundBtn();
            PPTransaction.StartTransaction(gotoDefender);
        }

        // DEFMain.gotoCity comes back here with the same arguments
        private void gotoDefender() {
            // Pending map or hero changes are stored before leaving.
            saveIfDirty();
            CCScene scene = game.minigame.DEFMain.Scene(_map.theme, _map, _model, _mapPosition);
            CCDirector.sharedDirector.replaceScene(scene);
        }

        protected override Vector2 getExitPosition() {
            return new Vector2(CCDirector.sharedDirector.winSize.x - 133, 80);
        }

        protected override Vector2 getBoatPosition() {
            return new Vector2(120,170);
        }

        protected override Vector2 getBuyBoatPosition() {
            return new Vector2(120,80);
        }

        protected override string getBgName() {
            return "images/bg-city.png";
        }

        protected override CCScene buildScene() {
            return CityScene.Scene(_map, _model, _mapPosition, false);
        }

        public static CCScene Scene(MapModel map, CityModel model, Vector2 cityPosition, bool resetBgm=true) {
            var layer = new CityScene(map, model, cityPosition, resetBgm);

            var scene = new CCScene();
            scene.addChild(layer);
            scene.nameInHierarchy = "scene";

            // The new scene starts under an opaque curtain that fades out over 0.4 s.
            PPTransaction.EndTransaction(scene);
            return scene;
        }
    }
}
