/*
 * Builds and runs the map scene. The static factories load the map model for the hero's saved map
 * and stage, then load that theme's resources. load then wires map logic, hero logic, hero
 * control, the UI, a dialog layer and, for some themes, a weather layer. onEnter subscribes to
 * notifications and registers for the end of the scene transition. When the transition ends, the
 * clock starts, then either the next stage dialog or an experience check runs, and the
 * step-by-step help is shown on first run. The level-up dialog greys the map and pauses the clock
 * until one of its two skill buttons is touched.
 */
using UnityEngine;
using BBGamelib;
using BBGamelib.BBUI;
using game.model;

namespace game.map
{
    public class MapMain : CCLayer
    {
        public const string EVENT_SCENE_TO_EXIT = "EVENT_SCENE_TO_EXIT";
        public const string EVENT_TURN_OFF = "EVENT_TURN_OFF";
        public const string EVENT_TURN_ON = "EVENT_TURN_ON";

        MapLogic _mapLogic;
        MapUI _ui;
        HeroLogic _heroLogic;
        bool _fadeInHeroOnEnter;
        SnowLayer _snowLayer;
        bool _isShowNextStageDialog;

        public MapMain()
            : base()
        {
        }

        /// <summary>
        /// Builds the scene for the hero's current map and stage with the default options: the BGM
        /// is reset and no next-stage dialog is shown.
        /// </summary>
        public static CCScene Scene(bool fadeInHeroOnEnter = false)
        {
            var hero = DataManager.Instance.hero;
            var map = DataManager.Instance.loadMap(hero.currentMap, hero.currentStage);

            return Scene(map, fadeInHeroOnEnter);
        }

        public static CCScene SceneWithRowGrid(Grid toGrid, bool fadeInHeroOnEnter = false)
        {
            var hero = DataManager.Instance.hero;
            var map = DataManager.Instance.loadMap(hero.currentMap, hero.currentStage);

            // 设置要跳转到的位置
            if (toGrid != Grid.NULL_GRID)
            {
                // Flips the row so it counts from the opposite edge of the map: with 10 rows, row
                // 2 becomes 10 - 2 - 1 = 7.
                toGrid.row = map.rows - toGrid.row - 1;

                // Puts the hero at the tile's centre, 20 pixels lower. Because the position is no
                // longer zero, load keeps it instead of using the map's hero point.
                hero.currentPosition = MapUtils.GridToPixels(toGrid) + MapUtils.TileSize * 0.5f + new Vector2(0, -20);
            }

            return Scene(map, fadeInHeroOnEnter);
        }

        public static CCScene Scene(MapModel mapModel, bool fadeInHeroOnEnter = false,
                                            bool resetBGM = true, bool showNextStageDialog = false)
        {
            // Theme resources are loaded before the layer is built, because load creates the map
            // view and the weather layer for that theme.
            ResourcesManager.LoadMapResources(mapModel.theme);

            var layer = new MapMain();
            layer._fadeInHeroOnEnter = fadeInHeroOnEnter;
            layer._isShowNextStageDialog = showNextStageDialog;
            // load runs before the layer joins a scene, so _heroLogic, _mapLogic and _ui are
            // already set when onEnter and the notification handlers use them.
            layer.load(mapModel, resetBGM);

            var scene = new CCScene();
            scene.addChild(layer);
            scene.nameInHierarchy = "scene";
            return scene;
        }

        public override void onEnter()
        {
            base.onEnter();

            NSNotificationCenter.defaultCenter.addObserver(this, onExpChanged, HeroLogic.EVENT_EXP_CHANGED);
            NSNotificationCenter.defaultCenter.addObserver(this, onAppExit, "EVENT_APP_EXIT");
            NSNotificationCenter.defaultCenter.addObserver(this, onSceneToExit, EVENT_SCENE_TO_EXIT);
            NSNotificationCenter.defaultCenter.addObserver(this, onTurnOffEvent, EVENT_TURN_OFF);
            NSNotificationCenter.defaultCenter.addObserver(this, onTurnOnEvent, EVENT_TURN_ON);

            // The transition end callback starts the clock and shows the dialogs. Doing this here
            // keeps them from starting during the scene change.
            PPTransaction.EndTransaction(this, onTransactionEnd);

            if (_fadeInHeroOnEnter)
            {
                // The hero starts fully transparent, then fades in over 0.4 s after a 0.1 s delay.
                _heroLogic.view.opacity = 0;
                _heroLogic.view.runAction(CCSequence.Actions(new CCDelayTime(0.1f), new CCFadeIn(0.4f)));
            }
        }

