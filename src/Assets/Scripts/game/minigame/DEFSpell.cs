/*
 * Spells dropped by dying monsters and cast from the spells layer. Each spell is created through a
 * CreateSpell factory, given the map and line by init, then run by castSpell. The fireball class
 * rains timed movies over a grid of rows. When a movie reaches its "ac" frame label, it damages
 * monsters whose bounds overlap a box at the movie's position. The ice and lightning classes
 * change only its tuning hooks. Haste, slow and shield set a buff on every living monster at once.
 */
using UnityEngine;
using BBGamelib;
using System;
namespace game.minigame
{
  public abstract class DEFSpell
  {
    protected string _id;
    protected DEFMap _map;
    protected int _line;

    /// <summary>
    /// Seconds the dropped icon waits before fading; the spells layer reads it through
    /// waitDruation.
    /// </summary>
    protected float _waitDruation = 5;

    /// <summary>
    /// Factory signature DEFSpellsLayer uses to pick a spell at random.
    /// </summary>
    public delegate DEFSpell CreateSpell();

    public string id {
      get { return _id; }
    }

    public float waitDruation {
      get { return _waitDruation; }
    }

    /// <summary>
    /// Must run before castSpell, which reads _map.
    /// </summary>
    public void init(DEFMap map, int line)
    {
      _map = map;
      _line = line;
    }

    public abstract void castSpell();

    protected void afterMcPlay(BBFlashMovie mc)
    {
      mc.view.removeFromParent();
    }

    public static DEFSpell Fireball()
    {
      return new DEFSpellFireball();
    }
    public static DEFSpell Iceball()
    {
      return new DEFSpellIceball();
    }
    public static DEFSpell Lightning()
    {
      return new DEFSpellLightning();
    }
    public static DEFSpell Slow()
    {
      return new DEFSpellSlow();
    }
    public static DEFSpell Haste()
    {
      return new DEFSpellHaste();
    }
    public static DEFSpell Shield()
    {
      return new DEFSpellShield();
    }
  }

  //////////////////////////////////////////////
  ///火球
  //////////////////////////////////////////////
  public class DEFSpellFireball : DEFSpell
  {
    public DEFSpellFireball()
      : base()
    {
      _id = "huoqiu";
    }


    /// <summary>
    /// gridUsed has one row per strike row and 10 columns of 100 units each. A chosen cell and the
    /// cells directly above and below it are marked. Marks persist across waves, so no two strikes
    /// share a column in the same or adjacent rows.
    /// </summary>
    public override void castSpell()
    {
      int num = getNum();
      byte[][] gridUsed = new byte[num][];
      for (int i = 0; i < gridUsed.Length; i++)
      {
        gridUsed[i] = new byte[10];
      }
      for (int i = 0; i < getWave(); i++)
      {
        for (int j = 0; j < num; j++)
        {
          Grid grid = Grid.NULL_GRID;
          // Retries random columns until a free one is found for row j.
          while (grid == Grid.NULL_GRID)
          {
            int row = j;
            int col = UnityEngine.Random.Range(0, gridUsed[0].Length);
            if (gridUsed[row][col] == 0)
            {
              grid = new Grid(row, col);
              gridUsed[row][col] = 1;
              if (row > 0)
              {
                gridUsed[row - 1][col] = 1;
              }
              if (row < gridUsed.Length - 1)
              {
                gridUsed[row + 1][col] = 1;
              }
            }
          }

          // Column centre plus random jitter; e.g. col 3 gives x from 340 to 359.
          float x = grid.col * 100 + 50 + UnityEngine.Random.Range(-10, 10);
          float y = this._map.getLineY(grid.row) + UnityEngine.Random.Range(-10, 10);
          BBFlashMovie spellMc = Flash.GetMovie(Flash.SPELLS, getFlash());
          spellMc.loop = false;
          spellMc.view.position = new Vector2(x, y);
          spellMc.view.scaleX = -1;
          _map.spellsLayer.addChild(spellMc.view);
          // The movie is added stopped and starts only after i seconds plus
          // getSingleSpellInterval, so later waves start later.
          spellMc.view.runAction(CCSequence.Actions(new CCDelayTime(i + getSingleSpellInterval()), new CCCallBlockO<BBFlashMovie>(this.playSpellMc, spellMc)));
          spellMc.addFrameEventListener(this, this.onSpellEvent);
        }
      }
    }

