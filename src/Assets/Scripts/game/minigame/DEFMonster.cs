/*
 * Drives one enemy that walks left along a lane toward a goal x. The constructor picks a size,
 * scales the movie, and derives HP and speed, then builds an HP bar. A per-frame update moves the
 * monster, lets the hero on the same lane damage it, and counts down freeze, slow and haste.
 * takeDamage is the shared damage path for hero hits and spells. It swaps in a hit movie that
 * pauses update until the movie finishes. On death it removes the monster from the map's monster
 * list, and the end of the death movie may hand a spell drop to the spells layer. Buff setters
 * start their overlay movies only when a counter goes from zero to nonzero, and slow and haste
 * cancel each other.
 */
using UnityEngine;
using System;
using BBGamelib;
using game.model;
using SimpleJSON;
namespace game.minigame
{
  public class DEFMonster : CCNodeRGBA
  {
    private DEFMap _map;
    private string _type;
    private string _flash;
    private int _hp;
    private int _maxHp;
    private float _speed;
    private int _size;

    private BBFlashMovie _mc;
    private BBFlashMovie _attackedMovie;
    /// <summary>
    /// Only the x of this target is used: update compares positionX against it each frame.
    /// </summary>
    private Vector2 _toPosition;
    /// <summary>
    /// True from a hit until the hit movie finishes. update returns at once meanwhile, so movement,
    /// hero hits and buff countdowns all pause.
    /// </summary>
    private bool _isAttacked;

    private int _line;
    private Rect _viewBounds;

    private CCNodeRGBA _hpProgress;
    private CCSprite _hpBanner;

    /// <summary>
    /// Buff counters are decremented once per update call, so they count frames rather than
    /// seconds; zero means inactive.
    /// </summary>
    private int _freeze;
    private int _slow;
    private int _haste;
    /// <summary>
    /// Number of remaining hits that each lose one point of damage.
    /// </summary>
    private int _shield;

    private BBFlashMovie _freezeBuff;
    private BBFlashMovie _slowBuff;
    private BBFlashMovie _hasteBuff;

    public DEFMonster(DEFMap map, string type, float speedScale, int hpBonus)
    {
      cascadeColorEnabled = true;

      _map = map;
      _type = type;
      JSONNode data = DataManager.Instance.monstersAsset[type];
      _flash = data["flash"].Value;

      _mc = Flash.GetMovie(Flash.MONSTERS, data["flash"].Value);
      _mc.loop = true;
      _mc.gotoAndPlay("mov_start", "mov_end");
      this.addChild(_mc.view);
      _size = 1;
      // Only types 15 to 17 and 19 to 20 can be large; size feeds maxHp and the HP bar width.
      if (type == "15" || type == "16" || type == "17")
      {
        _size = 2;
      }
      else if (type == "19" || type == "20")
      {
        _size = 3;
      }
      if (_size > 1)
      {
        // 80% of large monsters are downgraded to size 1. The scale is then capped so the movie is
        // at most 140 units tall for size 1 or 180 for size 2; e.g. a 280-tall movie at size 1
        // gets scale 0.5. Size 3 keeps the movie's own scale.
        if (UnityEngine.Random.Range(0, 100) < 80)
        {
          _size = 1;
        }
        if (_size == 1)
        {
          _mc.view.scale = Mathf.Min(1, 140 / _mc.bounds.size.y);
        }
        if (_size == 2)
        {
          _mc.view.scale = Mathf.Min(1, 180 / _mc.bounds.size.y);
        }
      }

      // E.g. size 2 with hpBonus 1 gives 4 HP, and each hero hit removes 1.
      _maxHp = _size + 1 + hpBonus;
      _hp = _maxHp;

      // update multiplies this by dt, so the value is in units per second.
      _speed = data["speed"].AsFloat * MapUtils.TileSize.x / 1.5f * speedScale;
      // Bounds scaled once here and cached; spells read them through viewBounds for hit tests.
      _viewBounds = _mc.bounds;
      _viewBounds.min *= _mc.view.scale;
      _viewBounds.max *= _mc.view.scale;

      //血条
      _hpBanner = new CCSprite("hp-banner.png");
      _hpBanner.position = _mc.view.position + new Vector2(0, -3);
      // Bar width becomes _size * 100 units, whatever the image width.
      _hpBanner.scaleX = _size * 100 / _hpBanner.contentSize.x;
      _hpBanner.scaleY = 0.5f;
      _hpBanner.opacityModifyRGB = false;
      _hpBanner.cascadeOpacityEnabled = true;
      this.addChild(_hpBanner, 10);

      _hpProgress = new CCSprite("hp-left.png");
      _hpProgress.opacityModifyRGB = false;
      // A bottom-left anchor makes scaling X shrink the bar toward its left end.
      _hpProgress.anchorPoint = new Vector2(0, 0);
      _hpBanner.addChild(_hpProgress);

      _hpBanner.opacity = 120;
      // Hidden until the first damage; updateHp reveals it.
      _hpBanner.visible = false;

      this.updateHp();

      this.scheduleUpdateWithPriority(1);
    }

