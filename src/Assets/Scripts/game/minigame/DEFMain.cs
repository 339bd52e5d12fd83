/*
 * Scene root for the minigame: it resets the shared DEFData, loads battle resources, and builds
 * the map, the UI and an optional themed weather layer. On entering it pauses and dims everything
 * behind a help dialog; closing the dialog resumes timers and calls start, which schedules the
 * updates. gameover stops the layers, plays a result sound and shows DEFWinDialog. gotoCity saves
 * the hero, unloads battle resources and replaces the scene with the city.
 */
using UnityEngine;
using BBGamelib;

namespace game.minigame
{
    public class DEFMain : CCLayerRGBA
    {
        private game.model.MapModel _mapModel;
        private game.model.CityModel _cityModel;
        private Vector2 _mapPosition;
        
        private DEFMap _map;
        private DEFUI _ui;
        /// <summary>
        /// Seconds played since start; it advances only while this layer's update is scheduled.
        /// </summary>
        private float _elapsed;
        
        private SnowLayer _snowLayer;
        
        /// <summary>
        /// Private; scenes are built through Scene, which wraps the layer and ends the pending
        /// transaction.
        /// </summary>
        private DEFMain (game.model.Theme theme,
                         game.model.MapModel mapModel,
                         game.model.CityModel cityModel,
                         Vector2 mapPosition)
        {
            _mapModel = mapModel;
            _cityModel = cityModel;
            _mapPosition = mapPosition;
            
            cascadeColorEnabled = true;
            
            // Fresh shared state for every session, before the map and UI that read it are built.
            DEFData.Instance = new DEFData();
            
            ResourcesManager.LoadBattleResources();
            ResourcesManager.LoadBattleResourcesToCityWar();
            
            PPSound.BGM("battle-city");
            
            _map = new DEFMap(theme);
            addChild(_map);
            
            _ui = new DEFUI(this);
            addChild(_ui);
            
            // Ice and Fire themes get an overlay at z 100; other themes get none, leaving
            // _snowLayer null.
            if (theme == game.model.Theme.Ice) {
                
                _snowLayer = new SnowLayer();
                addChild(_snowLayer, 100);
            
            } else if (theme == game.model.Theme.Fire) {
                
                _snowLayer = new FireGreyLayer();
                addChild(_snowLayer, 100);
            
            }
        }

        public float elapsed {
            get { return _elapsed; }
        }
        
        public static CCScene Scene (game.model.Theme theme,
                                  game.model.MapModel mapModel,
                                  game.model.CityModel cityModel,
                                  Vector2 mapPosition)
        {
            var layer = new DEFMain(theme, mapModel, cityModel, mapPosition);
            CCScene scene = new CCScene();
            scene.addChild(layer);
            PPTransaction.EndTransaction(scene, null);
            
            return scene;
        }
        
        public override void onEnter ()
        {
            base.onEnter();
            
            // Nothing moves until the help dialog is dismissed.
            Cocos2dUtils.PauseTimersForHierarchy(this);
            
            MapUtils.TurnOff(_map, new Color32(50, 50, 50, 255));
            MapUtils.TurnOff(_ui, new Color32(50, 50, 50, 255));
            
            DEFHelpLayer helpLayer = new DEFHelpLayer();
            
            DialogLayerNoEvent dl = new DialogLayerNoEvent( () => {
                
                // The start sound plays at volume 2, and a delayed action resets the volume after
                // one second.
                PPSound.SoundVolume = 2f;
                PPSound.Sound("ui-battle-start");
                runAction(CCSequence.Actions(new CCDelayTime(1f),
                                             new CCCallBlock(PPSound.ResetSoundVolume)));
                Cocos2dUtils.ResumeTimersForHierarchy(this);
                MapUtils.TurnOn(_map);
                MapUtils.TurnOn(_ui);
                start();
            });
            dl.isHolding = false;
            dl.isHoldingAfterRemoved = true;
            dl.addChild(helpLayer);
            
            addChild(dl);
        }
        
        public void start ()
        {
            // Called once, from the dialog callback; this also starts the elapsed counter.
            scheduleUpdateWithPriority(0);
            _ui.start();
            _map.monstersLayer.start();
            _map.spellsLayer.start();
        }
        
        private void stop ()
        {
            unscheduleUpdate();
            _map.monstersLayer.stop();
            _map.spellsLayer.stop();
            // Map timers are paused so running actions freeze behind the result dialog.
            Cocos2dUtils.PauseTimersForHierarchy(_map);
        }
        
        public void gameover()
        {
            stop();
            
            MapUtils.TurnOff(_map);
            MapUtils.TurnOff(_ui);
            
            // Life at zero means a loss; any other value plays the win sound.
            if (DEFData.Instance.life == 0) {
                PPSound.Sound("fail");
            } else {
                PPSound.Sound("win");
            }
            
            DEFWinDialog win = new DEFWinDialog(this);
            addChild(win, 100);
        }
        
        public override void update (float dt)
        {
            _elapsed += dt;
        }
        
        public void gotoCity()
        {
            unscheduleUpdate();
            
            // Only Ice and Fire themes create this layer, so it may be null.
            if (_snowLayer != null) {
                Cocos2dUtils.PauseTimersForHierarchy(_snowLayer);
            }

            // The hero is saved before battle resources are unloaded and the city scene replaces
            // this one.
            game.model.DataManager.Instance.saveHero(game.model.DataManager.Instance.hero);
        
            ResourcesManager.UnloadBattleResources();
            
            CCScene scene = game.map.CityScene.Scene(_mapModel, _cityModel, _mapPosition, true);
            CCDirector.sharedDirector.replaceScene(scene);
        }
    }
}