        public override void onExit()
        {
            // Removes every observer this layer registered in onEnter, so notifications stop
            // reaching a layer that has left the scene.
            NSNotificationCenter.defaultCenter.removeObserver(this);
            base.onExit();
        }

        void onTransactionEnd()
        {
            if (_ui != null)
            {
                // 开始计时
                _ui.clock.start();
            }
            
            // A scene built for the next stage shows the stage dialog only while the current stage
            // is below 5. Any other scene posts an experience change, which runs onExpChanged and
            // may open the level-up dialog.
            if (_isShowNextStageDialog)
            {
                if (_heroLogic.model.currentStage < 5)
                {
                    showNextStageDialog();
                }
            }
            else
            {
                // 显示升级界面
                NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_EXP_CHANGED, this);
            }

            // The help is shown once: the first-run flag is cleared as soon as the help layer is
            // added.
            if (DataManager.Instance.isFirstRun)
            {
                var helpLayer = new HelpLayerStepByStep(_mapLogic, _ui);
                this.addChild(helpLayer);
                DataManager.Instance.isFirstRun = false;
            }
        }

        void load(MapModel map, bool resetBGM = true)
        {
            // 播放背景音乐
            if (resetBGM)
            {
                PPSound.BGM(map.theme);
            }

            var hero = DataManager.Instance.hero;

            // Defaults apply only to empty hero state. A null map takes this map's file. A zero
            // position puts the hero at the map's hero point, offset half a tile across and 0.3 of
            // a tile up.
            if (hero.currentMap == null)
            {
                hero.currentMap = map.file;
            }
            if (hero.currentPosition == Vector2.zero)
            {
                hero.currentPosition = map.heroPoint + new Vector2(MapUtils.TileSize.x / 2, MapUtils.TileSize.y * 0.3f);
            }

            // Construction order matters: HeroLogic takes the MapLogic, and MapUI takes both of
            // them.
            _mapLogic = MapLogic.BuildMap(map);
            _heroLogic = new HeroLogic(hero, _mapLogic);
            _ui = new MapUI(_heroLogic, _mapLogic);

            // 加入地图
            addChild(_mapLogic.view);
            // hero
            addChild(new HeroControl(_heroLogic, _mapLogic));
            // ui
            addChild(_ui);

            _mapLogic.showView(hero.currentPosition);

            var dialogLayer = new DialogLayer();
            // The dialog layer uses z order 10, so dialogs draw above the map, hero control and
            // UI, which are added with the default order.
            addChild(dialogLayer, 10);

            // Only the Ice and Fire themes get a weather layer. For other themes _snowLayer stays
            // null, which onSceneToExit checks.
            if (map.theme == Theme.Ice)
            {
                _snowLayer = new SnowLayer();
                addChild(_snowLayer);
            }
            else if (map.theme == Theme.Fire)
            {
                _snowLayer = new FireGreyLayer();
                addChild(_snowLayer);
            }
        }