    private void playSpellMc(BBFlashMovie spellMc)
    {
      soundA();
      spellMc.play(this.afterMcPlay);
    }

    private void afterPlay(BBFlashMovie mc)
    {
      mc.view.removeFromParent();
    }

    /// <summary>
    /// The listener is removed on the first "ac" label, so each strike deals damage once. The hit
    /// box has the size from getSpellSize, centred on the movie. Monsters already at 0 HP are
    /// skipped, and the list is copied because takeDamage removes dead monsters from it.
    /// </summary>
    private void onSpellEvent(BBFlashMovie mc)
    {
      if (mc.currentLabel == "ac")
      {
        mc.removeFrameEventListener(this);
        soundB();
        shakeMap();
        playSfxOnGround(mc);
        Rect rect = new Rect();
        rect.size = getSpellSize();
        rect.center = mc.view.position;

        foreach (DEFMonster mon in new System.Collections.Generic.List<DEFMonster>(this._map.monstersLayer.monsters))
        {
          if (mon.hp <= 0)
          {
            continue;
          }
          Rect monRect = mon.viewBounds;
          // viewBounds is local to the monster; adding its world origin moves it into world space
          // for the overlap test.
          monRect.position += mon.convertToWorldSpace(Vector2.zero);
          if (ccUtils.RectIntersectsRect(rect, monRect))
          {
            mon.takeDamage(getDamage());
            addBuffToMonster(mon);
          }
        }
      }
    }

    /// <summary>
    /// A null movie name means no ground effect.
    /// </summary>
    protected virtual void playSfxOnGround(BBFlashMovie mc)
    {
      string url = getSfxOnGroundFlash();
      if (url == null)
      {
        return;
      }
      BBFlashMovie sfx = Flash.GetMovie(Flash.SPELLS, url);
      sfx.loop = false;
      sfx.play(this.afterMcPlay);
      sfx.view.position = mc.view.position;

      this._map.spellsLayerOnGround.addChild(sfx.view);
    }

    protected virtual string getSfxOnGroundFlash()
    {
      return "huoqiukeng";
    }

    /// <summary>
    /// Fireball tuning: 2 waves of 5 strikes, a 200x150 hit box, 2 damage, a map shake and a ground
    /// movie.
    /// </summary>
    protected virtual int getWave()
    {
      return 2;
    }

    protected virtual int getNum()
    {
      return 5;
    }

    protected virtual void shakeMap()
    {
      this._map.runAction(new CCShake(0.3f, new Vector2(40, 0)));
    }

    protected virtual string getFlash()
    {
      return this._id;
    }

    protected virtual void soundA()
    {
      PPSound.Sound("spell-fireballA");
    }

    protected virtual void soundB()
    {
      PPSound.Sound("spell-fireballB");
    }

    protected virtual Vector2 getSpellSize()
    {
      return new Vector2(200, 150);
    }

    protected virtual int getDamage()
    {
      return 2;
    }

    protected virtual float getSingleSpellInterval()
    {
      return 0.125f + MathUtils.Random();
    }

    protected virtual void addBuffToMonster(DEFMonster mon)
    {
    }
  }

  //////////////////////////////////////////////
  ///冰火球
  //////////////////////////////////////////////
  public class DEFSpellIceball : DEFSpellFireball
  {
    /// <summary>
    /// Same pattern with 8 strikes per wave, a 200x200 box and 0 damage; each monster hit is frozen
    /// for 600 updates instead, and the 10 s wait keeps its icon longer.
    /// </summary>
    public DEFSpellIceball()
      : base()
    {
      _id = "baoxue";
      _waitDruation = 10;
    }


