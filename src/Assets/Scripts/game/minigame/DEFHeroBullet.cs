/*
 * A projectile node that travels right along one line at 400 units per second and damages each
 * monster on that line once as it passes. It removes itself after leaving the right side of the
 * screen. Every frame it scans the monsters layer's list and spawns a self-removing hit effect for
 * each new hit.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BBGamelib;
using game.minigame;

namespace game.minigame
{
    public class DEFHeroBullet : CCNodeRGBA
    {
        private const float SPEED = 400f;
        private DEFMap _map;
        private BBFlashMovie _mc;
        private int _line;
        private Vector2 _wSize;
        
        /// <summary>
        /// Monsters already hit, so the bullet pierces through a monster without damaging it again.
        /// </summary>
        private List<DEFMonster> _attackedMonsters;
        
        public DEFHeroBullet (DEFMap map, int line)
        {
            cascadeColorEnabled = true;
            
            _line = line;
            _map = map;
            
            _mc = Flash.GetMovie(Flash.BATTLE, "zhujie_ilXX");
            _mc.loop = true;
            _mc.play();
            _mc.view.scaleX = -1;
            
            addChild(_mc.view);
            
            _wSize = CCDirector.sharedDirector.winSize;
            
            _attackedMonsters = new List<DEFMonster>();
            
            scheduleUpdateWithPriority(0);
        }
        
        public override void update(float dt)
        {
            float delta = SPEED * dt;
            positionX += delta;
            // Removed once its x minus the movie's right bound passes the window width, as judged
            // by FloatUtils.Big.
            if (FloatUtils.Big(positionX - _mc.bounds.xMax, _wSize.x)) {
                unscheduleUpdate();
                removeFromParent();
            }
            
            // Iterates a copy, so the loop is unaffected if the list changes during takeDamage.
            foreach (DEFMonster m in new List<DEFMonster>(_map.monstersLayer.monsters)) {
                if (_attackedMonsters.Contains(m)) {
                    continue;
                }
                if (m.line != _line) {
                    continue;
                }
                
                float dis = Mathf.Abs(m.positionX - positionX);
                // The hit window is 10 units either side; at 60 fps one frame moves the bullet
                // about 6.7 units, so it cannot step over a monster standing still.
                if (FloatUtils.Small(dis, 10)) {
                    PPSound.Sound("atk-claw");
                    m.takeDamage(1);
                    _attackedMonsters.Add(m);

                    BBFlashMovie hitSfx = Flash.GetMovie (Flash.BATTLE, "xixuegui_ilXX");
                    hitSfx.loop = false;
                    hitSfx.play(afterHitSfx);
                    // Random rotation makes repeated hit effects look different.
                    hitSfx.view.rotation = UnityEngine.Random.Range(0, 360);
                    hitSfx.view.position = position;
                    hitSfx.view.zOrder = zOrder + 1;
                    _map.monstersLayer.addChild(hitSfx.view, 100);
                }
            }
        }

        private void afterHitSfx(BBFlashMovie sfx)
        {
            sfx.view.removeFromParent();
        }
    }
}