        /// <summary>
        /// Compares the hero's exp with the requirement for the next level. Because the loop ends
        /// with break, one notification raises at most one level and sets exp to 0, dropping any
        /// surplus. For example, with a requirement of 100 and 250 exp, the level rises by one and
        /// exp becomes 0. Then the level-up dialog is shown and EVENT_LV_CHANGED is posted.
        /// </summary>
        void onExpChanged(NSNotification no)
        {
            var hero = DataManager.Instance.hero;
            var requiredExp = SharedRules.GetHeroExpForNextLevel(hero.level + 1);
            var hasLevelChanged = hero.exp >= requiredExp;

            while (hero.exp >= requiredExp)
            {
                // 升级
                hero.level++;
                hero.exp = 0;
                requiredExp = SharedRules.GetHeroExpForNextLevel(hero.level + 1);
                break;
            }

            if (hasLevelChanged)
            {
                // 升级提示
                showLevelUpDialog(hero);

                NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_LV_CHANGED, this);
            }
        }

        void onSceneToExit(NSNotification no)
        {
            // Stops the timers on the map view, the clock and any weather layer. Unlike the pause
            // in onTurnOffEvent, nothing in this class resumes them.
            Cocos2dUtils.StopTimersForHierarchy(_mapLogic.view);
            Cocos2dUtils.StopTimersForHierarchy(_ui.clock);

            if (_snowLayer != null)
            {
                Cocos2dUtils.StopTimersForHierarchy(_snowLayer);
            }
        }

        void showLevelUpDialog(HeroModel hero)
        {
            PPSound.Sound("levelup");
 
            // 变灰
            _mapLogic.view.color = new Color32(150, 150, 150, 255);
            _ui.clock.color = new Color32(150, 150, 150, 255);

            // 暂停时钟
            Cocos2dUtils.PauseTimersForHierarchy(_ui.clock);

            // 获取随机技能
            var s1 = Skill.GetRandomSkill(hero.level);
            // Picks a second skill, passing the first one in as the second argument.
            var s2 = Skill.GetRandomSkill(hero.level, s1);

            var dialog = Flash.GetMovie(Flash.UI_BLUE, "levelup");
            dialog.gotoAndStop(0);
            dialog.view.position = CCDirector.sharedDirector.winSize * 0.5f;

            dialog.view.nameInHierarchy = "LEVELUP";

            // 升级文字
            var lablelv = new CCLabelTTF("LEVEL UP!", "fonts/DTLNobelT-Bold.otf", 24);
            lablelv.position = new Vector2(0, 120);
            dialog.view.addChild(lablelv, 200);
            var descLevel = new CCLabelTTF(string.Format("You reached level {0}.", hero.level + 1), "fonts/DTLNobelT-Bold.otf", 20);
            descLevel.position = new Vector2(0, 65);
            dialog.view.addChild(descLevel, 200);

            var sBtn1 = dialog.getChildByInstanceName("shuxing01");
            sBtn1.gotoAndStop(s1.flash);
            // The label shows the level the skill would reach, one above its current level.
            var labelRxp1 = new CCLabelTTF(string.Format("{0} LV {1}", s1.name, s1.level + 1).ToUpper(), "fonts/DTLNobelT-Bold.otf", 16);
            labelRxp1.position = sBtn1.view.position + new Vector2(0, -60);
            dialog.view.addChild(labelRxp1, 200);

            var sBtn2 = dialog.getChildByInstanceName("shuxing02");
            sBtn2.gotoAndStop(s2.flash);
            var labelRxp2 = new CCLabelTTF(string.Format("{0} LV {1}", s2.name, s2.level + 1).ToUpper(), "fonts/DTLNobelT-Bold.otf", 16);
            labelRxp2.position = sBtn2.view.position + new Vector2(0, -60);
            dialog.view.addChild(labelRxp2, 200);

            // Each button passes its own Skill to the shared handler as the touch argument.
            var touch1 = BBUITouch.AddTouchEndToNode(sBtn1.view, onLevelupSkillBtnTouched, s1);
            touch1.touchPriority = 400;
            var touch2 = BBUITouch.AddTouchEndToNode(sBtn2.view, onLevelupSkillBtnTouched, s2);
            touch2.touchPriority = 400;

            // The dialog is posted with isHoldTouch set to true.
            var para = NSDictionary.DictionaryWithObjectsAndKeys(dialog.view, "dialog", true, "isHoldTouch");

            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG, this, para);
        }

        void onLevelupSkillBtnTouched(object sklObj)
        {
            // Casts the object given at registration back to a Skill and raises its level by one.
            // Then it restores the white colour, resumes the clock and closes the dialog.
            var skl = (Skill)sklObj;

            PPSound.SoundBtn();

            skl.level++;

            // 取消变灰
            _mapLogic.view.color = Color.white;
            _ui.clock.color = Color.white;

            Cocos2dUtils.ResumeTimersForHierarchy(_ui.clock);

            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG, this);
        }

        void showNextStageDialog()
        {
            var dialog = new NextStageDialog(_heroLogic, _mapLogic.model);
            // The z order int.MaxValue places this dialog above every other child of the layer.
            this.addChild(dialog, int.MaxValue);
        }

        void onHelpClosed()
        {
            MapUtils.TurnOn(_mapLogic.view);
            Cocos2dUtils.ResumeTimersForHierarchy(_mapLogic.view);
        }

        void onAppExit(NSNotification no)
        {
            // On app exit, the hero and the current map model are both saved.
            DataManager.Instance.saveHero();
            DataManager.Instance.saveMap(_mapLogic.model);
        }

        void onTurnOffEvent(NSNotification no)
        {
            // Pauses the timers and turns off both the map view and the UI. onTurnOnEvent reverses
            // both steps in the same order.
            Cocos2dUtils.PauseTimersForHierarchy(_mapLogic.view);
            Cocos2dUtils.PauseTimersForHierarchy(_ui);

            MapUtils.TurnOff(_mapLogic.view);
            MapUtils.TurnOff(_ui);
        }

        void onTurnOnEvent(NSNotification no)
        {
            Cocos2dUtils.ResumeTimersForHierarchy(_mapLogic.view);
            Cocos2dUtils.ResumeTimersForHierarchy(_ui);

            MapUtils.TurnOn(_mapLogic.view);
            MapUtils.TurnOn(_ui);
        }
    }
}
