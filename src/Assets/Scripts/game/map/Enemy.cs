/*
 * Places a monster group on the map, either as a land creature or as a ship, builds its animated
 * view, and handles what happens when the hero touches it or walks into it. The army is built
 * lazily from the enemy model and the map type. The view, touch, collider, enter and alert areas
 * only get their real sizes once createViewCache has loaded the movie. On entry, a diplomacy roll
 * stored in _status picks an offer to join, a frightened group or a fight, and a fight saves hero
 * and map before switching to a land or sea battle scene. enhance doubles or halves the first
 * monster's count as the enhanced type changes, and it can revive a beaten enemy.
 */
using System;
using System.Linq;
using BBGamelib;
using game.battle;
using game.model;

namespace game.map
{
    /// <summary>
    /// Enemy on the map.
    /// </summary>
    public class Enemy : MoviePlacement
    {
        /// <summary>
        /// Outcome codes for the diplomacy roll kept in _status. UNSET means no roll has landed yet
        /// for this object.
        /// </summary>
        private const int ACCEPT = 1;
        private const int FEAR = 2;
        private const int NOPE = 0;
        private const int UNSET = -1;
        /// <summary>
        /// Sprite sheet loaded when the touch tip opens and removed again in onTipDialogClosed.
        /// </summary>
        private const string IMAGE = "images/ui_entity";

        private MapModel _map = null;
        private EnemyModel _model = null;
        private Army _army = null;
        private bool _isOnLand = false;
        /// <summary>
        /// Four times the enter area and centred the same way. Until the view exists it equals the
        /// constructor's enter area.
        /// </summary>
        private UnityEngine.Rect _alertBounds;
        /// <summary>
        /// True while the first monster's count is doubled by enhance, so a later call knows it may
        /// halve the count back.
        /// </summary>
        private bool _hasEnhanced = false;
        /// <summary>
        /// The constructor sets this to UNSET. Once a roll lands, the result is kept for the life
        /// of this object.
        /// </summary>
        private int _status = 0;

        public EnemyModel model
        {
            get { return _model; }
        }

        public UnityEngine.Rect alertBounds
        {
            get { return _alertBounds; }
        }

        public Army army
        {
            get
            {
                // Built on first use. destroyView clears it, so the next access rebuilds it from
                // the model with base counts.
                if (_army == null)
                {
                    _army = GetArmy(_model, _map.mapType);
                }

                return _army;
            }
        }

        /// <summary>
        /// Gets the army.
        /// </summary>
        /// <returns>The army.</returns>
        /// <param name="model">Model.</param>

        public static Army GetArmy(EnemyModel model, MapModel.kType mapType)
        {
            Army result = new Army();
            // Seeded from the same pixel point the constructor stores in _position. Level, monster
            // ids and map type come from the model; the remaining arguments are fixed.
            result.init(model.level, 3, Placement.GetSeed(GetPosition(model.grid)), model.mosnterIds, mapType, int.MaxValue, false);
            return result;
        }

        protected static UnityEngine.Vector2 GetPosition(Grid grid)
        {
            // Offsets the grid origin by half a tile in x and 0.3 of a tile in y, the same offset
            // the constructor uses.
            return MapUtils.GridToPixels(grid) + new UnityEngine.Vector2(MapUtils.TileSize.x / 2.0f, MapUtils.TileSize.y * 0.3f);
        }

        #region Constructor

