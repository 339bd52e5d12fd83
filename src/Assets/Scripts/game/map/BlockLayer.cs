/*
 * Builds the tree obstacle layer from a terrain grid and answers whether a pixel rectangle touches
 * those obstacles. The constructor turns terrain cells into corner codes through init, then loads
 * a Block collision shape for each partial code from 1 to 14 for the theme. isBlocked maps points
 * around a rectangle onto corners and tests the rectangle against each corner's Block polygons.
 * The Block paths are pre-shifted so they sit relative to their corner's pixel position. The
 * Desert theme also shifts drawn rows and tile positions.
 */
using System;
using System.Collections.Generic;
using BBGamelib;
using game.model;
using UnityEngine;

namespace game.map {
    public class BlockLayer : TiledLayer {
        public BlockLayer(byte[][] terrianFlags,Theme theme) {
            nameInHierarchy = "Tree";
            _theme = theme;

            init(terrianFlags, "tree_{0:00}.png");

            // Index 0 stays null and there is no slot 15, so codes 0 and 15 have no Block;
            // isBlocked depends on this by skipping both codes.
            _blockCaches = new Block[15];
            for (byte i=1;i<15;++i) {
                _blockCaches[i] = new Block(i, theme.name);
            }

            // Shared by every isBlocked call to remove duplicate sampled grid points.
            _corners = new HashSet<Grid>();
        }

        Theme _theme;
        Block[] _blockCaches;
        HashSet<Grid> _corners;
        /// <summary>
        /// Turns cell values into a (rows+1) by (cols+1) grid of corner codes. Each cell equal to 2
        /// adds bit 1 to corner (i,j), bit 2 to (i,j+1), bit 4 to (i+1,j) and bit 8 to (i+1,j+1).
        /// Example: if cells (0,0) and (0,1) are both 2, corner (0,0) gets 1, (0,1) gets 2+1=3 and
        /// (1,1) gets 8+4=12. The base init then picks a tree_NN image for each code. Row 0 sets
        /// the column count, so every row must be that long.
        /// </summary>
        public override void init(byte[][] terrianFlags, string nameFmt) {
            var rows = terrianFlags.Length;
            var cols = terrianFlags[0].Length;
            var flags = new byte[rows + 1][];
            for (int i = flags.Length-1; i >= 0; --i) {
                flags [i] = new byte[cols + 1];
            }

            for (int i = 0; i < rows; ++i) {
                for (int j = 0; j < cols; ++j) {
                    if (terrianFlags[i][j] == 2) {
                        flags[i][j] += 1;
                        flags[i][j + 1] += 2;
                        flags[i + 1][j] += 4;
                        flags[i + 1][j + 1] += 8;
                    }
                }
            }
            base.init(flags, nameFmt);
        }

