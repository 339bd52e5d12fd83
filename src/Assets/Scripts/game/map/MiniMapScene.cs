/*
 * Builds a standalone overview scene: a minimap image centred in the window, a themed tiled
 * background behind it, animated icons for the map's placements and hero, and cloud tiles over
 * blocks not yet visited. All placements are scaled so the map's rows fill 640 pixels of the
 * 1024-pixel image and centred by tileOffset. Fog is read from visitedTileTags, a grid of 5×5-tile
 * blocks that the static UpdateMapVisited marks as the hero moves. The exit button starts a
 * transaction whose callback frees the minimap assets and presents the main map scene again.
 */
using System;
using BBGamelib;
using UnityEngine;
using game.model;

namespace game.map
{
    public class MiniMapScene : CCLayer
    {
        const string IMAGE = "images/minimap";
        const string FLASH = "flashs/ui_minimap-swf.bytes";

        const int MINI_MAP_SPRITE_WIDTH = 1024;
        const int MINI_MAP_SPRITE_HEIGHT = 1024;
        const int MINI_MAP_CONTENT_HEIGHT = 640;

        private MapModel _mapModel;

        public MiniMapScene(MapModel mapModel)
        {
            loadLayer(mapModel);
        }

        public static CCScene Scene(MapModel mapModel)
        {
            MiniMapScene miniMapScene = new MiniMapScene(mapModel);

            CCScene scene = new CCScene();
            scene.addChild(miniMapScene);
            scene.nameInHierarchy = "scene";

            return scene;
        }

        public override void onEnter()
        {
            base.onEnter();

            // Closes the transaction opened when this scene was requested.
            PPTransaction.EndTransaction(this);
        }

        private void loadLayer(MapModel mapModel)
        {
            _mapModel = mapModel;

            // 1. background
            CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);   // 地图图片
            CCSprite mapSprite = new CCSprite(string.Format("minimap/{0}.png", mapModel.file));
            mapSprite.position = CCDirector.sharedDirector.winSize / 2;             // center
            this.addChild(mapSprite);

            // 2. placements : 节点的偏移坐标应考虑历险地图的缩放系数
            float tileScale = MINI_MAP_CONTENT_HEIGHT / (mapModel.rows * MapUtils.TileSize.y);
            float offsetX = (MINI_MAP_SPRITE_WIDTH - mapModel.cols * MapUtils.TileSize.x * tileScale) / 2;
            // Since the scaled rows always come to 640, offsetY is always (1024 - 640) / 2 = 192;
            // offsetX centres the columns the same way.
            float offsetY = (MINI_MAP_SPRITE_HEIGHT - mapModel.rows * MapUtils.TileSize.y * tileScale) / 2;
            Vector2 tileOffset = new Vector2(offsetX, offsetY);

            Vector2 bSizeInPixels = CCDirector.sharedDirector.winSize;
            Vector2 bTileSize = MapUtils.TileSize;
            // Enough whole tiles to cover the window, rounded up so the last row and column reach
            // the edges.
            int bRowsInBlock = Mathf.CeilToInt(bSizeInPixels.y / bTileSize.y);
            int bColsInBlock = Mathf.CeilToInt(bSizeInPixels.x / bTileSize.x);
            for (int r = 0; r < bRowsInBlock; ++r)
            {
                for (int c = 0; c < bColsInBlock; ++c)
                {
                    CCNode node = null;
                    if (_mapModel.theme == Theme.Sky)
                    {
                        node = new CCSprite("cloud00x.png");
                    }
                    else if (_mapModel.theme == Theme.Fire)
                    {
                        node = new CCSprite("sea.png");
                    }
                    else
                    {
                        node = new CCSprite("seaB_15.png");
                    }
                    node.position = new Vector2(c * bTileSize.x, r * bTileSize.y) + bTileSize * 0.5f;
                    // Enlarged 2% so neighbouring tiles overlap slightly; z -1 keeps them behind
                    // the minimap sprite.
                    node.scale *= 1.02f;
                    this.addChild(node, -1);
                }
            }

            // 城
            foreach (CityModel city in mapModel.cities)
            {
                BBFlashMovie movie = Flash.GetMovie(FLASH, "city");
                movie.play();
                // Subtracting bounds.yMin puts the movie's lowest point on the target; cities are
                // also shifted left by 1.5 scaled tiles, while the other placements shift by one.
                movie.view.position = getPlacementsPosition(city, tileScale, tileOffset) - new Vector2(MapUtils.TileSize.x * 1.5f * tileScale, movie.bounds.yMin);
                mapSprite.addChild(movie.view);
            }