    public int hp
    {
      get
      {
        return _hp;
      }
    }

    public Rect viewBounds
    {
      get
      {
        return _viewBounds;
      }
    }

    public int line
    {
      get
      {
        return _line;
      }
      set
      {
        _line = value;
      }
    }

    /// <summary>
    /// Places the monster at the start; only endPos.x matters afterwards.
    /// </summary>
    public void setPath(Vector2 startPos, Vector2 endPos)
    {
      this.position = startPos;
      _toPosition = endPos;
    }

    public override void update(float dt)
    {
      if (_isAttacked)
      {
        return;

      }
      if (_hp <= 0)
      {
        return;
      }
      DEFHero hero = _map.heroLayer;
      // The hero deals damage only when it stands attacking, not moving, on the same line. The
      // _isAttacked flag set by takeDamage then blocks further hits until the hit movie ends.
      if (hero.getHeroLine() == _line && hero.isAttacking && !hero.isMoving)
      {
        // Left edge of the visible movie in parent space, compared with the hero's movie x; type
        // 19 moves that edge 150 scaled units to the right.
        float mcX = this.positionX + this._mc.bounds.xMin * this._mc.view.scale;
        if (_type == "19")
        {
          mcX += 150 * this._mc.view.scale;
        }
        float dist = Mathf.Abs(mcX - hero.getHeroMcPositionX());
        if (FloatUtils.ES(dist, hero.attackDistance))
        {
          BBFlashMovie sfx = Flash.GetMovie(Flash.BATTLE, "xixuegui_ilXX");
          sfx.loop = false;
          sfx.play(this.afterHitSfx);
          sfx.view.rotation = UnityEngine.Random.Range(0, 360);
          // Hit effect at the monster's mid-height, with up to 10 units of random offset on each
          // axis.
          sfx.view.position = new Vector2(0, _mc.bounds.size.y / 2 * this._mc.view.scale) + new Vector2(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10));
          this.addChild(sfx.view, 100);
          takeDamage(1);
        }
      }
      if (_slow > 0)
      {
        _slow--;
        if (_slow == 0)
        {
          cancelSlow();
        }
      }
      if (_haste > 0)
      {
        _haste--;
        if (_haste == 0)
        {
          cancelHaste();
        }
      }
      // Freeze is checked after slow and haste, so those keep counting down while frozen; it
      // returns before any movement.
      if (_freeze > 0)
      {
        _freeze--;
        if (_freeze == 0)
        {
          cancelFreeze();
        }
        return;
      }
      float realSpeed = this.getRealSpeed();
      float distance = realSpeed * dt;

      this.positionX -= distance;
      // Reaching the goal costs one life, stops updates and takes the monster out of the list that
      // spells iterate.
      if (FloatUtils.ES(this.positionX, this._toPosition.x))
      {
        DEFData.Instance.life--;
        this.unscheduleUpdate();
        this._map.monstersLayer.monsters.Remove(this);
      }
    }

    /// <summary>
    /// Slow halves, freeze zeroes and haste doubles; e.g. a base of 60 under slow gives 30. The
    /// slow and haste setters cancel each other, so those two are never both active.
    /// </summary>
    private float getRealSpeed()
    {
      float speed = _speed;
      if (_slow > 0)
      {
        speed /= 2;
      }
      if (_freeze > 0)
      {
        speed = 0;
      }
      if (_haste > 0)
      {
        speed *= 2;
      }
      return speed;
    }

    private void afterHitSfx(BBFlashMovie sfx)
    {
      sfx.view.removeFromParent();
    }

