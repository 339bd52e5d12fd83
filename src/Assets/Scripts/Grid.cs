/// <summary>
/// Value type for one map cell (row, column) with value equality. NULL_GRID (-1, -1) marks "no
/// cell", and the hash mixes row×397 with col.
/// </summary>
public struct Grid {
	public static readonly Grid NULL_GRID = new Grid(-1, -1);

	public int row;
	public int col;

	public Grid(int row, int col) {
		this.row = row;
		this.col = col;
	}

	public static bool operator ==(Grid a, Grid b) {
		return a.row == b.row && a.col == b.col;
	}

	public static bool operator !=(Grid a, Grid b) {
		return !(a == b);
	}

	public override bool Equals(object obj) {
		if (!(obj is Grid)) {
			return false;
		}
		return this == (Grid)obj;
	}

	public override int GetHashCode() {
		return (row * 397) ^ col;
	}

	public override string ToString() {
		return string.Format("[Grid:{0},{1}]", row, col);
	}
}