    protected override string getFlash()
    {
      return "binbaoA";
    }

    protected override void soundA()
    {
      PPSound.Sound("spell-iceballA");
    }

    protected override void soundB()
    {
      PPSound.Sound("spell-iceballB");
    }

    protected override Vector2 getSpellSize()
    {
      return new Vector2(200, 200);
    }

    protected override int getWave()
    {
      return 2;
    }

    protected override int getNum()
    {
      return 8;
    }

    protected override int getDamage()
    {
      return 0;
    }


    protected override float getSingleSpellInterval()
    {
      return 0.125f + MathUtils.Random();
    }

    /// <summary>
    /// On an already frozen monster this only restarts the 600-update countdown.
    /// </summary>
    protected override void addBuffToMonster(DEFMonster mon)
    {
      mon.freeze = 600;
    }

    protected override string getSfxOnGroundFlash()
    {
      return null;
    }
  }

  //////////////////////////////////////////////
  ///闪电
  //////////////////////////////////////////////
  public class DEFSpellLightning : DEFSpellFireball
  {
    /// <summary>
    /// Three waves of 5 strikes, a 100x100 box and 1 damage, with no shake, no second sound and no
    /// ground movie.
    /// </summary>
    public DEFSpellLightning()
      : base()
    {
      _id = "dianji";
      _waitDruation = 10;
    }

    protected override void shakeMap()
    {

    }

    protected override string getFlash()
    {
      return "sandian";
    }

    protected override void soundA()
    {
      PPSound.Sound("spell-lightningA");
    }

    protected override void soundB()
    {

    }

    protected override Vector2 getSpellSize()
    {
      return new Vector2(100, 100);
    }

    protected override int getWave()
    {
      return 3;
    }

    protected override int getNum()
    {
      return 5;
    }

    protected override int getDamage()
    {
      return 1;
    }


    protected override float getSingleSpellInterval()
    {
      return 0.125f + MathUtils.Random();
    }

    protected override string getSfxOnGroundFlash()
    {
      return null;
    }
  }
  /////////////////////////////////////////////////////
  ///加速
  ////////////////////////////////////////////////////
  public class DEFSpellHaste : DEFSpell
  {
    public DEFSpellHaste()
      : base()
    {
      _id = "jiasu";
    }

    /// <summary>
    /// Hastes every living monster for 300 updates, which also cancels any slow.
    /// </summary>
    public override void castSpell()
    {
      foreach (DEFMonster mon in new System.Collections.Generic.List<DEFMonster>(this._map.monstersLayer.monsters))
      {
        if (mon.hp <= 0)
        {
          continue;
        }
        mon.haste = 300;
      }
    }
  }
  /////////////////////////////////////////////////////
  ///减速
  ////////////////////////////////////////////////////
  public class DEFSpellSlow : DEFSpell
  {
    public DEFSpellSlow()
      : base()
    {
      _id = "jiansu";
    }

    public override void castSpell()
    {
      foreach (DEFMonster mon in new System.Collections.Generic.List<DEFMonster>(this._map.monstersLayer.monsters))
      {
        if (mon.hp <= 0)
        {
          continue;
        }
        // Half speed for 1200 updates, which also cancels any haste.
        mon.slow = 1200;
      }
    }
  }
  /////////////////////////////////////////////////////
  ///魔法盾
  ////////////////////////////////////////////////////
  public class DEFSpellShield : DEFSpell
  {
    public DEFSpellShield()
      : base()
    {
      _id = "mofadun";
    }

    public override void castSpell()
    {
      foreach (DEFMonster mon in new System.Collections.Generic.List<DEFMonster>(this._map.monstersLayer.monsters))
      {
        if (mon.hp <= 0)
        {
          continue;
        }
        // One charge each; a monster that is already shielded is set back to 1, not stacked.
        mon.shield = 1;
      }
    }
  }
}
