/*
 * Drives the player character: a mirrored Flash movie that stands on one of five lines. It plays a
 * three-hit tap combo, a hold-to-charge shot that spawns a DEFHeroBullet, and animated moves
 * between lines. Playback uses label ranges on one movie, and labels reached during playback call
 * onAttackEvent, which opens the window for a queued hit, toggles isAttacking and fires bullets.
 * onAttackEnd either chains the next combo hit or returns to wait. The charge flow is called from
 * outside in order: savingAttackPrepare, savingAttackCompleted, then savingAttack or
 * unfinishedSaveingAttack.
 */
using System;

using UnityEngine;

using BBGamelib;

namespace game.minigame
{
    public class DEFHero
    {
        /// <summary>
        /// Current animation state; attack() starts a new combo only from wait, and DEFHeroControl
        /// counts its charge timer only in wait.
        /// </summary>
        public enum MovieStatus {
            wait,
            atk01,
            atk02,
            atk03,
            atk04Pre,
        }
        
        private DEFMap _map;
        
        private BBFlashMovie _movie;
        /// <summary>
        /// Line index 0–4 the hero stands on; its y inside the monsters layer is 30 + 100 * line.
        /// </summary>
        private int _currentLine;
        
        private MovieStatus _mcStatus;
        
        /// <summary>
        /// Set when an "atNNA" frame label is reached; while true, a tap during an attack is queued
        /// in _hasNextAtk and played by onAttackEnd.
        /// </summary>
        private bool _isAcceptNextAtk;
        private bool _hasNextAtk;
        private bool _isAttacking;
        private bool _isMoving;
        /// <summary>
        /// Absolute local x of the movie's "hit" child, read when an attack's A label is reached.
        /// </summary>
        private float _attackDistance;
        
        /// <summary>
        /// Preparing covers the at04→A lead-in, prepared covers the looping A–reA charge,
        /// _canSavingAttack turns true 0.17 s after savingAttackCompleted, and _toShoot makes the
        /// next "shoot" label spawn a bullet.
        /// </summary>
        private bool _isSavingAttackPreparing;
        private bool _isSavingAttackPrepared;
        private bool _canSavingAttack;
        private bool _toShoot;
        
        /// <summary>
        /// Charge-complete effect attached to the hero view; null when it is not showing.
        /// </summary>
        private BBFlashMovie _savingSfx;
        
        public DEFHero (DEFMap map)
        {
            _map = map;
            
            _movie = Flash.GetMovie(Flash.MONSTERS, "zhujie");
            _movie.view.scaleX = -1;
            
            // Starts on the middle of the five lines; setLine snaps there without a tween and
            // begins the wait loop.
            _currentLine = 2;
            setLine(_currentLine);
            
            _movie.addFrameEventListener(this, onAttackEvent);
            
            _canSavingAttack = false;
        }
        
        public CCNode view {
            get { return _movie.view; }
        }
        
        public MovieStatus mcStatus {
            get { return _mcStatus; }
        }
        
        public bool isAttacking {
            get { return _isAttacking; }
        }
        
        public bool isMoving {
            get { return _isMoving; }
        }
        
        public float attackDistance {
            get { return _attackDistance; }
        }
                
        public bool isSavingAttackPreparing {
            get { return _isSavingAttackPreparing; }
        }
        
        public bool isSavingAttackPrepared {
            get { return _isSavingAttackPrepared; }
        }
        
        public bool canSavingAttack {
            get { return _canSavingAttack; }
            set { _canSavingAttack = value; }
        }
        
        /// <summary>
        /// Loops the frames from the "wait" label up to the frame before "mov" and clears any
        /// queued or active attack state.
        /// </summary>
        public void wait()
        {
            _mcStatus = MovieStatus.wait;
            _movie.loop = true;
            
            cleanAttackFlags();
            
            int firstFrame = _movie.getFrame("wait");
            int lastFrame = _movie.getFrame("mov") - 1;
            _movie.gotoAndPlay(firstFrame, lastFrame);
            
            game.map.HeroLogic.ProcessHead(_movie, true);
        }
        
        /// <summary>
        /// A tap from wait starts hit one; a tap during an attack counts only once the current
        /// hit's A label has opened the accept window, and at most one follow-up is queued.
        /// </summary>
        public void attack()
        {
            if (_mcStatus == MovieStatus.wait) {
                attack01();
            } else if (_isAcceptNextAtk) {
                _hasNextAtk = true;
            }
        }
        
        /// <summary>
        /// Each combo hit plays once from its own label to the frame before the next hit's label,
        /// then hands control to onAttackEnd.
        /// </summary>
        private void attack01()
        {
            PPSound.Sound("hero-atk1");
            PPSound.Sound("atk-slash");
            
            cleanAttackFlags();
            
            _movie.loop = false;
            _mcStatus = MovieStatus.atk01;
            
            int firstFrame = _movie.getFrame("attack01");
            int lastFrame = _movie.getFrame("attack02") - 1;
            
            _movie.gotoAndPlay(firstFrame, lastFrame, onAttackEnd);
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }
        
