/*
 * Builds the background sea corner grid from sea flags. Each full (0xf) cell is kept on a seeded
 * roll and adds its bits to its four corners. A second pass then refills single dropped cells that
 * are surrounded by kept ones. The finished grid goes to the tiled base layer.
 */
using System;

namespace game.map
{
	public class SeaBLayer : TiledLayer
	{
		/// <summary>
		/// Lets subclasses such as FireBLayer skip the sea-flag constructor and call init with
		/// their own flags.
		/// </summary>
		protected SeaBLayer ()
		{}

		public SeaBLayer (byte[][] seaFlags)
		{
			nameInHierarchy = "SeaB";
			init(seaFlags,"seaB_{0:00}.png");
		}

		public override void init (byte[][] seaFlags, string nameFmt)
		{
			int rows = seaFlags.Length;
			int cols = seaFlags[0].Length;
			byte[][] cFlags = new byte[rows + 1][];
			for (int row = cFlags.Length - 1; row >= 0; --row) {
				cFlags[row] = new byte[cols + 1];	
			}
			
			Random random = new Random(game.model.DataManager.Instance.seed);
			for (int row = 0; row < rows; row++) {
				for (int col = 0; col < cols; col++) {
					byte flag = seaFlags[row][col];
					if(flag == 0xf){
						int randNum = random.Next(1,101);
						// Next(1,101) yields 1 to 100, so 71 of 100 values keep the cell.
						if(randNum >= 30){
							cFlags[row][col]++;
							cFlags[row][col + 1] += 2;
							cFlags[row + 1][col] += 4;
							cFlags[row + 1][col + 1] += 8;
						}
					}
				}
			}
			
			for (int row = 0; row < rows; row++) {
				for (int col = 0; col < cols; col++) {
					byte ul = cFlags[row][col];
					byte ur = cFlags[row][col + 1];
					byte dl = cFlags[row + 1][col];
					byte dr = cFlags[row + 1][col + 1];
					// Each of 0xe, 0xd, 0xb and 0x7 is a corner missing only this cell's own bit,
					// so a dropped cell whose four neighbours were all kept gets refilled, and
					// every corner becomes 0xf. Refills change corners that later cells in this
					// row-major pass read.
					if(ul == 0xe || ul == 0x6){
						if(ur == 0xd || ur == 0x9){
							if(dl == 0xb || dl == 0x9){
								if(dr == 0x7 || dr == 0x6){
									cFlags[row][col]++;
									cFlags[row][col + 1] += 2;
									cFlags[row + 1][col] += 4;
									cFlags[row + 1][col + 1] += 8;
								}
							}
						}
					}
				}
			}
			
			base.init(cFlags,nameFmt);
		}
	}
}