        public Enemy(EnemyModel model, MapModel map)
        {
            _map = map;
            _model = model;
            _position = MapUtils.GridToPixels(model.grid) + new UnityEngine.Vector2(MapUtils.TileSize.x / 2.0f, MapUtils.TileSize.y * 0.3f);
            _movie = null;
            _army = null;
            _hasEnhanced = false;

            // Placeholder bounds of 2x2 tiles until createViewCache replaces them with the movie's
            // own. Touch and collider areas stay empty until then.
            UnityEngine.Vector2 tileSize = MapUtils.GridToPixels(2, 2);
            _viewBounds = new UnityEngine.Rect(-tileSize.x / 2.0f, -tileSize.y / 2.0f, tileSize.x, tileSize.y);
            _touchBounds = new UnityEngine.Rect(0, 0, 0, 0);
            _colliderBounds = new UnityEngine.Rect(0, 0, 0, 0);
            _enterBounds = new UnityEngine.Rect(-tileSize.x * 0.75f, -tileSize.y * 0.5f, tileSize.x * 1.5f, tileSize.y * 1.1f);

            _alertBounds = _enterBounds;
            // Any nonzero terrain flag under the enemy's cell counts as land. Otherwise the enemy
            // is drawn and fought as a ship.
            _isOnLand = map.terrianFlags[model.grid.row][model.grid.col] != 0;
            _status = UNSET;
        }

        #endregion

        protected override CCNode createViewCache()
        {
            // Beaten enemies get no view at all.
            if (_model.beaten)
            {
                return null;
            }

            if (_army == null)
            {
                _army = GetArmy(_model, _map.mapType);
            }

            // An army without monsters also gets no view, because the movie is chosen from the
            // first monster.
            if (_army.monsters.Any() == false)
            {
                return null;
            }

            MonsterModel m = _army.monsters[0];

            // Land enemies use the first monster's own movie. Ships use the theme's SHIP movie
            // held on frame 0, with its sp child set to frame 1; the Sky theme reaches that child
            // directly, other themes through tg.
            if (_isOnLand)
            {
                string flashName = m.asset["flash"].Value;
                _movie = Flash.GetMovie(Flash.MONSTERS, flashName);
            }
            else
            {
                _movie = Flash.GetMovie(_map.theme.boatFlashFile, "SHIP");
                _movie.gotoAndStop(0);

                if (_map.theme == Theme.Sky)
                {
                    _movie.getChildByInstanceName("sp").gotoAndStop(1);
                }
                else
                {
                    _movie.getChildByInstanceName("tg").getChildByInstanceName("sp").gotoAndStop(1);
                }
            }

            _movie.view.position = _position;
            _movie.loop = true;
            setWait();

            _viewBounds = _movie.bounds;
            _touchBounds = _viewBounds;
            _colliderBounds = _viewBounds;

            // The collider keeps the movie's width and its yMin but is cut to a quarter tile of
            // height, leaving only a thin strip at the bottom.
            UnityEngine.Vector2 c = _colliderBounds.size;
            c.y = MapUtils.TileSize.y / 4.0f;
            _colliderBounds.size = c;

            // Width is the movie width plus 120, never under 2.5 tiles, and height is 1.6 tiles.
            // With a 100-wide movie and 80-wide tiles this gives max(220, 200) = 220.
            float eX = UnityEngine.Mathf.Max(_viewBounds.size.x + 120, MapUtils.TileSize.x * 2.5f);
            float eY = MapUtils.TileSize.y * 1.6f;
            _enterBounds = new UnityEngine.Rect(-eX / 2.0f, -eY / 2.0f, eX, eY);

            // Scaling both size and position by 4 keeps the area centred: a rect at x -110 with
            // width 220 becomes x -440 with width 880.
            _alertBounds = _enterBounds;
            _alertBounds.size = _alertBounds.size * 4;
            _alertBounds.position = _alertBounds.position * 4;

            return _movie.view;
        }

        protected override void resetViewCahce()
        {
            // Runs when a cached view is reused. A beaten enemy is hidden rather than rebuilt; any
            // other enemy is shown and its idle animation restarts.
            if (_model.beaten)
            {
                _movie.view.visible = false;
            }
            else
            {
                _movie.view.visible = true;
                setWait();
            }
        }

        public override void destroyView()
        {
            // Dropping the army also drops any count doubled by enhance, so _hasEnhanced is
            // cleared with it to keep the two in step.
            base.destroyView();
            _army = null;
            _hasEnhanced = false;
        }