        private void attack02()
        {
            PPSound.Sound("hero-atk2");
            PPSound.Sound("atk-slash");
            
            cleanAttackFlags();
            
            _mcStatus = MovieStatus.atk02;
            
            int firstFrame = _movie.getFrame("attack02");
            int lastFrame = _movie.getFrame("attack03") - 1;
            _movie.gotoAndPlay(firstFrame, lastFrame, onAttackEnd);
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }
        
        private void attack03()
        {
            PPSound.Sound("hero-atk3");
            PPSound.Sound("atk-claw");
            
            cleanAttackFlags();
            
            _mcStatus = MovieStatus.atk03;
            
            int firstFrame = _movie.getFrame("attack03");
            // The third hit stops before "at04", where the charge animation begins, so it never
            // plays into it.
            int lastFrame = _movie.getFrame("at04") - 1;
            _movie.gotoAndPlay(firstFrame, lastFrame, onAttackEnd);
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }
        
        /// <summary>
        /// Frame-label callback; events from any movie other than the hero's are ignored.
        /// </summary>
        private void onAttackEvent (BBFlashMovie mc)
        {
            if (mc == _movie) {
                if (mc.currentLabel == "at01A" ||
                    mc.currentLabel == "at02A" ||
                    mc.currentLabel == "at03A" ||
                    mc.currentLabel == "at04A") {
                    
                    _isAcceptNextAtk = true;      
                    _isAttacking = true;
                    
                    // Absolute value because the movie is mirrored, so the hit point's x is
                    // negative in local space.
                    _attackDistance = Mathf.Abs(_movie.getChildByInstanceName("hit").view.positionX);
                    
                } else if (mc.currentLabel == "at01B" ||
                           mc.currentLabel == "at02B" ||
                           mc.currentLabel == "at03B" ||
                           mc.currentLabel == "at04B") {
                    
                    _isAttacking = false;
                    
                } else if (mc.currentLabel == "shoot" && _toShoot) {
                    
                    // Cleared before spawning, so one savingAttack call yields one bullet.
                    _toShoot = false;
                    
                    CCDebug.Log("currentLine={0}", _currentLine);
                    
                    DEFHeroBullet bullet = new DEFHeroBullet(_map, _currentLine);
                    bullet.position = _map.monstersLayer.convertToNodeSpace ( mc.getChildByInstanceName("hit").view.convertToWorldSpace(Vector2.zero) );
                    
                    bullet.positionY = mc.getChildByInstanceName("hit").view.positionY + lineToPositionY(_currentLine);
                    // Shares the hero's zOrder so it layers with monsters on the same line.
                    bullet.zOrder = view.zOrder;
                    _map.monstersLayer.addChild(bullet);
                }
            }
        }
        
        /// <summary>
        /// With a queued tap, atk01 leads to attack02, atk02 to attack03, and atk03 or any other
        /// status restarts at attack01; without one the hero returns to wait.
        /// </summary>
        private void onAttackEnd(BBFlashMovie mc)
        {
            _isAttacking = false;
            if (_hasNextAtk) {
                if (_mcStatus == MovieStatus.atk01) {
                    attack02();
                } else if (_mcStatus ==  MovieStatus.atk02) {
                    attack03();
                } else {
                    attack01();
                }
            } else {
                wait();
            }
        }

        private void cleanAttackFlags()
        {
            _isAcceptNextAtk = false;
            _hasNextAtk = false;
            _isAttacking = false;
        }
        
        /// <summary>
        /// Starts the charge by playing "at04" to "A" once; onSavingAttackPrepareEnd then loops it,
        /// and status atk04Pre stops both attack() and the controller's charge timer from starting
        /// anything new.
        /// </summary>
        public void savingAttackPrepare()
        {
            PPSound.Sound("hero-poweratk");
            
            _toShoot = false;
            
            _isSavingAttackPreparing = true;
            _isSavingAttackPrepared = false;

            // Readiness is granted only later, by savingCompletedSound.
            _canSavingAttack = false;
            
            _movie.loop = false;
            _movie.gotoAndPlay("at04", "A", onSavingAttackPrepareEnd);
            _mcStatus = MovieStatus.atk04Pre;
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }

        /// <summary>
        /// Switches to the looping A–reA range and marks the charge as prepared, which starts
        /// DEFHeroControl's 0.4 s prepare timer.
        /// </summary>
        private void onSavingAttackPrepareEnd(BBFlashMovie mc)
        {
            _isSavingAttackPreparing = false;
            _isSavingAttackPrepared = true;
            
            _movie.loop = true;
            _movie.gotoAndPlay("A", "reA");
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }
        
