/*
 * Pause dialog for the minigame. It centres the setting movie 20 units above the screen middle and
 * covers its area with a touch mask that has no handler. It also wires an exit button that ends
 * the game and a sound button that flips and saves the sound setting.
 */
using UnityEngine;
using BBGamelib;
using game.model;
namespace game.minigame
{
  public class DEFPause : CCNode
  {
    private DEFMain _main;
    private BBFlashMovie _dialog;
    public DEFPause(DEFMain main)
    {
      _main = main;

      _dialog = Flash.GetMovie(Flash.UI_BLUE, "setting");
      _dialog.gotoAndStop(0);
      _dialog.view.position = CCDirector.sharedDirector.winSize / 2 + new Vector2(0, 20);
      addChild(_dialog.view);

      // With a null handler, the mask only captures touches inside the dialog bounds at priority
      // 499.
      BBUITouch mask = BBUITouch.AddTouchEndToNode(_dialog.view, null);
      mask.touchBounds = _dialog.bounds;
      mask.touchPriority = 499;


      BBFlashMovie tuichu = _dialog.getChildByInstanceName("tuichu");
      BBUITouch tuichuTouch = BBUIOneShotEndTouch.AddTouchEndToNode(tuichu.view, this.onExitBtn, 400);
      tuichuTouch.touchBounds = tuichu.bounds;

      BBFlashMovie shengyin = _dialog.getChildByInstanceName("shengyin");
      if (DataManager.Instance.setting.soundFlag)
        shengyin.gotoAndStop(0);
      else
        shengyin.gotoAndStop(1);
      BBUITouch shengyinTouch = BBUITouch.AddTouchEndToNode(shengyin.view, this.onSoundBtn);
      shengyinTouch.touchPriority = 400;
      shengyinTouch.touchBounds = shengyin.bounds;
    }

    /// <summary>
    /// Removes the dialog before ending the game through DEFMain.gameover.
    /// </summary>
    private void onExitBtn()
    {
      this.removeFromParent();
      _main.gameover();
    }
    private void onSoundBtn()
    {
      // The flag is flipped, copied into PPSound, applied to the background music and saved.
      // Button frame 0 shows sound on and frame 1 shows it off, as in the constructor.
      DataManager.Instance.setting.soundFlag = !DataManager.Instance.setting.soundFlag;
      PPSound.SOUND_FLAG = DataManager.Instance.setting.soundFlag;
      if (!DataManager.Instance.setting.soundFlag) PPSound.PauseBgm(); else PPSound.ResumeBgm();
      DataManager.Instance.saveSetting();
      BBFlashMovie shengyin = _dialog.getChildByInstanceName("shengyin");
      if (DataManager.Instance.setting.soundFlag)
        shengyin.gotoAndStop(0);
      else
        shengyin.gotoAndStop(1);
    }

  }

}