            // 小屋
            foreach (VillageModel village in mapModel.villages)
            {
                BBFlashMovie movie = Flash.GetMovie(FLASH, "town");
                movie.play();
                movie.view.position = getPlacementsPosition(village, tileScale, tileOffset) - new Vector2(MapUtils.TileSize.x * tileScale, movie.bounds.yMin / 2);
                mapSprite.addChild(movie.view);
            }

            // 营地
            foreach (CampModel camp in mapModel.camps)
            {
                BBFlashMovie movie = Flash.GetMovie(FLASH, string.Format("head_{0}", DataManager.Instance.monstersAsset[camp.monsterId]["flash"].Value));
                movie.play();
                movie.view.position = getPlacementsPosition(camp, tileScale, tileOffset) - new Vector2(MapUtils.TileSize.x * tileScale, movie.bounds.yMin);
                mapSprite.addChild(movie.view);
            }

            // 传送门
            foreach (GateModel gate in mapModel.gates)
            {
                BBFlashMovie movie = Flash.GetMovie(FLASH, "didiong");
                movie.play();
                movie.view.position = getPlacementsPosition(gate, tileScale, tileOffset) - new Vector2(MapUtils.TileSize.x * tileScale, movie.bounds.yMin);
                mapSprite.addChild(movie.view);
            }

            // 陷阱
            foreach (TrapModel trap in mapModel.traps)
            {
                // Only traps already visited are drawn, using the same movie as gates.
                if (trap.isVisited)
                {
                    BBFlashMovie movie = Flash.GetMovie(FLASH, "didiong");
                    movie.play();
                    movie.view.position = getPlacementsPosition(trap, tileScale, tileOffset) - new Vector2(MapUtils.TileSize.x * tileScale, movie.bounds.yMin);
                    mapSprite.addChild(movie.view);
                }
            }

            // 巡逻怪
            foreach (EnemyModel enemy in mapModel.enemies)
            {
                // Beaten patrol enemies are left off.
                if (!enemy.beaten)
                {
                    BBFlashMovie movie = Flash.GetMovie(FLASH, "zhandou");
                    movie.play();
                    movie.view.position = getPlacementsPosition(enemy, tileScale, tileOffset) + new Vector2(-20, 25);
                    mapSprite.addChild(movie.view);
                }
            }

            // 船
            foreach (BoatModel boat in mapModel.boats)
            {
                BBFlashMovie movie = Flash.GetMovie(FLASH, "chuan");
                movie.play();
                // Boats use their stored pixel position, not a grid cell, so only the scale and
                // offset are applied.
                movie.view.position = (boat.position * tileScale) + tileOffset
                    - new Vector2(30, movie.bounds.yMin + 10);
                mapSprite.addChild(movie.view);
            }

            // 主角
            BBFlashMovie heroHead = Flash.GetMovie(FLASH, "head_zhujue");
            heroHead.play();
            heroHead.view.position = (DataManager.Instance.hero.currentPosition * tileScale) + tileOffset
                - new Vector2(0, heroHead.bounds.yMin * tileScale);
            mapSprite.addChild(heroHead.view);

            // 3. Fog
            // grids
            CCNode fogLayer = new CCNode();
            mapSprite.addChild(fogLayer);
            // One fog cell covers a 5×5-tile block, the same block size UpdateMapVisited uses, so
            // visitedTileTags indexes line up with fog cells.
            Vector2 blockSizeInPixels = MapUtils.TileSize * 5 * tileScale;
            // The mask has two extra cells of border on each side; moving the layer back two
            // blocks puts mask cell (2,2) on block (0,0).
            fogLayer.position = new Vector2(-blockSizeInPixels.x * 2, -blockSizeInPixels.y * 2);