        private void setWait()
        {
            // A beaten land monster holds the last death frame; otherwise it loops its wait range.
            // Ships just play.
            if (_isOnLand)
            {
                if (_model.beaten)
                {
                    _movie.gotoAndStop("die_end");
                }
                else
                {
                    _movie.gotoAndPlay("wait_start", "wait_end");
                }
            }
            else
            {
                _movie.play();
            }
        }

        public override void onTouched(HeroLogic hero)
        {
            // No tip is shown in this visiting state or for a beaten enemy.
            if (hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingWeeken)
            {
                return;
            }

            if (_model.beaten)
            {
                return;
            }

            // Paired with the removal in onTipDialogClosed, so each open tip loads the sheet once
            // and each close releases it.
            CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);

            UnityEngine.Vector2 winSize = CCDirector.sharedDirector.winSize;

            // Create tip dialog.

            BBFlashMovie flash = Flash.GetMovie(Flash.UI_ENTITY, "dfxingxib");
            flash.gotoAndStop(0);

            // Get tip position.

            UnityEngine.Rect tipBounds = flash.bounds;
            // The tip's lower edge is placed on the top of the enemy's view. Both points are then
            // converted to world space so they can be compared against the screen size.
            UnityEngine.Vector2 tipPosition = new UnityEngine.Vector2(_position.x, _position.y + viewBounds.yMax - tipBounds.yMin);
            tipPosition = _movie.view.parent.convertToWorldSpace(tipPosition);
            UnityEngine.Vector2 enemyPosition = _movie.view.parent.convertToWorldSpace(_position);
            UnityEngine.Rect b = tipBounds;
            b.position = b.position + tipPosition;

            // If the tip runs past 100 below the screen top, it is pulled down under that line. If
            // that puts it below the enemy, it moves under the enemy instead, 20 lower. Otherwise
            // it is pushed sideways, to the enemy's right in the left half of the screen and to
            // its left in the right half. A tip dipping under 100 from the bottom is raised.
            if (b.yMax.Big(winSize.y - 100))
            {
                tipPosition.y = winSize.y - 100 - tipBounds.yMax;

                if (tipPosition.y.Small(enemyPosition.y))
                {
                    tipPosition.y = enemyPosition.y - tipBounds.yMax - 20;
                }
                else if (tipPosition.x.Small(winSize.x / 2.0f))
                {
                    tipPosition.x += _movie.bounds.xMax - tipBounds.xMin;
                }
                else
                {
                    tipPosition.x += _movie.bounds.xMin - tipBounds.xMax;
                }
            }
            else if (b.yMin.Small(100))
            {
                tipPosition.y = 100 - tipBounds.yMin;
            }

            b = tipBounds;
            b.position = b.position + tipPosition;

            // Then the tip is clamped horizontally so it stays within 0 and the screen width.
            if (b.xMin.Small(0))
            {
                tipPosition.x = -tipBounds.xMin;
            }
            else if (b.xMax.Big(winSize.x))
            {
                tipPosition.x = winSize.x - tipBounds.xMax;
            }

            flash.view.position = tipPosition;

            // Create tip dialog.

            CCNode container = new DialogLayerNoEvent(onTipDialogClosed);
            // onTipDialogClosed is handed to this layer, which releases what the tip loaded.
            container.addChild(flash.view);

            // Create monster icon

            int i = _army.monsters.Count;

            // One head per monster, placed on the tip slot named em01, em02 and so on (k = 0 gives
            // em01), with its count label 60 below and drawn above everything.
            for (int k = 0; k < i; k++)
            {
                MonsterModel monster = _army.monsters[k];

                BBFlashMovie head = Flash.GetMovie(Flash.UI_MAIN, "touxiang");
                head.gotoAndStop(monster.asset["flash"].Value);

                head.view.position = flash.getChildByInstanceName(string.Format("em{0:00}", k + 1)).view.position;
                flash.view.addChild(head.view, 1000);

                string num = SharedRules.GetMonsterNumDesc(monster.num);
                CCLabelTTF lblNum = new CCLabelTTF(num, "fonts/DTLNobelT-Bold.otf", 18.0f);
                flash.view.addChild(lblNum, Int32.MaxValue);
                lblNum.position = head.view.position + new UnityEngine.Vector2(0, -60);
            }

