/*
 * Turns terrain flags into a corner grid one larger in each dimension, where every non-zero cell
 * adds 1, 2, 4 or 8 to its top-left, top-right, bottom-left and bottom-right corner. The grid then
 * goes to the tiled base layer with the land image name pattern.
 */
using game.model;

namespace game.map
{
	/// <summary>
	/// 用原始的地形文件生成地表的背景图层
	/// </summary>
	public class LandLayer : TiledLayer
	{
		public LandLayer (byte[][] terrianFlags,string theme)
		{
			nameInHierarchy = "Land";
			init(terrianFlags,"land_{0:00}.png");
		}
		
		public override void init (byte[][] terrianFlags, string nameFmt)
		{
			int rows = terrianFlags.Length;
			int cols = terrianFlags[0].Length;
			byte[][] flags = new byte[rows + 1][];
			for (int row = flags.Length - 1; row >= 0; --row) {
				flags[row] = new byte[cols + 1];	
			}

			for (int row = 0; row < rows; row++) {
				for (int col = 0; col < cols; col++) {
					if(terrianFlags[row][col] != 0x0){
						flags[row][col]++;
						flags[row][col + 1] += 2;
						flags[row + 1][col] += 4;
						flags[row + 1][col + 1] += 8;
					}
				}
			}
			
			base.init(flags,nameFmt);
		}
	}
}
