/*
 * Builds the sea-battle map. It keeps the random wall layout inherited from MapToEnemy but swaps
 * in a sea block layer, a themed sea background with a deck drawn over it, and its own bottom
 * banner. Both visual builders read the window size and add extra scaling or tiles only at
 * 1024x768.
 */
using game.model;
using UnityEngine;
using BBGamelib;
namespace game.battle
{
    //海战地图
    public class MapToSea : MapToEnemy
    {
        public MapToSea(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles = null)
            : base(heroArmy, enemyArmy, theme, tiles)
        {
        }

        protected override BlockLayer generateBlocksLayer(byte[][] tiles, Theme theme)
        {
            BlockLayer layer = new BlockLayerToSea(tiles);
            layer.nameInHierarchy = "BlockLayer";
            return layer;
        }

        protected override CCNode generateLand(Theme theme)
        {
            var size = CCDirector.sharedDirector.winSize;

            CCNodeRGBA node = new CCNodeRGBA();
            node.cascadeColorEnabled = true;

            var land = Flash.GetMovie(Flash.SEAWAR, "bg");

            // Frames per theme are Forest and Desert 0, Ice 1, Sky 2 and Fire 3. Any other theme
            // leaves the movie on whatever frame it already shows.
            if (theme == Theme.Forest || theme == Theme.Desert)
            {
                land.gotoAndStop(0);
            }
            else if (theme == Theme.Ice)
            {
                land.gotoAndStop(1);
            }
            else if (theme == Theme.Sky)
            {
                land.gotoAndStop(2);
            }
            else if (theme == Theme.Fire)
            {
                land.gotoAndStop(3);
            }

            node.addChild(land.view);

            var bg = Flash.GetMovie(Flash.SEAWAR, "jiaban");
            bg.gotoAndStop(0);
            node.addChild(bg.view);

            // At 1024x768, both pieces are stretched vertically by the window height over 640; for
            // example, a window height of 768 gives a scale of 1.2.
            if (Resolution.Type == kResolution.k1024x768)
            {
                land.view.scaleY = size.y / 640f;
                bg.view.scaleY = land.view.scaleY;
            }

            // Pins the land's bounds top to the window top and the deck's bounds bottom to y = 0,
            // both scaled by the land's scaleY.
            land.view.position = new Vector2(size.x / 2, size.y - land.bounds.yMax * land.view.scaleY);
            bg.view.position = new Vector2(size.x / 2, -bg.bounds.yMin * land.view.scaleY);

            return node;
        }

        protected override CCNode generateBottomBanner(Theme theme)
        {
            CCNodeRGBA node = new CCNodeRGBA();
            node.cascadeColorEnabled = true;

            var size = CCDirector.sharedDirector.winSize;
            var tileSize = MapUtils.TileSize;
            // Uses enough tile columns to cover the window width, rounded up. At 1024x768 each
            // column gets a tong movie centred in its tile at 0.6 tile heights, stretched 1.25
            // times vertically; at other resolutions the node stays empty.
            var cols = Mathf.CeilToInt(size.x / tileSize.x);

            node.contentSize = MapUtils.GridToPixels(2, cols);
            node.anchorPoint = new Vector2(0.5f, 0.5f);

            if (Resolution.Type == kResolution.k1024x768)
            {
                for (int i = 0; i < cols; i++)
                {
                    float x = (i + 0.5f) * tileSize.x;
                    var tile = Flash.GetMovie(Flash.SEAWAR, "tong");
                    tile.gotoAndStop(0);
                    tile.view.scaleY = 1.25f;
                    tile.view.position = new Vector2(x, tileSize.y * 0.6f);
                    node.addChild(tile.view);
                }
            }

            return node;
        }
    }
}
