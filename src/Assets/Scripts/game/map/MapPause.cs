/*
 * Shows the settings dialog over the map, 20 pixels above screen centre, with a touch mask over
 * the dialog's bounds and a HelpLayer child. Its exit button starts a transition home, and its
 * sound button toggles the saved sound setting. On the sound button, frame 0 means sound on and
 * frame 1 means off. Before presenting the home scene, going home unloads the theme resources and
 * saves the map and the hero.
 */
using UnityEngine;
using BBGamelib;
using BBGamelib.BBUI;
using game.home;
using game.model;

namespace game.map
{
    public class MapPause : CCNode
    {
        MapModel _map;

        BBFlashMovie _dialog;

        public MapPause(MapModel map)
        {
            _map = map;

            _dialog = Flash.GetMovie(Flash.UI_BLUE, "setting");
            _dialog.gotoAndStop(0);
            _dialog.view.position = CCDirector.sharedDirector.winSize / 2 + new Vector2(0, 20);
            addChild(_dialog.view);

            var mask = BBUITouch.AddTouchEndToNode(_dialog.view);
            // The mask covers only the dialog's bounds, at priority 499. The buttons register at
            // 400.
            mask.touchBounds = _dialog.bounds;
            mask.touchPriority = 499;

            var exitBtn = _dialog.getChildByInstanceName("tuichu");
            var exitTouch = BBUIOneShotEndTouch.AddTouchEndToNode(exitBtn.view, onExitBtn, 400);
            exitTouch.touchBounds = exitBtn.bounds;

            var soundBtn = _dialog.getChildByInstanceName("shengyin");
            if (DataManager.Instance.setting.soundFlag)
                soundBtn.gotoAndStop(0);
            else
                soundBtn.gotoAndStop(1);
            var soundTouch = BBUITouch.AddTouchEndToNode(soundBtn.view, onSoundBtn);
            soundTouch.touchPriority = 400;
            soundTouch.touchBounds = soundBtn.bounds;

            var helpLayer = new HelpLayer();
            addChild(helpLayer);
        }

        void onExitBtn()
        {
            PPTransaction.StartTransaction(goHome);
        }

        void onSoundBtn()
        {
            // Toggles the saved flag and copies it to PPSound.SOUND_FLAG. Then it stops the BGM or
            // restarts the theme's BGM, saves the setting, and sets the button frame to match.
            DataManager.Instance.setting.soundFlag = !DataManager.Instance.setting.soundFlag;
            PPSound.SOUND_FLAG = DataManager.Instance.setting.soundFlag;

            if (!DataManager.Instance.setting.soundFlag)
            {
                PPSound.StopBgm();
            }
            else
            {
                PPSound.BGM(_map.theme);
            }

            DataManager.Instance.saveSetting();

            var soundBtn = _dialog.getChildByInstanceName("shengyin");
            if (DataManager.Instance.setting.soundFlag)
                soundBtn.gotoAndStop(0);
            else
                soundBtn.gotoAndStop(1);
        }

        void goHome()
        {
            // Unloads the theme resources and saves the map and hero before the home scene
            // replaces this one.
            ResourcesManager.UnloadMapResourcesToHome(_map.theme);
            DataManager.Instance.saveMap(_map);
            DataManager.Instance.saveHero();
            CCDirector.sharedDirector.presentScene(Home.Scene());
        }
    }
}