            // Notify scene to show the tip dialog.

            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(container, "dialog");
            // The scene shows the container in response to this notification; nothing here adds it
            // to the scene directly.
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, param);
        }

        private void onTipDialogClosed()
        {
            CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
            Flash.RemoveFlashCache(Flash.UI_ENTITY);
        }

        public override void onHeroEnter(HeroLogic hero)
        {
            if (_model.beaten)
            {
                return;
            }

            // Stops the hero and marks it as visiting this enemy.
            hero.wait();
            hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingEnemy;

            // The first monster stands for the whole group in the roll, the sounds and the attack
            // animation.
            MonsterModel monster = _army.monsters[0];
            int dip = SharedRules.GetDiplomacy(hero.model);

            bool isVillageClosed = false;

            // A village counts as close when its row is within 2 and its column runs from 2 left
            // to 3 right of the enemy. An enemy in column 10 matches villages in columns 8 to 13.
            for (int i = 0, l = _map.villages.Count; i < l; i++)
            {
                VillageModel village = _map.villages[i];
                int yDiff = Math.Abs(village.grid.row - _model.grid.row);
                int xDiff = village.grid.col - _model.grid.col;

                if (xDiff >= -2 && xDiff <= 3 && yDiff <= 2)
                {
                    isVillageClosed = true;
                    break;
                }
            }

            // Only rolls while UNSET. Once a try sets a result, later entries reuse it.
            if (_status == UNSET)
            {
                if (isVillageClosed == false)
                {
                    // Each of the dip - 1 tries hits on 4 of the 100 values Range returns (96 to
                    // 99), and the first hit decides. With dip 1 or less there are no tries. If no
                    // try hits, _status stays UNSET, this entry becomes a fight and the next entry
                    // rolls again.
                    for (int i = 0; i < dip - 1; i++)
                    {
                        if (UnityEngine.Random.Range(0, 100) > 95)
                        {
                            // Genreated ACCEPT or FEAR or NOPE.

                            if (SharedRules.IsCanAcceptMonster(hero.model, monster))
                            {
                                _status = ACCEPT;
                                break;
                            }
                            else if (SharedRules.GetHeroLeadership(hero.model) >= monster.asset["hp"].AsInt * monster.num)
                            {
                                _status = FEAR;
                                break;
                            }
                            else
                            {
                                _status = NOPE;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A nearby village always makes the group refuse.
                    _status = NOPE;
                }
            }

            if (_status == ACCEPT)
            {
                PPSound.Sound("enemy_accept");
                acceptHero(hero);
            }
            else if (_status == FEAR)
            {
				PPSound.Sound("enemy_accept");
                fearHero(hero);
            }
            else
            {
                PPSound.Sound("enemy_fight");

                // Hides the dialog.

                CCNode container = new CCNode();
                // The empty container goes out with isHoldTouch set to true while the attack
                // plays.
                NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(container, "dialog", true, "isHoldTouch");
                NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, param);

                if (_isOnLand)
                {
                    // Monsters with bullets use the fightB label and the B effect; others use
                    // fight and the plain effect. Both names are built from the flash name.
                    string name = monster.asset["flash"].Value;
                    string monsterLabel = "fight";
                    string effectId = name + "_il";
                    int bullet = monster.asset["bulletNum"].AsInt;

                    if (bullet > 0)
                    {
                        monsterLabel = "fightB";
                        effectId += "B";
                    }

                    // The attack plays once at 120 fps from the fight start frame, for as many
                    // frames as the effect needs to reach its hit frame. The callback then draws
                    // the enemy above the hero and starts the battle.
                    _movie.loop = false;

                    BBFlashMovie effect = Flash.GetMovie(Flash.BATTLE, effectId);
                    _movie.view.addChild(effect.view);

                    _movie.stop();
                    _movie.fps = 120.0f;

                    int si = _movie.getFrame(monsterLabel + "_start");
                    int ei = effect.getFrame("hit");

                    _movie.gotoAndPlay(si, si + ei, obj =>
                    {
                        _movie.view.zOrder = hero.view.zOrder + 1;

                        // Bring the enemy up to hit the hero.

                        onFightEvent();
                    });

                    // Move it a little forward.

                    UnityEngine.Vector2 p = hero.model.currentPosition;

                    // The target is half a tile from the hero toward the enemy, clamped so it
                    // never passes the enemy's own x. The hero's position is used unchanged when
                    // Big and Small both report no difference in x.
                    if (hero.model.currentPosition.x.Big(position.x))
                    {
                        p.x = p.x - MapUtils.TileSize.x / 2.0f;
                        p.x = UnityEngine.Mathf.Max(_position.x, p.x);
                    }
                    else if (hero.model.currentPosition.x.Small(position.x))
                    {
                        p.x = p.x + MapUtils.TileSize.x / 2.0f;
                        p.x = UnityEngine.Mathf.Min(_position.x, p.x);
                    }

                    // The move lasts as long as those frames: a hit frame of 11 gives 12 / 120 =
                    // 0.1 s.
                    float delay = (ei + 1) / _movie.fps;
                    CCMoveTo action = new CCMoveTo(delay, p);
                    _movie.view.runAction(action);
                }
                else
                {
                    // Ships sail straight to the hero at 360 pixels per second and start the
                    // battle on arrival, so 720 pixels takes 2 s.
                    float time = UnityEngine.Vector2.Distance(hero.model.currentPosition, _position) / 360.0f;
                    CCMoveTo action = new CCMoveTo(time, hero.model.currentPosition);

                    _movie.view.runAction(CCSequence.Actions(
                        action,
                        new CCCallBlock(onFightEvent)));
                }
            }
        }

        public void setFaceToHero(HeroLogic hero)
        {
            if (_model.beaten)
            {
                return;
            }

            // Flipping the movie horizontally means the bounds must be mirrored too: x becomes
            // -xMax, so bounds from -30 to 50 become -50 to 30.
            if (hero.model.currentPosition.x.Big(position.x))
            {
                _movie.view.scaleX = -1;

                _viewBounds = _movie.bounds;
                UnityEngine.Vector2 p = _viewBounds.position;
                p.x = -_viewBounds.xMax;
                _viewBounds.position = p;
            }
            else if (hero.model.currentPosition.x.Small(position.x))
            {
                _movie.view.scaleX = 1;
                _viewBounds = _movie.bounds;
            }
        }

        /// <summary>
        ///  Events when the enemy caught the hero.
        /// </summary>
        private void onFightEvent()
        {
            PPTransaction.StartTransaction(onFight);
        }

        private void onFight()
        {
            // Tells the map scene it is leaving and saves hero and map before map resources are
            // unloaded. Then it opens a land or sea battle seeded from the enemy's position.
            NSNotificationCenter.defaultCenter.postNotification(MapMain.EVENT_SCENE_TO_EXIT, this, null);

            DataManager.Instance.saveHero();
            DataManager.Instance.saveMap(_map);

            ResourcesManager.UnloadMapResourcesToBattle();

            CCScene scene;

            if (_isOnLand)
            {
                scene = BattleToEnemy.Scene(_army, _map, _model, Placement.GetSeed(_position));
            }
            else
            {
                scene = BattleToSea.Scene(_army, _map, _model, Placement.GetSeed(_position));
            }

            CCDirector.sharedDirector.presentScene(scene);
        }

        private void acceptHero(HeroLogic hero)
        {
            // ACCEPT adds the first monster's type and count to the hero's army, and REJECT starts
            // the fight.
            MonsterModel monster = _army.monsters[0];

            BBFlashMovie tip = Flash.GetMovie(Flash.UI_BLUE, "zhaorowushi");
            tip.gotoAndStop(0);
            tip.view.position = CCDirector.sharedDirector.winSize * 0.5f + new UnityEngine.Vector2(0, 30);

            BBFlashMovie icon = Flash.GetMovie(Flash.MONSTERS, monster.asset["flash"].Value);
            icon.loop = true;
            icon.gotoAndPlay("wait_start", "wait_end");
            icon.view.position = new UnityEngine.Vector2(0, 40);
            // Scales the icon to 120 pixels tall, whatever the movie's size.
            icon.view.scale = 120.0f / icon.bounds.size.y;
            tip.view.addChild(icon.view, 100);

            CCLabelTTF content = new CCLabelTTF(string.Format("A team of {0}s want to joint your army.", monster.asset["name"].Value.ToLower()), "fonts/DTLNobelT-Bold.otf", 18.0f);
            content.dimensions = new UnityEngine.Vector2(360, 100);
            content.position = new UnityEngine.Vector2(0, 10);
            tip.view.addChild(content, 100);

            CCLabelTTF lblAssert = new CCLabelTTF("ACCEPT", "fonts/DTLNobelT-Bold.otf", 18.0f);
            lblAssert.position = tip.getChildByInstanceName("wushi").view.position;
            tip.view.addChild(lblAssert, 100);

            CCLabelTTF lblReject = new CCLabelTTF("REJECT", "fonts/DTLNobelT-Bold.otf", 18.0f);
            lblReject.position = tip.getChildByInstanceName("zhaomu").view.position;
            tip.view.addChild(lblReject, 100);

            // Show it!!

            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(tip.view, "dialog", true, "isHoldTouch");
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, param);

            // Two selection.

            BBUITouch touch1 = BBUITouch.AddTouchEndToNode(lblAssert, onAcceptHeroTouch, hero);
            touch1.touchPriority = 400;
            touch1.touchBounds = tip.getChildByInstanceName("wushi").bounds;

            BBUITouch touch2 = BBUITouch.AddTouchEndToNode(lblReject, onFightTouch);
            touch2.touchPriority = 400;
            touch2.touchBounds = tip.getChildByInstanceName("zhaomu").bounds;
        }

        private void onAcceptHeroTouch(object obj)
        {
            PPSound.Sound("fade");

            HeroLogic hero = (HeroLogic)obj;

            // Setting beaten here makes createViewCache return nothing and resetViewCahce hide the
            // enemy if its view comes back.
            _model.beaten = true;

            // Fades over 0.3 s and then destroys the view, which clears _army. The monster is read
            // below before that happens.
            _movie.view.runAction(CCSequence.Actions(new CCFadeOut(0.3f), new CCCallBlock(destroyView)));

            MonsterModel monster = _army.monsters[0];

            hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
            hero.model.army.addMonster(monster.type, monster.num);

            NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_ARMY_CHANGED, this, null);
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this, null);
        }

        private void onFightTouch()
        {
            PPSound.Sound("enemy_fight");

            onFightEvent();
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this, null);
        }

        // Enemy will fear the hero.

        private void fearHero(HeroLogic hero)
        {
            // Same dialog as acceptHero with other text. Kill! starts the fight and Leave grants
            // experience through onMercyTouch; here the touches are attached before the dialog is
            // shown.
            MonsterModel monster = _army.monsters[0];

            BBFlashMovie tip = Flash.GetMovie(Flash.UI_BLUE, "zhaorowushi");
            tip.gotoAndStop(0);
            tip.view.position = CCDirector.sharedDirector.winSize * 0.5f + new UnityEngine.Vector2(0, 30);

            BBFlashMovie icon = Flash.GetMovie(Flash.MONSTERS, monster.asset["flash"].Value);
            icon.loop = true;
            icon.gotoAndPlay("wait_start", "wait_end");
            icon.view.position = new UnityEngine.Vector2(0, 40);
            icon.view.scale = 120.0f / icon.bounds.size.y;
            tip.view.addChild(icon.view, 100);

            CCLabelTTF content = new CCLabelTTF(string.Format("{0}s fear your power and escaped.", monster.asset["name"].Value), "fonts/DTLNobelT-Bold.otf", 18.0f);
            content.dimensions = new UnityEngine.Vector2(360, 100);
            content.position = new UnityEngine.Vector2(0, 10);
            tip.view.addChild(content, 100);

            CCLabelTTF lblAssert = new CCLabelTTF("Kill!", "fonts/DTLNobelT-Bold.otf", 18.0f);
            lblAssert.position = tip.getChildByInstanceName("wushi").view.position;
            tip.view.addChild(lblAssert, 100);

            CCLabelTTF lblReject = new CCLabelTTF("Leave", "fonts/DTLNobelT-Bold.otf", 18.0f);
            lblReject.position = tip.getChildByInstanceName("zhaomu").view.position;
            tip.view.addChild(lblReject, 100);

            // Two selection.

            BBUITouch touch1 = BBUITouch.AddTouchEndToNode(lblAssert, onFightTouch);
            touch1.touchPriority = 400;
            touch1.touchBounds = tip.getChildByInstanceName("wushi").bounds;

            BBUITouch touch2 = BBUITouch.AddTouchEndToNode(lblReject, onMercyTouch, hero);
            touch2.touchPriority = 400;
            touch2.touchBounds = tip.getChildByInstanceName("zhaomu").bounds;

            // Show it!!

            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(tip.view, "dialog", true, "isHoldTouch");
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, param);
        }

        private void onMercyTouch(object obj)
        {
            PPSound.Sound("fade");

            _model.beaten = true;

            _movie.view.runAction(CCSequence.Actions(new CCFadeOut(0.3f), new CCCallBlock(destroyView)));

            MonsterModel monster = _army.monsters[0];

            HeroLogic hero = (HeroLogic)obj;
            int exp = 0;

            // Experience is the group's total hit points: 5 monsters of hp 20 plus 3 of hp 40 give
            // 100 + 120 = 220.
            foreach (MonsterModel item in _army.monsters)
            {
                exp += item.num * item.asset["hp"].AsInt;
            }

            hero.model.exp += exp;
            hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;

            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this, null);
            NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_EXP_CHANGED, this, null);
        }

        public void enhance(string preType, string curType)
        {
            // Builds the army if needed, so counts can change before any view exists.
            if (_army == null)
            {
                _army = GetArmy(_model, _map.mapType);
            }

            bool regenerate = false;
            MonsterModel m = _army.monsters[0];

            // Undoes an earlier doubling when this monster has the previous enhanced type, for
            // example 20 back to 10.
            if (m.type == preType && _hasEnhanced)
            {
                m.num = m.num / 2;
                _hasEnhanced = false;
            }

            // Doubles when this monster has the new type. If preType and curType match, one call
            // halves and then doubles.
            if (m.type == curType)
            {
                m.num = m.num * 2;
                regenerate = true;
                _hasEnhanced = true;
            }

            // Only an enemy that was just doubled and is beaten can come back, on 15 of 100 values
            // (0 to 14). Reviving also clears adGoldFetched and shows an existing movie again.
            if (regenerate && _model.beaten)
            {
                int i = UnityEngine.Random.Range(0, 100);

                if (i < 15)
                {
                    _model.beaten = false;
                    _model.adGoldFetched = false;

                    if (_movie != null)
                    {
                        _movie.view.visible = true;
                    }
                }
            }
        }
    }
}
