/*
 * Builds byte grids for battle maps, where 1 marks a wall tile and 0 marks open ground.
 * GenerateBlocksForCityWar returns a fixed layout. GenerateBlocks pads the grid with a wall
 * border, then scatters random walls through SetWall. It keeps a candidate wall only if
 * CanAddWallHere finds enough placeable cells in the two column pairs beside the left and right
 * borders, and a flood fill from one open cell still reaches every other open cell. It then crops
 * the border off again. GenerateBlocks1248 and GenerateBlocks2x2 turn a finished grid into finer
 * grids, using a 4-bit corner mask or 2x2 sub-cells.
 */
using game.model;
using UnityEngine;
namespace game.battle
{
    public class MapGenerator
    {
        /// <summary>
        /// Every row except the middle one gets walls in columns 1, 2 and 5, so the middle row is
        /// the only gap through those columns. The fixed writes below need cols of at least 9.
        /// </summary>
        public static byte[][] GenerateBlocksForCityWar(int rows, int cols)
        {
            byte[][] tiles = new byte[rows][];
            for (int i = 0; i < tiles.Length; i++)
            {
                tiles[i] = new byte[cols];
            }
            for (int j = 0; j < rows; j++)
            {
                // rows / 2 is integer division before the cast, so the rounding changes nothing:
                // for rows = 7 the skipped row is 3, and for rows = 8 it is 4.
                if (j == Mathf.RoundToInt((float)(rows / 2)))
                {
                    continue;
                }
                for (int k = 1; k < 3; k++)
                {
                    tiles[j][k] = 1;
                }
                tiles[j][5] = 1;
            }
            // Single extra walls go in the last row at columns 6 to 8 and in the first row at
            // column 6.
            tiles[rows - 1][6] = 1;
            tiles[rows - 1][7] = 1;
            tiles[rows - 1][8] = 1;
            tiles[0][6] = 1;
            return tiles;
        }
        public static byte[][] GenerateBlocks(int rows, int cols)
        {
            //生成一个rows+2 x cols+2的图，四边加上一行墙壁
            byte[][] tiles = new byte[rows + 2][];
            for (int j = 0; j < tiles.Length; j++)
            {
                tiles[j] = new byte[cols + 2];
            }
            // The border ring must be all 1. BurnFlag has no bounds checks and relies on this ring
            // to stop at the edges, and SetWall only ever picks cells inside it.
            for (int k = 0; k <= cols + 1; k++)
            {
                tiles[0][k] = 1;
                tiles[rows + 1][k] = 1;
            }
            for (int i = 0; i <= rows + 1; i++)
            {
                tiles[i][0] = 1;
                tiles[i][cols + 1] = 1;
            }
            // Random.Range with int arguments excludes the upper bound, so each of these two calls
            // makes 0 to 2 attempts.
            SetWall(tiles, Random.Range(0, 3));
            SetWall(tiles, Random.Range(0, 3));

            // Each flag adds 7 attempts when set. Together with the 2-attempt flags below and the
            // calls above, a map gets between 0 and 4 + 28 + 8 = 40 attempts, and only attempts
            // that pass the checks in SetWall become walls.
            bool wallInCenter1 = Random.Range(0, 2) == 1;
            bool wallInCenter2 = Random.Range(0, 2) == 1;
            bool wallInCenter3 = Random.Range(0, 2) == 1;
            bool wallInCenter4 = Random.Range(0, 2) == 1;

            if (wallInCenter1)
                SetWall(tiles, 7);
            if (wallInCenter2)
                SetWall(tiles, 7);
            if (wallInCenter3)
                SetWall(tiles, 7);
            if (wallInCenter4)
                SetWall(tiles, 7);

            bool wallOutCenter1 = Random.Range(0, 2) == 1;
            bool wallOutCenter2 = Random.Range(0, 2) == 1;
            bool wallOutCenter3 = Random.Range(0, 2) == 1;
            bool wallOutCenter4 = Random.Range(0, 2) == 1;

            if (wallOutCenter1)
                SetWall(tiles, 2);
            if (wallOutCenter2)
                SetWall(tiles, 2);
            if (wallOutCenter3)
                SetWall(tiles, 2);
            if (wallOutCenter4)
                SetWall(tiles, 2);

            //生成出的是rows+2 x cols+2的图，把内部rows x cols截取出来
            byte[][] blocks = new byte[rows][];
            // Row i + 1 and columns 1 to cols of the padded grid become row i of the result, which
            // drops the border again.
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i] = new byte[cols];
                System.Array.Copy(tiles[i + 1], 1, blocks[i], 0, cols);
            }
            return blocks;
        }
        //每个地块延伸到右下
        public static byte[][] GenerateBlocks1248(byte[][] tiles)
        {
            int rows = tiles.Length;
            int cols = tiles[0].Length;
            // Each output cell is a 4-bit mask of the four tiles meeting at that corner: 1 from
            // the tile at the same index, 2 from the tile to its left, 4 from the tile above and 8
            // from the tile above-left. For example, one wall at (0,0) writes 1, 2, 4 and 8 at
            // (0,0), (0,1), (1,0) and (1,1), and a corner with walls on all four sides reaches 15.
            // Each bit is added at most once, so a cell never exceeds 15. The width is taken from
            // row 0.
            byte[][] blocks = new byte[rows + 1][];
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i] = new byte[cols + 1];
            }
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    if (tiles[i][j] == 1)
                    {
                        blocks[i][j] += 1;
                        blocks[i][j + 1] += 2;
                        blocks[i + 1][j] += 4;
                        blocks[i + 1][j + 1] += 8;
                    }
                }
            }
            return blocks;
        }
        //每个地块延伸到右下2格，实现真实效果
        public static byte[][] GenerateBlocks2x2(byte[][] tiles)
        {
            // Each tile maps to the 2x2 sub-cells starting at (2i, 2j). The width comes from row
            // 0, so all rows are expected to match its length.
            byte[][] blocks = new byte[tiles.Length * 2][];
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i] = new byte[tiles[0].Length * 2];
            }

            for (int i = 0; i < tiles.Length; i++)
            {
                for (int j = 0; j < tiles[0].Length; j++)
                {
                    int row = i * 2;
                    int col = j * 2;
                    if (tiles[i][j] == 1)
                    {
                        blocks[row][col] = 1;
                        blocks[row][col + 1] = 1;
                        blocks[row + 1][col] = 1;
                        blocks[row + 1][col + 1] = 1;
                    }
                    else if (i > 0 && tiles[i - 1][j] != 0)
                    {
                        // An open tile below a wall fills its top sub-cell on the side of any
                        // neighbouring wall, which is the same shape IsPlacable refuses. For
                        // example, walls above and to the right fill only the top-right sub-cell.
                        if (j < tiles[i].Length - 1 && tiles[i][j + 1] != 0)
                            blocks[row][col + 1] = 1;
                        if (j > 0 && tiles[i][j - 1] != 0)
                            blocks[row][col] = 1;
                    }
                }
            }
            return blocks;
        }
        /// <summary>
        /// Makes num random attempts. An attempt that lands on the protected corner, an existing
        /// wall or a spot failing CanAddWallHere is skipped, not retried.
        /// </summary>
        private static void SetWall(byte[][] tiles, int num)
        {
            //随机放置指定墙壁，但不能放在底部出口两格范围
            for (int k = 0; k < num; k++)
            {
                // Both ranges exclude the border: i runs from 1 to tiles.Length - 2 and j from 1
                // to the row length - 2. The byte casts keep indexes correct only for padded grids
                // of at most 256 rows and columns.
                byte i = (byte)Random.Range(1, tiles.Length - 1);
                byte j = (byte)Random.Range(1, tiles[i].Length - 1);
                // The last inner row keeps columns 1 and 2 open. These are the same two columns
                // counted as start cells in CanAddWallHere.
                if (i == tiles.Length - 2 && (j == 1 || j == 2))
                {
                    continue;
                }
                //判断放置地块后暂时不会造成地图的出口（最底部）与起点（最顶部）不连通
                //地图要确保大小出口连通
                if (CanAddWallHere(tiles, i, j))
                {
                    tiles[i][j] = 1;
                }
            }
        }
        /// <summary>
        /// 判断放置地块后暂时不会造成地图的出口（最底部）与起点（最顶部）不连通
        /// </summary>
        private static bool CanAddWallHere(byte[][] tiles, byte row, byte col)
        {
            //如果这里已经是墙壁，直接返回
            if (tiles[row][col] == 1)
                return false;
            //生成新地图用于判断能否放置在此
            byte[][] newtiles = new byte[tiles.Length][];
            // Works on a copy, so a rejected wall leaves tiles untouched; the flood fill below
            // also overwrites the copy's open cells with 1.
            for (int k = 0; k < tiles.Length; k++)
            {
                newtiles[k] = new byte[tiles[k].Length];
                System.Array.Copy(tiles[k], newtiles[k], tiles[k].Length);
            }
            newtiles[row][col] = 1;

            int endCount = 0;
            int startCount = 0;
            // Counts placeable cells over every row, in columns 1 and 2 for the start side and in
            // the last two inner columns for the end side. Border rows are walls and never count.
            for (int i = 0; i < newtiles.Length; i++)
            {
                if (IsPlacable(newtiles, i, 1))
                {
                    startCount++;
                }
                if (IsPlacable(newtiles, i, 2))
                {
                    startCount++;
                }

                int cols = newtiles[i].Length;
                if (IsPlacable(newtiles, i, cols - 2))
                {
                    endCount++;
                }
                if (IsPlacable(newtiles, i, cols - 3))
                {
                    endCount++;
                }
            }
            // Needing 5 start cells also guarantees that an open cell exists for the search below.
            if (startCount < 5 || endCount < 5)
                return false;
            //从一个空格开始火焰填充，如果剩余空格大于0，则表示放置此格会造成不连通
            for (int i = 0; i < newtiles.Length; i++)
            {
                // The loop overwrites row and col at each open cell, so the fill starts from the
                // last open cell in row-major order. Any open cell would serve, since the test is
                // whether all of them get reached.
                for (int j = 0; j < newtiles[i].Length; j++)
                {
                    if (newtiles[i][j] == 0)
                    {
                        row = (byte)i;
                        col = (byte)j;
                    }
                }
            }
            // BurnFlag sets every open cell reachable from the start to 1. Any 0 left afterwards
            // lies in a region the new wall has cut off, so the wall is refused.
            BurnFlag(newtiles, row, col);
            int remainTiles = FlagsCount(newtiles);
            if (remainTiles > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 判断一个地图块能否放置地块
        /// </summary>
        /// <returns>true 可以放置</returns>
        private static bool IsPlacable(byte[][] tiles, int row, int col)
        {
            // Rejects non-empty cells, and empty cells that have a wall directly above and a wall
            // on either side.
            if (tiles[row][col] != 0)
                return false;
            //前一排有地块，需要在一侧留出通道，否则会在狭窄通道处遇到问题
            if (row > 0 && tiles[row - 1][col] != 0)
            {
                // A neighbour past the end of the row counts as open.
                if (col < tiles[row].Length - 1 && tiles[row][col + 1] != 0)
                    return false;
                if (col > 0 && tiles[row][col - 1] != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A recursive four-way flood fill that turns 0 into 1. Neighbours are read without bounds
        /// checks, so it must start inside a grid fully ringed by non-zero cells, and recursion
        /// depth grows with the size of the open region.
        /// </summary>
        private static void BurnFlag(byte[][] tiles, byte row, byte col)
        {
            tiles[row][col] = 1;
            if (tiles[row + 1][col] == 0)
                BurnFlag(tiles, (byte)(row + 1), col);
            if (tiles[row - 1][col] == 0)
                BurnFlag(tiles, (byte)(row - 1), col);
            if (tiles[row][col - 1] == 0)
                BurnFlag(tiles, row, (byte)(col - 1));
            if (tiles[row][col + 1] == 0)
                BurnFlag(tiles, row, (byte)(col + 1));
        }
        /// <summary>
        /// Counts cells still at 0; after BurnFlag this is the number of open cells the fill did
        /// not reach.
        /// </summary>
        private static int FlagsCount(byte[][] tiles)
        {
            int emptyTiles = 0;
            for (int k = 0; k < tiles.Length; k++)
            {
                byte[] r = tiles[k];
                for (int i = 0; i < r.Length; i++)
                {
                    byte t = r[i];
                    if (t == 0)
                    {
                        emptyTiles++;
                    }
                }
            }
            return emptyTiles;
        }
    }
}
