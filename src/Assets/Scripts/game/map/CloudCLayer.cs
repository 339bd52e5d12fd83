/*
 * Shows a layer of cloud movies split into 600 by 220 pixel tiles, each created only while on
 * screen. showView turns the view rectangle into a tile range and fills empty visible slots from a
 * pool. Tiles that leave the view fade out and go back into that pool. The first call shows its
 * tiles at once, while later calls stagger the start of new tiles.
 */
using System;
using System.Collections.Generic;
using BBGamelib;
using BBGamelib.BBFlash;
using UnityEngine;
using game.model;

namespace game.map {
    public class CloudCLayer : MapLayer {
        public CloudCLayer(MapModel map) {
            _isFirstRun = true;
            _waveCahces = new List<BBFlashMovie>();

            var tWidth = 600f;
            var tHeight = 220f;

            _tileSize = new Vector2(tWidth,tHeight);

            var size = MapUtils.GridToPixels(map.rows, map.cols);
            // Rounds up so the tiles cover the whole map; contentSize gets this larger size.
            var numH = Mathf.CeilToInt(size.y/tHeight);
            var numW = Mathf.CeilToInt(size.x/tWidth);

            _waves = new BBFlashMovie[numH][];
            for (var i = 0; i < numH; ++i) {
                _waves[i] = new BBFlashMovie[numW];
            }
            _waveCahces = new List<BBFlashMovie>();

            var realSize = new Vector2(numW * tWidth, numH * tHeight);
            _offset = new Vector2(0,0);
            nameInHierarchy = "Wave";
            contentSize = realSize;
        }

        BBFlashMovie[][] _waves;
        Vector2 _offset;
        Vector2 _tileSize;

        bool _isFirstRun;
        public override void showView(Rect rect) {
            var left = rect.xMin - _offset.x;
            var bottm = rect.yMin - _offset.y;
            var right = rect.xMax - _offset.x;
            var top = rect.yMax - _offset.y;


            // These indexes may fall outside the grid; only the scanned range below is clamped.
            // Example: a view from y 0 to 500 gives rows 0 to 2.
            int rowMin = Mathf.FloorToInt(bottm / _tileSize.y);
            int colMin = Mathf.FloorToInt(left / _tileSize.x);
            int rowMax = Mathf.FloorToInt(top / _tileSize.y);
            int colMax = Mathf.FloorToInt(right / _tileSize.x);

            // After the first call, the scan reaches four tiles past the view on each side. Tiles
            // up to four tiles off screen are recycled, and tiles farther away are not visited.
            var biasRow = 4;
            var biasCol = 4;
            bool flag = false;
            if (_isFirstRun) {
                _isFirstRun  = false;
                flag = true;
                biasRow = 0;
                biasCol = 0;
            }

            var rMin = Math.Max(rowMin - biasRow, 0);
            var rMax = Math.Min(rowMax + biasRow, _waves.Length - 1);
            var cMin = Math.Max(colMin - biasCol, 0);
            var cMax = Math.Min(colMax + biasCol, _waves[0].Length - 1);
            var num = 0;
            for (int i = rMin; i <= rMax; ++i) {
                for (int j = cMin; j <= cMax; ++j) {
                    var tile = _waves[i][j];
                    if (i < rowMin || i > rowMax || j < colMin || j > colMax) {
                        if (tile != null) {
                            _waves[i][j] = null;
                            recycleTileSprite(tile);
                        }
                    } else {
                        if (tile == null) {
                            tile = takeTileSprite();
                            tile.view.nameInHierarchy = String.Format("{0:00}, {1:00}",i,j);
                            // Each tile is centred in its cell, then shifted by up to 60 pixels
                            // sideways and 70 pixels vertically.
                            tile.view.position = new Vector2(j * _tileSize.x,i*_tileSize.y) + _tileSize*0.5f + new Vector2(UnityEngine.Random.Range(-60,60),UnityEngine.Random.Range(-70,70));
                            

                            // Recycling does not detach a movie from this layer, so a pooled movie
                            // is added only once.
                            if (tile.view.parent == null) {
                                addChild(tile.view);
                            }
                            _waves[i][j] = tile;

                            if (flag) {
                                tile.play();
                            } else {
                                // Each new tile in this call waits 0.1 second longer than the one
                                // before, then plays in a loop. The callback passed to play rolls
                                // its visibility again.
                                var time = num++ * 0.1f;
                                var dt = new CCDelayTime(time);
                                var block = new CCCallFunc(tile, () => {
                                	tile.play((m)=> {
                                		
                                		tile.view.visible = UnityEngine.Random.Range(0,100) >= 20;
                                	});
                                });
                                tile.view.runAction(CCSequence.Actions(dt, block));
                                tile.loop = true;
                            }
                            // About 80 percent of tiles are shown, since the integer roll from 0
                            // to 99 must reach 20.
                            tile.view.visible = UnityEngine.Random.Range(0,100) >= 20;
                        }
                    }
                }
            }
        }

        List<BBFlashMovie> _waveCahces;


        /// <summary>
        /// Reuses the oldest pooled movie, rewound to frame 0 and made visible, or loads a new one
        /// when the pool is empty.
        /// </summary>
        BBFlashMovie takeTileSprite() {
            BBFlashMovie spt;
            if (_waveCahces.Count == 0) {
                spt = Flash.GetMovie("flashs/sfx_sky-swf.bytes", "CLOUD");
            } else {
                spt = _waveCahces[0];
                _waveCahces.RemoveAt(0);
                spt.gotoAndStop(0);
                spt.view.visible = true;
            }
            return spt;
        }

        /// <summary>
        /// The movie joins the pool only after its 0.15 second fade ends, with its opacity reset to
        /// full for the next use.
        /// </summary>
        void recycleTileSprite(BBFlashMovie spt) {
            spt.view.runAction(CCSequence.Actions(new CCFadeOut(0.15f), new CCCallBlock(() => {
                spt.stop();
                spt.view.visible = false;
                spt.view.opacity = 255;
                _waveCahces.Add(spt);
            })));
        }
    }
}