        /// <summary>
        /// Releases a full charge: plays from "reA" to the last frame with _toShoot set, so the
        /// "shoot" label spawns a bullet, and onAttackEnd then returns to wait or chains a queued
        /// hit.
        /// </summary>
        public void savingAttack()
        {
            PPSound.Sound("atk-slash");
            
            _toShoot = true;
            
            _isSavingAttackPrepared = false;
            _canSavingAttack = false;
            
            _movie.loop = false;

            int firstFrame = _movie.getFrame("reA");
            int lastFrame = _movie.totalFrames - 1;
            _movie.gotoAndPlay(firstFrame, lastFrame, onAttackEnd);
            
            // Cleared after the playback call, so no follow-up carries over from before the
            // release.
            cleanAttackFlags();

            // Reported as atk01, so a tap queued during this animation continues the combo with
            // attack02.
            _mcStatus = MovieStatus.atk01;
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }
        
        /// <summary>
        /// Called once the charge has been held long enough: a tagged action plays the sound and
        /// sets canSavingAttack after 0.17 s, and a one-shot effect plays on the hero and removes
        /// itself.
        /// </summary>
        public void savingAttackCompleted()
        {
            CCAction action = CCSequence.Actions(new CCDelayTime(0.17f),
                                                 new CCCallBlock(savingCompletedSound));
            // Tag 999 lets unfinishedSaveingAttack cancel the pending readiness callback.
            action.tag = 999;
            view.runAction(action);
            
            _savingSfx = Flash.GetMovie(Flash.BATTLE, "zhujie_il");
            _savingSfx.loop = false;
            // Placed 80 units along x in the hero view's space and drawn above the movie at z 100.
            _savingSfx.view.position = new Vector2(80, 0);
            
            _movie.view.addChild(_savingSfx.view, 100);
            
            _savingSfx.play( (mc) => {
                _savingSfx.view.removeFromParent();
                _savingSfx = null;
            } );
        }
        
        private void savingCompletedSound()
        {
            PPSound.Sound("hitfire");
            _canSavingAttack = true;
        }
        
        /// <summary>
        /// Release before the charge is ready: cancels pending readiness, removes the effect, and
        /// plays the rest of the movie from the current frame without shooting, since
        /// savingAttackPrepare cleared _toShoot.
        /// </summary>
        public void unfinishedSaveingAttack()
        {
            view.stopActionByTag(999);
            
            PPSound.Sound("hero-atk1");
            PPSound.Sound("atk-slash");
            
            if (_savingSfx != null) {
                _savingSfx.view.removeFromParent();
                _savingSfx = null;
            }
            
            _canSavingAttack = false;
            _isSavingAttackPreparing = false;
            _isSavingAttackPrepared = false;
            
            _movie.loop = false;

            int firstFrame = _movie.currentFrame;
            int lastFrame = _movie.totalFrames - 1;
            _movie.gotoAndPlay(firstFrame, lastFrame, onAttackEnd);
            
            cleanAttackFlags();

            _mcStatus = MovieStatus.atk01;
            
            game.map.HeroLogic.ProcessHead(_movie, false);
        }
        
        public void moveUp()
        {
            _currentLine = Math.Min(4, _currentLine + 1);
            moveToLine(_currentLine);
        }
        
        public void moveDown()
        {
            _currentLine = Math.Max(0, _currentLine - 1);
            moveToLine(_currentLine);
        }

        private void moveToLine(int line, bool hasSound=true)
        {
            if (hasSound) {
                PPSound.Sound("move");
            }
            
            view.zOrder = 10;
            _isMoving = true;
            
            cleanAttackFlags();
            
            float positionX = 100f;
            float positionY = lineToPositionY(line);
            
            _movie.view.runAction(CCSequence.Actions(new CCMoveTo(0.3f, new Vector2(positionX, positionY)),
                                                 new CCCallBlock(() => {
                                                        _isMoving = false;
                                                        _currentLine = line;
                                                        
                                                        _mcStatus = MovieStatus.wait;
                                                        
                                                        view.zOrder = 5 - line;
                                                 }))
                                  );
            
            // Only a waiting hero plays the mov–magic run cycle, which returns to wait; during an
            // attack the current animation keeps playing while the body slides.
            if (_mcStatus == MovieStatus.wait) {
                int firstFrame = _movie.getFrame("mov");
                int lastFrame = _movie.getFrame("magic") - 1;
                _movie.gotoAndPlay(firstFrame, lastFrame, (mc) => {
                    wait();
                });
                
                game.map.HeroLogic.ProcessHead(_movie, false);
            }
        }
        
        /// <summary>
        /// Immediate placement used at construction; it also starts the wait loop.
        /// </summary>
        private void setLine(int line)
        {
            _isMoving = true;
            cleanAttackFlags();
            
            float positionX = 100f;
            float positionY = lineToPositionY(line);
            
            _movie.view.position = new Vector2(positionX, positionY);
            
            _isMoving = false;
            _currentLine = line;
            
            view.zOrder = 5 - line;

            wait();
        }

        private float lineToPositionY(int line)
        {
            float positionY = 30f + 100f * line;
            return positionY;
        }
        
        /// <summary>
        /// The hero origin's x in world coordinates.
        /// </summary>
        public float getHeroMcPositionX()
        {
            return _movie.view.convertToWorldSpace(Vector2.zero).x;
        }
        
        public int getHeroLine()
        {
            return _currentLine;
        }
    }
}
