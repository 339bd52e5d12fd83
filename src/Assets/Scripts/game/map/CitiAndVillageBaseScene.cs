/*
 * Base layer for the town screens. Its constructor draws the background, the gold count, an exit
 * button and, near water, a boat to buy; subclasses supply the positions, the background image and
 * buildScene. Buying a boat adds a BoatModel to the shared MapModel, saves map and hero, and
 * rebuilds the screen through buildScene. Exit saves, drops the town flash cache and returns to
 * the map. Pending changes are tracked by two dirty flags that saveIfDirty clears.
 */
using BBGamelib;
using game.model;
using UnityEngine;
using System;

namespace game.map {
    // the town screens (village and city): background, money, exit back to the map and a boat for sale
    public abstract class CitiAndVillageBaseScene : CCLayerRGBA {
        protected const string FONT = "fonts/DTLNobelT-Bold.otf";

        // a boat is moored by the town when it floats within 4 tiles of it
        const int BOAT_RADIUS = 4;

        /// <summary>
        /// The map shown outside; bought boats are added to its boats list and saved with it.
        /// </summary>
        protected MapModel _map;
        /// <summary>
        /// The town's pixel position on the map; boat distances are measured from it.
        /// </summary>
        protected Vector2 _mapPosition;
        protected bool _isMapDirty;
        protected bool _isHeroDirty;
        protected CCLabelTTF _moneyLabel;

        /// <summary>
        /// Centre of the tile window searched for water.
        /// </summary>
        Grid _grid;
        int _boatPrice;

        /// <summary>
        /// The add* steps run inside this base constructor, before the subclass constructor body.
        /// So the abstract overrides they call must not rely on subclass fields, and the fields
        /// above must be set first.
        /// </summary>
        protected CitiAndVillageBaseScene(MapModel map, Grid grid, int boatPrice, Vector2 position) {
            _map = map;
            _grid = grid;
            _boatPrice = boatPrice;
            _mapPosition = position;
            _isMapDirty = false;
            _isHeroDirty = false;

            cascadeColorEnabled = true;

            addBg();
            addMoney();
            addExit();
            addBoat();
        }

        protected abstract Vector2 getExitPosition();

        protected abstract Vector2 getBoatPosition();

        protected abstract Vector2 getBuyBoatPosition();

        protected abstract string getBgName();

        protected abstract CCScene buildScene();

        void addBg() {
            var winSize = CCDirector.sharedDirector.winSize;

            var bg = new CCSprite(getBgName());
            // x and y scale separately to fill the window, so the image's aspect ratio is not
            // kept.
            bg.scaleX = winSize.x / bg.contentSize.x;
            bg.scaleY = winSize.y / bg.contentSize.y;
            bg.position = winSize * 0.5f;
            addChild(bg, -1);
        }

        void addMoney() {
            var winSize = CCDirector.sharedDirector.winSize;

            var titleLabel = new CCLabelTTF("GOLD:", FONT, 24);
            titleLabel.anchorPoint = new Vector2(1, 0.5f);
            titleLabel.position = new Vector2(winSize.x - 160, winSize.y - 40);
            addChild(titleLabel, 10);

            // Shows the gold at build time only; after a purchase the screen is rebuilt, which
            // refreshes it.
            _moneyLabel = new CCLabelTTF(DataManager.Instance.hero.money.ToString(), FONT, 24);
            _moneyLabel.anchorPoint = new Vector2(0, 0.5f);
            _moneyLabel.position = new Vector2(winSize.x - 150, winSize.y - 40);
            addChild(_moneyLabel, 10);
        }

        void addExit() {
            var exit = Flash.GetMovie(Flash.UI_BLUE, "exit");
            exit.play();
            exit.view.position = getExitPosition();
            addChild(exit.view, 10);

            var exitLabel = new CCLabelTTF("EXIT", FONT, 20);
            exitLabel.position = exit.bounds.center;
            exit.view.addChild(exitLabel, 100);

            // Touches count only inside the movie's bounds, at priority 600.
            var touch = BBUIOneShotEndTouch.AddTouchEndToNode(exit.view, onExitTouched, 600);
            touch.touchBounds = exit.bounds;
        }

        void addBoat() {
            Vector2 boatPosition;
            // An already moored boat is shown even when no water tile qualifies.
            bool hasBoat = findMooredBoat() != null;
            bool hasWater = findBoatPosition(out boatPosition);
            if (!hasBoat && !hasWater) {
                // no water near this town: no boat to sell
                return;
            }

            var boat = Flash.GetMovie(Flash.TOWN_AND_CITY, "chuan");
            boat.gotoAndStop(0);
            boat.view.position = getBoatPosition();
            addChild(boat.view, 10);

            var buy = Flash.GetMovie(Flash.TOWN_AND_CITY, "btn");
            buy.gotoAndStop(0);
            buy.view.position = getBuyBoatPosition();
            addChild(buy.view, 10);

            // No touch is attached in this case, so the ready button does nothing.
            if (hasBoat) {
                var readyLabel = new CCLabelTTF("BOAT READY", FONT, 18);
                readyLabel.position = buy.bounds.center;
                buy.view.addChild(readyLabel, 100);
                return;
            }

            var buyLabel = new CCLabelTTF("BUY BOAT", FONT, 18);
            buyLabel.position = buy.bounds.center;
            buy.view.addChild(buyLabel, 100);

            var priceLabel = new CCLabelTTF(String.Format("${0}", _boatPrice), FONT, 18);
            priceLabel.anchorPoint = new Vector2(0, 0.5f);
            priceLabel.position = new Vector2(buy.bounds.xMax + 10, buy.bounds.center.y);
            buy.view.addChild(priceLabel, 100);

            var touch = BBUITouch.AddTouchEndToNode(buy.view, onBuyBoatTouched);
            touch.touchPriority = 600;
            touch.touchBounds = buy.bounds;
        }

