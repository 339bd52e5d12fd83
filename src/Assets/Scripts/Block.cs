/// <summary>
/// Expands a coarse grid, one byte per tile, into a grid four times as tall and four times as wide,
/// where 1 marks a blocked cell and 0 a free one. Each tile value from 0 to 15 is read as bits.
/// Bits 1, 2, 4 and 8 each fill one 2x2 quarter of the tile's 4x4 cell, and 3, 5, 10, 12 and 15
/// combine those quarters. Values 6, 7, 9, 11, 13 and 14 fill staircase shapes instead. BlocksTo4x4
/// sends each tile to its SetBlockN helper, then blocks a fixed band along the output's edges.
/// </summary>
public class Block
{
	public Block ()
	{
	}
	
	public static byte[][] BlocksTo4x4(byte[][] blocks1248)
	{
		byte[][] blocks = new byte[blocks1248.Length * 4][];
		for (int j = 0; j < blocks.Length; j++) {
			// The width comes from the first input row only, so later rows must not be longer. A
			// 3x5 input gives 12 rows of 20 bytes, all starting at 0.
			blocks[j] = new byte[blocks1248[0].Length * 4];
		}
		for (int ti = 0; ti < blocks1248.Length; ti++) {
			for (int tj = 0; tj < blocks1248[ti].Length; tj++) {
				byte block = blocks1248[ti][tj];
				int i = ti * 4;
				int j = tj * 4;
				
				// Value 0, and any value above 0x0f, matches no filling case and leaves its 4x4
				// cell all free.
				switch (block) {
				case 0x00:
					break;
				case 0x01:
					SetBlock1(blocks, i, j);
					break;
				case 0x02:
					SetBlock2(blocks, i, j);
					break;
				case 0x03:
					SetBlock3(blocks, i, j);
					break;
				case 0x04:
					SetBlock4(blocks, i, j);
					break;
				case 0x05:
					SetBlock5(blocks, i, j);
					break;
				case 0x06:
					SetBlock6(blocks, i, j);
					break;
				case 0x07:
					SetBlock7(blocks, i, j);
					break;
				case 0x08:
					SetBlock8(blocks, i, j);
					break;
				case 0x09:
					SetBlock9(blocks, i, j);
					break;
				case 0x0a:
					SetBlock10(blocks, i, j);
					break;
				case 0x0b:
					SetBlock11(blocks, i, j);
					break;
				case 0x0c:
					SetBlock12(blocks, i, j);
					break;
				case 0x0d:
					SetBlock13(blocks, i, j);
					break;
				case 0x0e:
					SetBlock14(blocks, i, j);
					break;
				case 0x0f:
					SetBlock15(blocks, i, j);
					break;
				}
			}
		}

		//blocks四周都不能放置
		for (int i = 0; i < blocks.Length; i++) {
			// The first two and last two columns of every row are forced to 1 whatever the tiles
			// held. With a 20-wide output that is columns 0, 1, 18 and 19.
			blocks [i] [0] = 1;
			blocks [i] [1] = 1;
			blocks [i] [blocks [i].Length - 1] = 1;
			blocks [i] [blocks [i].Length - 2] = 1;
		}

		// The band is two rows deep at the start but four rows deep at the end, so a 12-row output
		// blocks rows 0, 1 and 8 to 11.
		for (int j = 0; j < blocks [0].Length; j++) {
			blocks [0] [j] = 1;
			blocks [1] [j] = 1;
			blocks [blocks.Length - 1] [j] = 1;
			blocks [blocks.Length - 2] [j] = 1;
			blocks [blocks.Length - 3] [j] = 1;
			blocks [blocks.Length - 4] [j] = 1;
		}
			
		return blocks;
	}

	/// <summary>
	/// ti and tj are the cell's first output row and column, already multiplied by four. Bit 1
	/// fills rows 2-3, columns 2-3 of the cell, bit 2 fills rows 2-3, columns 0-1, bit 4 fills rows
	/// 0-1, columns 2-3, and bit 8 fills rows 0-1, columns 0-1.
	/// </summary>
	private static void SetBlock1(byte[][] blocks, int ti, int tj)
	{
		blocks [ti + 2] [tj + 2] = 1;
		blocks [ti + 2] [tj + 3] = 1;
		blocks [ti + 3] [tj + 2] = 1;
		blocks [ti + 3] [tj + 3] = 1;
	}
	
	private static void SetBlock2(byte[][] blocks, int ti, int tj)
	{
		blocks [ti + 2] [tj] = 1;
		blocks [ti + 2] [tj + 1] = 1;
		blocks [ti + 3] [tj] = 1;
		blocks [ti + 3] [tj + 1] = 1;
	}

	private static void SetBlock4(byte[][] blocks, int ti, int tj)
	{
		blocks [ti] [tj + 2] = 1;
		blocks [ti] [tj + 3] = 1;
		blocks [ti + 1] [tj + 2] = 1;
		blocks [ti + 1] [tj + 3] = 1;
	}
	
