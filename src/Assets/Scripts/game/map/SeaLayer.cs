/*
 * Turns terrain flags into a corner grid, where every non-zero cell adds 1, 2, 4 or 8 to its four
 * corners. It then swaps full and empty corners so the grid covers what lies outside the terrain,
 * and passes it to the tiled base layer with the sea image pattern.
 */
using game.model;

namespace game.map
{
	public class SeaLayer : TiledLayer
	{
		public SeaLayer (byte[][] terrianFlags)
		{
			nameInHierarchy = "Sea";
			init(terrianFlags,"sea_{0:00}.png");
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
					// Any non-zero terrain value counts as filled.
					if(terrianFlags[row][col] != 0x0){
						flags[row][col]++;
						flags[row][col + 1] += 2;
						flags[row + 1][col] += 4;
						flags[row + 1][col + 1] += 8;
					}
				}
			}
			//取反　0->15,15->0
			for (int i = 0; i < flags.Length; i++) {
				for (int j = 0; j < flags[i].Length; j++) {
					if(flags[i][j] == 0xf){
						flags[i][j] = 0x0;
					}else if(flags[i][j] == 0x0){
						flags[i][j] = 0xf;
					}
				}
			}
			
			base.init(flags,nameFmt);
		}
	}
}