            int MR = mapModel.visitedTileTags.Length;
            // Requires visitedTileTags to have at least one row.
            int MC = mapModel.visitedTileTags[0].Length;
            // Each fogged cell also adds to the cell right of it and the two below, so a border
            // cell at index MR+3 reaches MR+4 and the mask needs MR+5 rows and MC+5 columns.
            byte[][] maskTags = new byte[MR + 5][];
            for (int i = 0; i < maskTags.Length; ++i)
            {
                maskTags[i] = new byte[MC + 5];
            }
            // Fogs two border columns at each side for mask rows 0 through MR+2.
            for (int r = 0; r <= MR + 2; ++r)
            {
                for (int c = 0; c < 2; ++c)
                {
                    maskTags[r][c]++;
                    maskTags[r][c + 1] += 2;
                    maskTags[r + 1][c] += 4;
                    maskTags[r + 1][c + 1] += 8;

                    maskTags[r][c + MC + 2]++;
                    maskTags[r][c + MC + 3] += 2;
                    maskTags[r + 1][c + MC + 2] += 4;
                    maskTags[r + 1][c + MC + 3] += 8;
                }
            }
            // Fogs two border rows at top and bottom over the columns between the side borders; c
            // indexes rows and r columns here.
            for (int c = 0; c < 2; ++c)
            {
                for (int r = 2; r <= MC + 1; ++r)
                {
                    maskTags[c][r]++;
                    maskTags[c][r + 1] += 2;
                    maskTags[c + 1][r] += 4;
                    maskTags[c + 1][r + 1] += 8;

                    maskTags[c + MR + 2][r]++;
                    maskTags[c + MR + 2][r + 1] += 2;
                    maskTags[c + MR + 3][r] += 4;
                    maskTags[c + MR + 3][r + 1] += 8;
                }
            }
            // Every unvisited block adds fog at its shifted position; the border cells and these
            // cells never coincide, so each entry gets each bit at most once.
            for (int r = 0; r < MR; ++r)
            {
                for (int c = 0; c < MC; ++c)
                {
                    if (mapModel.visitedTileTags[r][c] == 0)
                    {
                        // Mask entry (R,C) collects bit 1 from fogged cell (R,C), 2 from (R,C-1),
                        // 4 from (R-1,C) and 8 from (R-1,C-1), giving a value from 0 to 15 that
                        // names a cloud shape; a lone unvisited block gives four entries of 1, 2,
                        // 4 and 8.
                        maskTags[r + 2][c + 2]++;
                        maskTags[r + 2][c + 3] += 2;
                        maskTags[r + 3][c + 2] += 4;
                        maskTags[r + 3][c + 3] += 8;
                    }
                }
            }

            for (int r = 0; r < maskTags.Length; ++r)
            {
                for (int c = 0; c < maskTags[r].Length; ++c)
                {
                    if (maskTags[r][c] != 0)
                    {
                        // The mask value picks the sprite, so one cloud image exists for each
                        // value from 1 to 15.
                        CCSprite grid = new CCSprite(string.Format("cloud_min{0:00}.png", maskTags[r][c]));
                        grid.position = new Vector2(c * blockSizeInPixels.x, r * blockSizeInPixels.y)
                            + tileOffset + new Vector2(0, MapUtils.TileSize.y * 0.5f * tileScale);
                         // Scales each cloud image to exactly one block so the pieces join edge to
                         // edge.
                         grid.scaleX = blockSizeInPixels.x / grid.contentSize.x;
                        grid.scaleY = blockSizeInPixels.y / grid.contentSize.y;
                        fogLayer.addChild(grid);
                    }
                }
            }

            // 4. Exit button
            Vector2 s = CCDirector.sharedDirector.winSize;
            BBFlashMovie exit = Flash.GetMovie(Flash.UI_BLUE, "exit");
            exit.play();
            exit.view.position = new Vector2(s.x - 80, 80);
            this.addChild(exit.view, 10);
            // A one-shot touch, so repeated taps start only one transaction.
            BBUIOneShotEndTouch.AddTouchEndToNode(exit.view, this.onExitTouched, 600);
        }

        private void onExitTouched()
        {
			PPTransaction.StartTransaction(this.exit);
        }

        private void exit()
        {
            // remove resource
            Flash.RemoveFlashCache(FLASH);
            CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
            Resources.UnloadUnusedAssets();

            CCDirector.sharedDirector.presentScene(MapMain.Scene(this._mapModel, false, false, false));
        }

        // - utilities ------------------------------------------------

        public static void UpdateMapVisited(MapModel map, Vector2 position)
        {
            float tileScale = MINI_MAP_CONTENT_HEIGHT / (map.rows * MapUtils.TileSize.y);
            position *= tileScale;

            Vector2 blockSizeInPixels = MapUtils.TileSize * 5 * tileScale;
            int visR = Mathf.FloorToInt(position.y / blockSizeInPixels.y);
            // visR and visC are not clamped, so the position must lie inside the map.
            int visC = Mathf.FloorToInt(position.x / blockSizeInPixels.x);

            int r1 = Math.Max(visR - 1, 0);
            int r2 = Math.Min(visR + 1, map.visitedTileTags.Length - 1);
            int c1 = Math.Max(visC - 1, 0);
            int c2 = Math.Min(visC + 1, map.visitedTileTags[0].Length - 1);
            map.visitedTileTags[visR][visC] = 1;
            map.visitedTileTags[r1][visC] = 1;
            map.visitedTileTags[r2][visC] = 1;
            map.visitedTileTags[visR][c1] = 1;
            map.visitedTileTags[visR][c2] = 1;
        }

        private Vector2 getPlacementsPosition(PlacementModel model, float tileScale, Vector2 offset)
        {
            // 中心点
            Vector2 position = (MapUtils.GridToPixels(model.grid) + MapUtils.TileSize * 0.5f) * tileScale + offset;
            return position;
        }
    }
}
