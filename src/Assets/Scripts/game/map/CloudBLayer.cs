/*
 * Generates cloud cover from the saved seed and passes it to the tiled layer as four-bit corner
 * codes. A cell is covered when a roll from 1 to 100 is at least 40, which is about 61 percent of
 * cells. A second pass then fills isolated holes.
 */
using System;
using game.model;

namespace game.map {
    public class CloudBLayer : TiledLayer {
        public CloudBLayer(int rows,int cols) {
            nameInHierarchy = "CloudB";

            byte[][] flags = new byte[rows + 1][];
            for (int i = flags.Length-1; i >= 0; --i) {
                flags [i] = new byte[cols + 1];
            }

            // Seeded from DataManager, so the same seed always gives the same clouds.
            var random = new System.Random(DataManager.Instance.seed);
            var rate = 40;
            for (int i = 0; i < rows; ++i) {
                for (int j = 0; j < cols; ++j) {
                    var rand = random.Next(1,101);
                    if (rand >= rate) {
                        flags[i][j] += 1;
                        flags[i][j + 1] += 2;
                        flags[i + 1][j] += 4;
                        flags[i + 1][j + 1] += 8;
                    }
                }
            }


            // An empty cell is filled when its left, top, right and bottom neighbours are all
            // covered; the accepted codes ignore diagonals. Cells on the grid's edge can never
            // match.
            for (int i = 0; i < rows; ++i) {
                for (int j = 0; j < cols; ++j) {
                    var ul = flags[i][j];
                    var ur = flags[i][j+1];

                    var dl = flags[i+1][j];
                    var dr = flags[i+1][j+1];

                    if (ul == 14 || ul == 6) {
                        if (ur == 13 || ur == 9) {
                            if (dl == 11 || dl == 9) {
                                if (dr == 7 || dr == 6) {
                                    flags[i][j] += 1;
                                    flags[i][j + 1] += 2;
                                    flags[i + 1][j] += 4;
                                    flags[i + 1][j + 1] += 8;
                                }
                            }
                        }
                    }
                }
            }

            init(flags, "cloud_{0:00}.png");
        }
    }
}