    /// <summary>
    /// Hit movie finished: resume update and show the main movie again.
    /// </summary>
    private void afterAttacked(BBFlashMovie mc)
    {
      if (this._attackedMovie != null)
      {
        this._isAttacked = false;
        this._mc.view.visible = true;
        this._attackedMovie.view.removeFromParent();
        this._attackedMovie = null;
      }
    }

    /// <summary>
    /// Death movie finished: wait 0.7 s, fade for 0.3 s, then remove the node. If the spells layer
    /// has a spell ready, a 50% roll drops one at this monster.
    /// </summary>
    private void afterDead(BBFlashMovie mc)
    {
      this.unscheduleUpdate();
      this.cascadeOpacityEnabled = true;
      this.runAction(
        CCSequence.Actions(
          new CCDelayTime(0.7f),
          new CCFadeOut(0.3f),
          new CCRemove()
        )
      );

      if (_map.spellsLayer.isSpellReady && UnityEngine.Random.Range(0, 100) < 50)
      {
        _map.spellsLayer.popRandomSpellFromMon(this);
      }
    }

    /// <summary>
    /// Once shown, the bar stays visible. Its fill is hp/maxHp clamped at 0; e.g. 1 of 3 HP gives
    /// 0.33.
    /// </summary>
    public void updateHp()
    {
      if (_hp < _maxHp)
      {
        _hpBanner.visible = true;
      }
      _hpProgress.scaleX = 1.0f * Mathf.Max(_hp, 0) / this._maxHp;
    }

    /// <summary>
    /// A shield charge absorbs one point, e.g. damage 2 against shield 1 costs 1 HP, and the shield
    /// effect replays.
    /// </summary>
    public void takeDamage(int damage)
    {
      if (_shield > 0)
      {
        _shield--;
        damage--;
        this.showShield();
      }

      this._hp -= damage;
      this._isAttacked = true;
      // Repeated hits during the hit movie reuse it and restart its playback rather than adding
      // another.
      if (this._attackedMovie == null)
      {
        this._attackedMovie = Flash.GetMovie(Flash.MONSTERS, this._flash + "_behit");
        this._attackedMovie.view.position = this._mc.view.position;
        this._attackedMovie.view.scale = _mc.view.scale;
        this.addChild(this._attackedMovie.view, 1);
        this._mc.view.visible = false;
      }
      this._attackedMovie.play(this.afterAttacked);

      // On death, buffs are cleared and the monster leaves the list. Spells loop over a copy of
      // the list, so this removal during their loop is tolerated.
      if (this._hp <= 0)
      {
        this.cancelBuffs();
        DEFData.Instance.killed++;
        this._mc.loop = false;
        this._mc.gotoAndPlay("die_start", "die_end", this.afterDead);
        this._map.monstersLayer.monsters.Remove(this);
      }
      this.updateHp();
    }

    private void cancelBuffs()
    {
      this.cancelFreeze();
      this.cancelSlow();
      this.cancelHaste();
    }

    /// <summary>
    /// The overlay starts only on a change from 0 to nonzero. Setting freeze again while frozen
    /// only resets the countdown, as the ice spell does with 600.
    /// </summary>
    public int freeze
    {
      get
      {
        return _freeze;
      }
      set
      {
        if (this._freeze == 0 && value != 0)
        {
          if (_freezeBuff == null)
          {
            this._freezeBuff = Flash.GetMovie(Flash.SPELLS, "binbaoB");
            this._freezeBuff.loop = false;
            // Plays frames 0 to 11 once, then repeateFreezeBuffMc loops the A to rec section.
            _freezeBuff.gotoAndPlay(0, 11, repeateFreezeBuffMc);
            this.addChild(this._freezeBuff.view, 10);
          }
          else
          {
            this._freezeBuff.loop = false;
            _freezeBuff.gotoAndPlay(0, 11, repeateFreezeBuffMc);
          }
        }
        _freeze = value;
      }
    }

    private void repeateFreezeBuffMc(BBFlashMovie mc)
    {
      _freezeBuff.loop = true;
      _freezeBuff.gotoAndPlay("A", "rec");
    }

    private void cancelFreeze()
    {
      this._freeze = 0;
      if (this._freezeBuff != null)
      {
        this._freezeBuff.loop = false;
        // Plays the remaining frames once and removes the movie. The field is cleared now, so a
        // later freeze creates a fresh overlay.
        this._freezeBuff.gotoAndPlay(this._freezeBuff.currentFrame, this._freezeBuff.totalFrames - 1, this.onMcEnded);
        this._freezeBuff = null;
      }
    }

