/*
 * Builds the ground under the battlefield: a grid of identical base tiles covering the window,
 * then overlay tiles whose image index is a four-bit mask. Each odd overlay row adds 1 to its own
 * cell, 2 to the cell on the right, 4 to the cell below and 8 to the cell below-right. The bits a
 * cell collects therefore record which neighbouring contributors reach it.
 */
using System;

using UnityEngine;

using BBGamelib;

namespace game.minigame
{
    public class DEFLandLayer : CCNodeRGBA
    {
        public DEFLandLayer()
        {
            cascadeColorEnabled = true;
            
            Vector2 wsize = CCDirector.sharedDirector.winSize;
            
            Vector2 pixSize = MapUtils.TileSize;
            Vector2 pixHalfSize = pixSize * 0.5f;
            // Rounds up so the grid always covers the whole window.
            int rowNum = Mathf.CeilToInt(wsize.y / pixSize.y);
            int colNum = Mathf.CeilToInt(wsize.x / pixSize.x);
            
            contentSize = MapUtils.GridToPixels(rowNum, colNum);
            anchorPoint = new Vector2(0.5f, 0.5f);
            
            for (int row = 0; row < rowNum; ++row) {
                for (int col = 0; col < colNum; ++col) {
                    CCSprite sp = new CCSprite( string.Format ("land_{0:00}.png", 15) );
                    sp.position = MapUtils.GridToPixels(row, col) + pixHalfSize;
                    addChild(sp);
                }
            }
            
            // One fewer overlay row than base rows, and one fewer again on 1024x768.
            int brows = rowNum - 1;
            if (Resolution.Type == kResolution.k1024x768) {
                brows--;
            }
            
            byte[][] landTiles = new byte[brows][];
            for (int i = landTiles.Length - 1; i >= 0; --i) {
                // Each row has colNum + 1 columns because every contributing cell also writes to c
                // + 1.
                landTiles[i] = new byte[colNum + 1];
            }
            
            // Example with 5 overlay rows: rows 1 and 3 contribute, so an inner cell of row 1 or 3
            // gets 1 + 2 = 3 and an inner cell of row 2 or 4 gets 4 + 8 = 12. The first column
            // gets 1 or 4, and the extra last column gets 2 or 8.
            for (int r = 0; r < (brows - 1); ++r) {
                for (int c = 0; c < colNum; ++c) {
                    if (r % 2 != 0) {
                        landTiles[r][c] += 1;
                        landTiles[r][c + 1] += 2;
                        landTiles[r + 1][c] += 4;
                        landTiles[r + 1][c + 1] += 8;
                    }
                }
            }
            
            int offy = 50;
            if (Resolution.Type == kResolution.k1024x768) {
                offy = 110;
            }
            
            for (int r = 0; r < landTiles.Length; ++r) {
                for (int c = 0; c < landTiles[r].Length; ++c) {
                    byte b = landTiles[r][c];
                    // Zero means no overlay for that cell, e.g. the whole first row.
                    if (b == 0) {
                        continue;
                    }
                    CCSprite sp = new CCSprite( string.Format ("landB_{0:00}.png", landTiles[r][c]) );
                    // The overlay grid is shifted 50 left and raised by 50, or by 110 on 1024x768.
                    sp.position = MapUtils.GridToPixels(r, c) + pixHalfSize + new Vector2(-50, offy);
                    addChild(sp);
                }
            }
        }
    }
}
