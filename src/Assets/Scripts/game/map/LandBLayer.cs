/*
 * Builds the land background grid as per-corner bitmasks from the land flags. Each full (0xf) cell
 * is kept only on a random roll seeded from the game seed, so the pattern is sparse but the same
 * for the same seed.
 */
using System;

using game.model;

namespace game.map
{
	/// <summary>
	/// 用原始的地形文件生成地表的背景图层
	/// </summary>
	public class LandBLayer : TiledLayer
	{
		public LandBLayer (byte[][] landFlags,string theme)
		{
			nameInHierarchy = "LandB";
			init(landFlags,"landB_{0:00}.png");
		}
		
		public override void init (byte[][] landFlags, string nameFmt)
		{
			int rows = landFlags.Length;
			int cols = landFlags[0].Length;
			byte[][] flags = new byte[rows + 1][];
			for (int row = flags.Length - 1; row >= 0; --row) {
				flags[row] = new byte[cols + 1];	
			}

			Random random = new Random(DataManager.Instance.seed);
			for (int row = 0; row < rows; row++) {
				for (int col = 0; col < cols; col++) {
					byte flag = landFlags[row][col];
					if(flag == 0xf){
						// Next(1,101) returns 1 to 100, so 41 of 100 values keep the cell and add
						// its bits to its four corners.
						int randNum = random.Next(1,101);
						if(randNum >= 60){
							flags[row][col]++;
							flags[row][col + 1] += 2;
							flags[row + 1][col] += 4;
							flags[row + 1][col + 1] += 8;
						}
					}
				}
			}

			base.init(flags,nameFmt);
		}
	}
}