    public int slow
    {
      get
      {
        return _slow;
      }
      set
      {
        // On a change from 0 to nonzero, starts the looping speedDownB overlay and a one-shot
        // speedDownA effect.
        if (this._slow == 0 && value != 0)
        {
          if (this._slowBuff == null)
          {
            this._slowBuff = Flash.GetMovie(Flash.SPELLS, "speedDownB");
            this._slowBuff.loop = true;
            this._slowBuff.play();
            this.addChild(this._slowBuff.view, 10);
          }
          else
          {
            this._slowBuff.loop = true;
            this._slowBuff.play();
          }

          BBFlashMovie spellMc = Flash.GetMovie(Flash.SPELLS, "speedDownA");
          spellMc.loop = false;
          spellMc.play(this.onMcEnded);
          this.addChild(spellMc.view, 10);
        }
        this._slow = value;
        // A nonzero slow cancels haste.
        if (this._slow != 0)
        {
          this.cancelHaste();
        }
      }
    }

    private void cancelSlow()
    {
      this._slow = 0;
      if (this._slowBuff != null)
      {
        // _slowBuff is cleared only after the 0.1 s fade, in onSlowEnded, so a slow applied within
        // that window takes the reuse branch.
        this._slowBuff.view.runAction(CCSequence.Actions(
          new CCFadeOut(0.1f),
          new CCCallBlock(this.onSlowEnded)
        ));
      }
    }

    private void onSlowEnded()
    {
      this._slowBuff.stop();
      this._slowBuff.view.removeFromParent();
      this._slowBuff = null;
    }

    public int haste
    {
      get
      {
        return _haste;
      }
      set
      {
        if (this._haste == 0 && value != 0)
        {
          if (this._hasteBuff == null)
          {
            this._hasteBuff = Flash.GetMovie(Flash.SPELLS, "speedUpB");
            this._hasteBuff.loop = true;
            this._hasteBuff.play();
            this.addChild(this._hasteBuff.view, 10);
          }
          else
          {
            this._hasteBuff.loop = true;
            this._hasteBuff.play();
          }

          BBFlashMovie spellMc = Flash.GetMovie(Flash.SPELLS, "speedUpA");
          spellMc.loop = false;
          spellMc.play(this.onMcEnded);
          this.addChild(spellMc.view, 10);
        }
        this._haste = value;
        // A nonzero haste cancels slow.
        if (this._haste != 0)
        {
          this.cancelSlow();
        }
      }
    }

    private void cancelHaste()
    {
      this._haste = 0;
      if (this._hasteBuff != null)
      {
        this._hasteBuff.view.runAction(CCSequence.Actions(
          new CCFadeOut(0.1f),
          new CCCallBlock(this.onHasteEnded)
        ));
      }
    }

    private void onHasteEnded()
    {
      this._hasteBuff.stop();
      this._hasteBuff.view.removeFromParent();
      this._hasteBuff = null;
    }

    public int shield
    {
      get
      {
        return _shield;
      }
      set
      {
        // The shield effect shows on a change from 0 to nonzero, and again on each hit absorbed in
        // takeDamage.
        if (this._shield == 0 && value != 0)
        {
          //显示
          this.showShield();
        }
        _shield = value;
      }
    }

    private void cancelShield()
    {
      _shield = 0;
    }

    private void showShield()
    {
      BBFlashMovie spellMc = Flash.GetMovie(Flash.SPELLS, "mofadun");
      spellMc.loop = false;
      spellMc.play(this.onMcEnded);
      // Raised to the monster's mid-height minus 10, then scaled so its height is the monster's
      // height plus 70, times the monster scale; e.g. a 100-tall monster with a 170-tall effect at
      // scale 1 gives 1.
      spellMc.view.positionY += this._mc.bounds.size.y / 2 * _mc.view.scale - 10;
      spellMc.view.scale = (_mc.bounds.size.y + 70) / spellMc.bounds.size.y * _mc.view.scale;
      this.addChild(spellMc.view, 10);
    }

    /// <summary>
    /// End callback shared by one-shot overlays to stop them and remove them from the node.
    /// </summary>
    private void onMcEnded(BBFlashMovie mc)
    {
      mc.stop();
      mc.view.removeFromParent();
      mc = null;
    }

  }

}
