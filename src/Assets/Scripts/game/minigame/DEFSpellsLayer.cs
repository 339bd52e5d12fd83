/*
 * Decides when a spell may drop and shows dropped spells as tappable icons. A timer in update sets
 * isSpellReady after an interval that shrinks each time. A dying monster then calls
 * popRandomSpellFromMon. That call clears the flag and places a jumping icon that holds a new
 * spell, and the icon is removed after the spell's wait unless tapped. Tapping casts the spell at
 * once.
 */
using UnityEngine;
using BBGamelib;
using System;
namespace game.minigame
{
  public class DEFSpellsLayer : CCNodeRGBA
  {
    private DEFMap _map;
    private float _elapsed;
    private float _genSpellInterval;

    private bool _firstRun = true;
    private bool _isSpellReady = true;

    private const float GenSpellStartInterval = 5;
    private const float GenSpellIntervalDelta = 1;
    private const float GenSpellIntervalMin = 2;

    public DEFSpellsLayer(DEFMap map)
    {
      _map = map;
      _genSpellInterval = GenSpellStartInterval;
      // Starts not ready despite the field initializer, so the first drop waits for the timer.
      _isSpellReady = false;
    }

    public bool isSpellReady
    {
      get { return _isSpellReady; }
      set { _isSpellReady = value; }
    }

    public void start()
    {
      this.scheduleUpdateWithPriority(1);
    }

    public void stop()
    {
      this.unscheduleUpdate();
    }

    /// <summary>
    /// Does nothing before wave 1 or while a spell is ready, so time counts only from a drop until
    /// the next readiness. Intervals run 5, 4, 3, 2, 2 seconds and so on.
    /// </summary>
    public override void update(float dt)
    {
      if (DEFData.Instance.wave < 1)
      {
        return;
      }
      if (_isSpellReady)
      {
        return;
      }

      _elapsed += dt;
      if (FloatUtils.EB(_elapsed, _genSpellInterval))
      {
        _elapsed = 0;
        _genSpellInterval -= GenSpellIntervalDelta;
        _genSpellInterval = Mathf.Max(GenSpellIntervalMin, _genSpellInterval);

        _isSpellReady = true;
      }
    }

    public void popRandomSpellFromMon(DEFMonster mon)
    {
      DEFSpell.CreateSpell func = this.getRandomSpell();
      if (func == null)
      {
        return;
      }
      _isSpellReady = false;
      DEFSpell spell = func();
      spell.init(_map, mon.line);
      BBFlashMovie ico = Flash.GetMovie(Flash.ATTCITY, "minskill");
      ico.gotoAndStop(spell.id);
      Vector2 winSize = CCDirector.sharedDirector.winSize;
      Vector2 pos = mon.position;
      // Lifts the icon so its bottom edge sits at the monster's origin, and keeps it at least 40
      // units from the right edge.
      pos.y += -ico.bounds.yMin;
      pos.x = Mathf.Min(pos.x, winSize.x - 40);
      ico.view.position = pos;
      ico.view.userObject = spell;
      ico.view.zOrder = mon.zOrder;
      _map.monstersLayer.addChild(ico.view);

      BBUIOneShotEndTouch.AddTouchEndToNode(ico.view, this.onSpellIcoTouched, ico, 600);

      CCJumpTo jumpTo = new CCJumpTo(0.3f, pos, 40, 1);
      // Icon lifetime is a 0.3 s jump, then the spell's wait, then a 1 s fade; e.g. 6.3 s for a
      // fireball.
      ico.view.runAction(
        CCSequence.Actions(
          jumpTo,
          new CCDelayTime(spell.waitDruation),
          new CCFadeOut(1),
          new CCRemove()
        )
      );
    }

    public DEFSpell.CreateSpell getRandomSpell()
    {
      // The first drop is always an attack spell; later drops may also be haste, slow or shield.
      if (_firstRun)
      {
        _firstRun = false;
        DEFSpell.CreateSpell[] funcs = new DEFSpell.CreateSpell[] { 
          DEFSpell.Fireball, DEFSpell.Iceball, DEFSpell.Lightning 
        };
        return funcs[UnityEngine.Random.Range(0, funcs.Length)];
      }
      else
      {
        DEFSpell.CreateSpell[] funcs = new DEFSpell.CreateSpell[] { 
          DEFSpell.Fireball, DEFSpell.Iceball, DEFSpell.Lightning,
          DEFSpell.Haste, DEFSpell.Slow, DEFSpell.Shield  
        };
        return funcs[UnityEngine.Random.Range(0, funcs.Length)];
      }
    }

    private void onSpellIcoTouched(object icoObj)
    {
      PPSound.Sound("hitfire");
      BBFlashMovie ico = icoObj as BBFlashMovie;
      // Stopping actions cancels the timed fade and removal. The icon fades once the confirm movie
      // ends, while the spell is cast right away.
      ico.view.stopAllActions();

      BBFlashMovie confirm = Flash.GetMovie(Flash.ATTCITY, "headil");
      confirm.loop = false;
      confirm.view.position = ico.view.convertToWorldSpace(Vector2.zero);
      confirm.play(delegate(BBFlashMovie mc)
      {
        ico.view.runAction(
        CCSequence.Actions(
          new CCFadeOut(0.1f),
          new CCRemove()
        ));
      });
      this.addChild(confirm.view, 100);

      DEFSpell spell = ico.view.userObject as DEFSpell;
      spell.castSpell();
    }
  }

}
