/*
 * Builds the city-attack battle map from the fixed city-war wall layout, with a BlockLayer built
 * with its flag set to true. It draws the city movie and places two archer towers whose running
 * state follows the map's own lifecycle. start and resume start the towers after the base map
 * does, and stop and pause stop them after the base map. turnOffTowers and turnOnTowers switch
 * both towers together.
 */
using game.model;
using UnityEngine;
using BBGamelib;

namespace game.battle
{
    //攻击城市地图
    public class MapToCity : Map
    {
        private ArcherTower _tower1;
        private ArcherTower _tower2;

        public MapToCity(Army heroArmy, Army enemyArmy, Theme theme, int cityLevel, byte[][] tiles = null)
            : base(heroArmy, enemyArmy, theme, tiles)
        {
            // A horizontal offset shared by the city and the towers: -10 normally, or +10 at
            // 1136x640.
            float diffX = -10f;

            if (Resolution.Type == kResolution.k1136x640)
            {
                //1136时再向右移动20
                diffX += 20f;
            }

            var movie = Flash.GetMovie(Flash.ATTCITY, "cheng");
            movie.gotoAndStop(0);
            var city = movie.view;
            var size = CCDirector.sharedDirector.winSize;

            // Puts the city's left bounds edge at screen centre plus the offset, and its y 40
            // above centre.
            city.positionX = size.x / 2f - movie.bounds.xMin + diffX;
            city.positionY = size.y / 2f + 40f;
            addChild(city);

            // The tower column is two tile widths right of screen centre plus the same offset. The
            // towers sit 190 above and 220 below the city's y.
            float col1X = size.x / 2f + MapUtils.TileSize.x * 2 + diffX;

            _tower1 = new ArcherTower(this, cityLevel);
            _tower1.view.positionX = col1X;
            _tower1.view.positionY = size.y / 2f + 40 + 190;
            addChild(_tower1.view);

            _tower2 = new ArcherTower(this, cityLevel);
            _tower2.view.positionX = col1X;
            _tower2.view.positionY = size.y / 2f + 40 - 220;
            addChild(_tower2.view);
        }
        protected override byte[][] generateBlocks(int rows, int cols)
        {
            return MapGenerator.GenerateBlocksForCityWar(rows, cols);
        }

        protected override BlockLayer generateBlocksLayer(byte[][] tiles, Theme theme)
        {
            return new BlockLayer(tiles, theme, true) { nameInHierarchy = "BlockLayer" };
        }

        public void turnOffTowers()
        {
            _tower1.turnOff();
            _tower2.turnOff();
        }

        public void turnOnTowers()
        {
            _tower1.turnOn();
            _tower2.turnOn();
        }

        public override void start()
        {
            base.start();
            _tower1.start();
            _tower2.start();
        }
        public override void stop()
        {
            base.stop();
            _tower1.stop();
            _tower2.stop();
        }
        public override void resume()
        {
            base.resume();
            _tower1.start();
            _tower2.start();
        }
        public override void pause()
        {
            base.pause();
            _tower1.stop();
            _tower2.stop();
        }
    }
}