        void onBuyBoatTouched() {
            var hero = DataManager.Instance.hero;
            // The gold check comes first; lacking gold plays the plain button sound with a red
            // tip.
            if (hero.money < _boatPrice) {
                PPSound.SoundBtn();
                showTip("NOT ENOUGH GOLD");
                return;
            }

            Vector2 boatPosition;
            // If a boat is already moored or no water is found, the tap ends here and no gold is
            // taken.
            if (findMooredBoat() != null || !findBoatPosition(out boatPosition)) {
                return;
            }

            PPSound.SoundBuy();
            hero.money -= _boatPrice;

            var boat = new BoatModel();
            boat.position = boatPosition;
            // Set when the boat lies right of the town: town x 500 and boat x 650 give true.
            boat.flipX = boatPosition.x > _mapPosition.x;
            _map.boats.Add(boat);

            // a purchase is kept at once, then the screen is built again with the boat moored
            _isHeroDirty = true;
            _isMapDirty = true;
            // Saved before rebuilding. The new screen gets the same _map, now holding the boat, so
            // findMooredBoat finds it and shows BOAT READY.
            saveIfDirty();
            CCDirector.sharedDirector.replaceScene(buildScene());
        }

        void onExitTouched() {
            PPSound.SoundBtn();
            // exit runs only after the curtain has fully closed.
            PPTransaction.StartTransaction(exit);
        }

        void exit() {
            saveIfDirty();
            Flash.RemoveFlashCache(Flash.TOWN_AND_CITY);

            // the hero stands where he entered the town (Village.gotoVillage, City.onHeroEnter)
            CCDirector.sharedDirector.replaceScene(MapMain.Scene(_map, true, true, false));
        }

        /// <summary>
        /// Each flag is cleared after its save, so a second call saves nothing again.
        /// </summary>
        protected void saveIfDirty() {
            if (_isMapDirty) {
                DataManager.Instance.saveMap(_map);
                _isMapDirty = false;
            }
            if (_isHeroDirty) {
                DataManager.Instance.saveHero(DataManager.Instance.hero);
                _isHeroDirty = false;
            }
        }

        void showTip(string text) {
            var tip = new CCLabelTTF(text, FONT, 24);
            tip.color = Color.red;
            tip.position = CCDirector.sharedDirector.winSize * 0.5f;
            addChild(tip, 1000);
            // The tip stays for 1.5 s, fades for 0.3 s, then removes itself.
            tip.runAction(CCSequence.Actions(new CCDelayTime(1.5f), new CCFadeOut(0.3f), new CCRemove()));
        }

        BoatModel findMooredBoat() {
            // 4 tiles × 100 = 400 px. The first boat in list order within range is returned.
            float radius = MapUtils.TileSize.x * BOAT_RADIUS;
            foreach (BoatModel boat in _map.boats) {
                if (FloatUtils.ES(Vector2.Distance(boat.position, _mapPosition), radius)) {
                    return boat;
                }
            }
            return null;
        }

        // the centre of the water tile nearest to the town that the hero can reach from the shore
        bool findBoatPosition(out Vector2 boatPosition) {
            boatPosition = Vector2.zero;
            bool found = false;
            float radius = MapUtils.TileSize.x * BOAT_RADIUS;
            float minDistance = float.MaxValue;

            // The 9×9 window is clamped to the map. Grid row 2 on a 20-row map scans rows 0 to 6.
            int minRow = Math.Max(_grid.row - BOAT_RADIUS, 0);
            int maxRow = Math.Min(_grid.row + BOAT_RADIUS, _map.rows - 1);
            int minCol = Math.Max(_grid.col - BOAT_RADIUS, 0);
            int maxCol = Math.Min(_grid.col + BOAT_RADIUS, _map.cols - 1);
            for (int row = minRow; row <= maxRow; ++row) {
                for (int col = minCol; col <= maxCol; ++col) {
                    // Candidates are only tiles whose flag is 0 and that touch open land.
                    if (_map.terrianFlags[row][col] != 0 || !isNextToLand(row, col)) {
                        continue;
                    }

                    // Tile centre: row 3, col 5 gives (550, 350).
                    Vector2 pos = MapUtils.GridToPixels(row, col) + MapUtils.TileSize * 0.5f;
                    float distance = Vector2.Distance(pos, _mapPosition);
                    // The window is square but the test is a circle. Corner tiles about 566 px
                    // away fail. Strict Small keeps the first of equal distances in
                    // row-then-column order.
                    if (FloatUtils.ES(distance, radius) && FloatUtils.Small(distance, minDistance)) {
                        minDistance = distance;
                        boatPosition = pos;
                        found = true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Only the four side neighbours count; diagonals do not.
        /// </summary>
        bool isNextToLand(int row, int col) {
            return isOpenLand(row - 1, col) || isOpenLand(row + 1, col)
                || isOpenLand(row, col - 1) || isOpenLand(row, col + 1);
        }

        // 1 = land without trees (MapModel's terrianFlags)
        bool isOpenLand(int row, int col) {
            // Cells off the map count as not open land.
            if (row < 0 || row >= _map.rows || col < 0 || col >= _map.cols) {
                return false;
            }
            return _map.terrianFlags[row][col] == 1;
        }
    }
}