        /// <summary>
        /// Moves bounds into layer coordinates, then samples the four corners plus eight points
        /// half a tile outside them. This lets shapes from neighbouring corners that reach into the
        /// rectangle be tested too. Returns true at the first Block whose polygon intersects the
        /// rectangle.
        /// </summary>
        public bool isBlocked(Rect bounds) {
            
        	bounds.position-=position;
            _corners.Clear();
            _corners.Add(MapUtils.PixelsToGrid(bounds.min));
            _corners.Add(MapUtils.PixelsToGrid(bounds.max));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMin,bounds.yMax)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMax,bounds.yMin)));

            var size = MapUtils.TileSize;
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMin-size.x*0.5f,bounds.yMin)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMin-size.x*0.5f,bounds.yMax)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMax+size.x*0.5f,bounds.yMin)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMax+size.x*0.5f,bounds.yMax)));

            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMin,bounds.yMax+size.y*0.5f)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMin,bounds.yMin-size.y*0.5f)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMax,bounds.yMax+size.y*0.5f)));
            _corners.Add(MapUtils.PixelsToGrid(PixelUtils.PointFrom(bounds.xMax,bounds.yMin-size.y*0.5f)));

            var rects = new Vector2[4];

            foreach (var g in _corners) {
                var flag = _flags[g.row][g.col];
                // Code 0 touches no tree cell and code 15 has no cached Block, so neither is
                // tested.
                if (flag == 0 || flag == 15) {
                    continue;
                }
                var pos = MapUtils.GridToPixels(g);
                var block = _blockCaches[flag];

                // Puts the rectangle in the same corner-relative frame as the Block paths, in the
                // order min, lower right, max, upper left.
                rects[0] = bounds.min - pos;
                rects[1] = PixelUtils.PointFrom(bounds.xMax,bounds.yMin) - pos;
                rects[2] = bounds.max - pos;
                rects[3] = PixelUtils.PointFrom(bounds.xMin,bounds.yMax) - pos;

                
                if (block.isIntersect(rects)) {
                    return true;
                }
            }
            _corners.Clear();
            return false;
        }

        protected override int fixMinRow(Grid min) {
            var row = base.fixMinRow(min);
            // For Desert, drawing starts one row lower than in the base layer; getTilePosition
            // also raises Desert tiles by 10 pixels.
            if (_theme == Theme.Desert) {
                --row;
            }
            return row;
        }

        protected override Vector2 getTilePosition(int row, int col) {
            var pos = base.getTilePosition(row, col);
            if (_theme == Theme.Desert) {
                pos.y = pos.y+10;
            }
            return pos;
        }
    }

    /// <summary>
    /// Holds one collision shape per corner code. It takes the PolygonCollider2D paths of the
    /// theme's prefab for that code and converts them to pixels. It rotates them when the prefab is
    /// turned about 90 degrees and adds an offset that depends on the code.
    /// </summary>
    public class Block {
        public Block(byte flag, string resourceName) {
            var prefPath = String.Format("prefabs/{0}/tree_{1:00}.png",resourceName,flag);
            GameObject pref = Resources.Load<GameObject>(prefPath);
            PolygonCollider2D poly = pref.GetComponent<PolygonCollider2D>();


            var assetName = String.Format("tree_{0:00}.png", flag);

            CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache.spriteFrameByName(assetName);
            // An atlas frame stored rotated reports its width and height swapped, so they are
            // swapped back.
            var size = frame.sprite.textureRect.size;
            if (frame.rotated) {
                size = new Vector2(size.y,size.x);
            }

            bool isAngle90 = false;
            if (FloatUtils.Small(Mathf.Abs(pref.transform.eulerAngles.z - 90f),1)) {
                isAngle90 = true;
            }


            var ts = MapUtils.TileSize;
            Vector2 anchorPoint = Vector2.zero;
            // Codes 8 to 14 (bit 8 set) use half the sprite size. Codes 4 to 7 put x at tile width
            // minus half the sprite width. Code 2 puts y at tile height minus half the sprite
            // height. Codes 1 and 3 do both.
            switch (flag) {
                case 1:
                case 3:
                    anchorPoint = ts - (size * 0.5f);
                    break;
                case 2:
                    anchorPoint = new Vector2(size.x * 0.5f, ts.y - size.y * 0.5f);
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    anchorPoint = new Vector2(ts.x - size.x * 0.5f, size.y * 0.5f);
                    break;
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                    anchorPoint = new Vector2(size.x * 0.5f, size.y * 0.5f);
                    break;
            }


            _paths = new Vector2[poly.pathCount][];
            for (var i = 0;i<_paths.Length;++i) {
                var path = poly.GetPath(i);
                _paths[i] = new Vector2[path.Length];
                for (var j = 0; j < path.Length; ++j) {
                    Vector2 pos = path[j].UnitsToPixels();
                    if (isAngle90) {
                        // Rotates the point 90 degrees, turning (x, y) into (-y, x), to match the
                        // prefab's rotation.
                        pos = new Vector2(-pos.y,pos.x);
                    }
                    _paths[i][j] = pos + anchorPoint;
                }
            }
        }

        Vector2[][] _paths;
        public Vector2[][] polygons {
            get {
                return _paths;
            }
        }
        
        /// <summary>
        /// Takes a rectangle's four corners in the corner-relative frame and returns true as soon
        /// as any path intersects it.
        /// </summary>
        public bool isIntersect(Vector2[] polygon) {
            for (var i = 0; i < _paths.Length; ++i) {
                var path = _paths[i];
                if (MathUtils.IsPolygonIntersect(polygon,path)) {
                    return true;
                }
            }
            return false;
        }
    }
}
