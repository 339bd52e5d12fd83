/*
 * A battle map whose walls come from the random GenerateBlocks layout, with its block layer built
 * with the flag set to false; everything else is inherited from Map.
 */
using game.model;

namespace game.battle
{
    //攻打野怪、资源地图
    public class MapToEnemy : Map
    {
        public MapToEnemy(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles = null)
            : base(heroArmy, enemyArmy, theme, tiles)
        {
        }
        protected override byte[][] generateBlocks(int rows, int cols)
        {
            return MapGenerator.GenerateBlocks(rows, cols);
        }

        protected override BlockLayer generateBlocksLayer(byte[][] tiles, Theme theme)
        {
            return new BlockLayer(tiles, theme, false) { nameInHierarchy = "BlockLayer" };
        }
    }
}
