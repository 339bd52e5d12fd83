/*
 * Sets up the fire wave layer for caves. The CaveWave factory passes cave movie names, seeds and a
 * 450 pixel wave width to the base. Each played tile gets a random tilt and scale.
 */
using System;
using UnityEngine;
using BBGamelib;

namespace game.map {
    public class CaveWaveLayer : FireWaveLayer {
        private CaveWaveLayer(
                MapLogic map
                , Vector2 randomRange
                , string flash
                , string mc
                , int delaySeed
                , int visibleSeed
                , float waveWidth
                , float waveHeight
            ) : base(map,randomRange,flash,mc,delaySeed,visibleSeed,waveWidth, waveHeight){
        }

        /// <summary>
        /// This is the only way to build the layer, since the constructor is private.
        /// </summary>
        public static CaveWaveLayer CaveWave(MapLogic map) {
            return new CaveWaveLayer(
                map
                , new Vector2(60f, 70f)
                , Flash.WAVE_CAVE
                , "ROCKA"
                , 20
                , 20
                , 450f
                , FireWaveLayer.DEFAULT_WAVE_HEIGHT
            );
        }

        protected override void playTile(BBFlashMovie tile, int row, int col) {
        	base.playTile(tile,row,col);
            // The integer Range excludes its upper bound, so the tilt is a whole number from -30
            // to 29.
            tile.view.rotation = UnityEngine.Random.Range(-30, 30);
            tile.view.scale = 0.6f + MathUtils.Random() * 0.4f;
        }
    }   
}
