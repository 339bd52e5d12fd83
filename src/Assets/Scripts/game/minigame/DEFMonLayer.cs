/*
 * Spawns monsters and ramps up difficulty over time. Its update adds a monster whenever the spawn
 * timer passes the current interval and fewer than 10 are listed. Every 45 s it advances DEFData's
 * wave and shortens the interval, then raises either monster speed or, on waves 5 and 10, monster
 * HP. DEFHeroBullet reads the monsters list for its hit checks.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using BBGamelib;

namespace game.minigame
{
    public class DEFMonLayer : CCNodeRGBA
    {
        /// <summary>
        /// Spawning pauses while the list holds 10 monsters.
        /// </summary>
        private const int MaxMonsterNumInScreen = 10;
        
        private const float GenMonsterStartInterval = 3f;
        private const float GenMonsterStartIntervalMin = 2f;
        private const float GenMonsterIntervalDelta = -0.5f;
        private const float MonsterSpeedScale = 0.8f;
        private const float MonsterSpeedDelta = 0.1f;
        private const float WaveInterval = 45f;
        
        private DEFMap _map;
        private int _hpBonus;
        private float _genMonsterInterval;
        private float _genMonsterElapsed;
        private float _waveElapsed;
        private float _monsterSpeedScale;
        
        private List<DEFMonster> _monsters;

        public DEFMonLayer (DEFMap map)
        {
            _map = map;
            _hpBonus = 0;
            _genMonsterInterval = GenMonsterStartInterval;
            // Starts part-way through the first 3 s interval, so the first monster arrives sooner.
            _genMonsterElapsed = 2f;
            _monsterSpeedScale = MonsterSpeedScale;
            _waveElapsed = 0;
            
            _monsters = new List<DEFMonster>();
            
            cascadeColorEnabled = true;
        }
        
        public List<DEFMonster> monsters {
            get { return _monsters; }
        }
        
        public void start()
        {
            scheduleUpdateWithPriority(0);
        }
        
        public void stop ()
        {
            unscheduleUpdate();
            // Pausing the hierarchy's timers freezes monsters mid-path.
            Cocos2dUtils.PauseTimersForHierarchy(this);
        }

        public override void update (float dt)
        {
            _genMonsterElapsed += dt;
            _waveElapsed += dt;
            
            if (FloatUtils.Big(_genMonsterElapsed, _genMonsterInterval) && _monsters.Count < MaxMonsterNumInScreen) {
                // The clamp runs only when a spawn fires: a wave can push the interval to 1.5 s,
                // one spawn then uses it, and the next interval is raised back to 2 s.
                _genMonsterInterval = Mathf.Max(_genMonsterInterval, GenMonsterStartIntervalMin);
                _genMonsterElapsed = 0;
                genMonster();
            }
            
            if (FloatUtils.Big(_waveElapsed, WaveInterval)) {
                DEFData.Instance.wave += 1;
                _waveElapsed = 0;

                _genMonsterInterval += GenMonsterIntervalDelta;
                
                // Example: waves 1–4 each add 0.1 speed (0.8 → 1.2), wave 5 adds 1 HP instead,
                // waves 6–9 add speed again, and wave 10 adds HP.
                if (DEFData.Instance.wave == 5 || DEFData.Instance.wave == 10) {
                    _hpBonus += 1;
                } else {
                    _monsterSpeedScale += MonsterSpeedDelta;
                }
            }
        }
        
        private void genMonster ()
        {
            int maxLevel = getMaxMonsterLevel();
            // Random.Range's upper bound is exclusive for ints, so level runs from 1 to maxLevel.
            int level = UnityEngine.Random.Range(1, maxLevel + 1);
            string monType = game.model.Army.GetRandomMonsterTypeOfLevel(level, UnityEngine.Random.Range(0, 100000), game.model.MapModel.kType.any, true);
            DEFMonster mon = new DEFMonster (_map, monType, _monsterSpeedScale, _hpBonus);
            addChild(mon);
            
            int line = UnityEngine.Random.Range(0, 5);
            float tposy = line * 100 + 30;
            // Starts 30 past the right window edge and ends 80 past the left edge, measured from
            // the monster's view bounds so it is fully off screen at both ends.
            float beginx = CCDirector.sharedDirector.winSize.x - mon.viewBounds.xMin + 30;
            float endx = -mon.viewBounds.xMax - 80;
            mon.setPath(new Vector2(beginx, tposy), new Vector2(endx, tposy));
            mon.line = line;
            // Same rule as the hero, so lower lines draw in front.
            mon.zOrder = 5 - line;
            
            _monsters.Add(mon);
        }
        
        private int getMaxMonsterLevel()
        {
            // Wave 0 allows level 1 only; the cap of 9 is reached from wave 8.
            int level = 1 + DEFData.Instance.wave;
            level = Math.Min(level, 9);
            return level;
        }
    }
}