	private static void SetBlock8(byte[][] blocks, int ti, int tj)
	{
		blocks [ti] [tj] = 1;
		blocks [ti] [tj + 1] = 1;
		blocks [ti + 1] [tj] = 1;
		blocks [ti + 1] [tj + 1] = 1;
	}

	/// <summary>
	/// Composite values are the union of their bit quarters, so 3 is 1 plus 2; 5, 10, 12 and 15
	/// work the same way.
	/// </summary>
	private static void SetBlock3(byte[][] blocks, int ti, int tj)
	{
		SetBlock1 (blocks, ti, tj);
		SetBlock2 (blocks, ti, tj);
	}

	private static void SetBlock5(byte[][] blocks, int ti, int tj)
	{
		SetBlock1 (blocks, ti, tj);
		SetBlock4 (blocks, ti, tj);
	}

	/// <summary>
	/// Value 6 fills 11 of the 16 cells in a staircase from row 0, columns 2-3, down to row 3,
	/// columns 0-2. This leaves (3,3) and the cells (0,0), (0,1), (1,0) and (2,0) free.
	/// </summary>
	private static void SetBlock6(byte[][] blocks, int ti, int tj)
	{
		blocks [ti] [tj + 2] = 1;
		blocks [ti] [tj + 3] = 1;
		blocks [ti + 1] [tj + 1] = 1;
		blocks [ti + 1] [tj + 2] = 1;
		blocks [ti + 1] [tj + 3] = 1;
		blocks [ti + 2] [tj + 1] = 1;
		blocks [ti + 2] [tj + 2] = 1;
		blocks [ti + 2] [tj + 3] = 1;
		blocks [ti + 3] [tj] = 1;
		blocks [ti + 3] [tj + 1] = 1;
		blocks [ti + 3] [tj + 2] = 1;
	}

	/// <summary>
	/// 7 is 6 plus cell (3,3), so only the free cells around (0,0) remain.
	/// </summary>
	private static void SetBlock7(byte[][] blocks, int ti, int tj)
	{
		SetBlock6 (blocks, ti, tj);
		blocks [ti + 3] [tj + 3] = 1;
	}
	
	/// <summary>
	/// Value 9 mirrors 6, with a staircase from row 0, columns 0-1, to row 3, columns 1-3. It
	/// leaves (3,0) and the cells (0,2), (0,3), (1,3) and (2,3) free.
	/// </summary>
	private static void SetBlock9(byte[][] blocks, int ti, int tj)
	{
		blocks [ti] [tj] = 1;
		blocks [ti] [tj + 1] = 1;
		blocks [ti + 1] [tj] = 1;
		blocks [ti + 1] [tj + 1] = 1;
		blocks [ti + 1] [tj + 2] = 1;
		blocks [ti + 2] [tj] = 1;
		blocks [ti + 2] [tj + 1] = 1;
		blocks [ti + 2] [tj + 2] = 1;
		blocks [ti + 3] [tj + 1] = 1;
		blocks [ti + 3] [tj + 2] = 1;
		blocks [ti + 3] [tj + 3] = 1;
	}
	
	private static void SetBlock10(byte[][] blocks, int ti, int tj)
	{
		SetBlock2 (blocks, ti, tj);
		SetBlock8 (blocks, ti, tj);
	}
	
	/// <summary>
	/// 11 adds cell (3,0) to 9.
	/// </summary>
	private static void SetBlock11(byte[][] blocks, int ti, int tj)
	{
		SetBlock9 (blocks, ti, tj);
		blocks [ti + 3] [tj] = 1;
	}

	private static void SetBlock12(byte[][] blocks, int ti, int tj)
	{
		SetBlock4 (blocks, ti, tj);
		SetBlock8 (blocks, ti, tj);
	}

	/// <summary>
	/// 13 fills the four cells around (0,3) that 9 leaves free, so only (3,0) stays open.
	/// </summary>
	private static void SetBlock13(byte[][] blocks, int ti, int tj)
	{
		SetBlock9 (blocks, ti, tj);
		blocks [ti] [tj + 2] = 1;
		blocks [ti] [tj + 3] = 1;
		blocks [ti + 1] [tj + 3] = 1;
		blocks [ti + 2] [tj + 3] = 1;
	}

	/// <summary>
	/// 14 fills the cells around (0,0) that 6 leaves free, so only (3,3) stays open.
	/// </summary>
	private static void SetBlock14(byte[][] blocks, int ti, int tj)
	{
		SetBlock6 (blocks, ti, tj);
		blocks [ti] [tj] = 1;
		blocks [ti] [tj + 1] = 1;
		blocks [ti + 1] [tj] = 1;
		blocks [ti + 2] [tj] = 1;
	}
	
	private static void SetBlock15(byte[][] blocks, int ti, int tj)
	{
		SetBlock1 (blocks, ti, tj);
		SetBlock2 (blocks, ti, tj);
		SetBlock4 (blocks, ti, tj);
		SetBlock8 (blocks, ti, tj);
	}
}
