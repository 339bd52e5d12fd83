/*
 * Finds a path on a byte grid for a mover that covers a rectangle of cells, and stops once the
 * mover's border touches a target rectangle. findPath runs A* with a Manhattan heuristic. It uses
 * getNeabyGrids to list the cells around a footprint, IsBlocked to test whether the footprint fits
 * at a cell, and reconstructPath to follow parent links back to the start. The nodes in _nodes
 * outlive a call and are reset at the start of each search. A cell is free only when its byte is
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BBGamelib;


public class AStar
{
	class Node
	{
		public float g;
		public float f;
		public int col;
		public int row;
		public Node parent;

		public Node(int row, int col)
		{
			this.row = row;
			this.col = col;
			g = float.MaxValue;
			f = float.MaxValue;
		}

		public override string ToString()
		{
			return string.Format("[Node:{0},{1}]", this.row, this.col);
		}
	}

	/// <summary>
	/// Indexed [row][col]. Rows are sized from _grids[0], so every row is taken to be that long.
	/// </summary>
	private byte[][] _grids;
	private Node[][] _nodes;

	public AStar(byte[][] grids)
	{
		_grids = grids;
	}

	public List<Grid> findPath(Grid start, Grid sptSize, Grid end, Grid endSize)
	{
		// Later calls reset every node already created, so scores and parents from the previous
		// search don't carry over.
		if (_nodes == null) {
			_nodes = new Node[_grids.Length][];
		} else {
			for (int i = 0; i < _nodes.Length; i++) {
				if (_nodes[i] == null) {
					continue;
				}
				for (int j = 0; j < _nodes[i].Length; j++) {
					if (_nodes[i][j] == null) {
						continue;
					}
					Node node = _nodes[i][j];
					node.g = float.MaxValue;
					node.f = float.MaxValue;
					node.parent = null;
				}
			}
		}

		HashSet<Node> closedSet = new HashSet<Node>();
		List<Node> openSet = new List<Node>();

		Node startNode = this.takeNode(start.row, start.col);
		startNode.g = 0;
		startNode.f = this.getHeuristicEstimate(start, end);

		openSet.Add(startNode);

		while (openSet.Any())
		{
			Node current = findLowestFScoreNode(openSet);

			openSet.Remove(current);
			closedSet.Add(current);

			// This only changes the order in which neighbours are visited, and so how ties break.
			// Example: current (2,1) and end (4,7) give a column gap of 6 and a row gap of 2; 6 ≥
			// 2, so horizontal cells come first.
			bool horizonFirst = Math.Abs(current.col - end.col) >= Math.Abs(current.row - end.row);

			// Goal test over the footprint's whole border, corners included. Any border cell
			// inside the end rectangle ends the search, so the path stops beside the target, not
			// on it.
			foreach (Grid neighbor in getNeabyGrids(current.row, current.col, sptSize.row, sptSize.col, horizonFirst, true)) {
				if (neighbor == Grid.NULL_GRID) {
					continue;
				}
				if (neighbor.row >= end.row && neighbor.row < end.row + endSize.row && neighbor.col >= end.col && neighbor.col < end.col + endSize.col)
				{
					return reconstructPath(current);
				}
			}

			// Steps are single cells in four directions. Real entries are packed at the front of
			// the array, so the first NULL_GRID ends the list.
			foreach (Grid neighbor in getNeabyGrids(current.row, current.col, 1, 1, horizonFirst, false)) {
				if (neighbor == Grid.NULL_GRID) {
					break;
				}
				Node neighborNode = takeNode(neighbor.row, neighbor.col);
				if (neighborNode == null || closedSet.Contains(neighborNode)) {
					continue;
				}
                
                // One step costs 1, or float.MaxValue when the footprint doesn't fit at neighbor.
                float tentativeGScore = CalculateNeighborG(new Grid(current.row, current.col), neighbor, sptSize);
				
				if (FloatUtils.Small(tentativeGScore, neighborNode.g)) {
					neighborNode.parent = current;
					neighborNode.g = tentativeGScore;
					neighborNode.f = tentativeGScore + getHeuristicEstimate(neighbor, end);

					bool isOpened = openSet.Contains(neighborNode);
					if (!isOpened) {
						openSet.Add(neighborNode);
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Linear scan; the strict comparison keeps the earliest node on ties.
	/// </summary>
	private Node findLowestFScoreNode(List<Node> nodes)
	{
		Node lowestNode = null;
		foreach (Node node in nodes)
		{
			if (lowestNode == null)
			{
				lowestNode = node;
			}
			else if (node.f < lowestNode.f)
			{
				lowestNode = node;
			}
		}
		return lowestNode;
	}

	/// <summary>
	/// Coordinates outside the grid yield null, which findPath skips. A missing row is allocated
	/// with the width of _grids[0].
	/// </summary>
	private Node takeNode(int row, int col)
	{
		if (row < 0 || row >= _nodes.Length) return null;
		if (_nodes[row] == null)
			_nodes[row] = new Node[_grids[0].Length];
		if (col < 0 || col >= _nodes[row].Length) return null;
		Node node = _nodes[row][col];
		if (node == null)
		{
			node = new Node(row, col);
			_nodes[row][col] = node;
		}
		return node;
	}

	/// <summary>
	/// The manhattan distance.
	/// </summary>
	private float getHeuristicEstimate(Grid start, Grid end)
	{
		return Mathf.Abs(start.row - end.row) + Mathf.Abs(start.col - end.col);
	}

	/// <summary>
	/// Walks parents back to the start node, whose parent is null, then reverses the list. Example:
	/// (3,5)→(3,4)→(2,4) gives [(2,4),(3,4),(3,5)].
	/// </summary>
	private List<Grid> reconstructPath(Node node)
	{
		List<Grid> pathList = new List<Grid>();
		for (; node != null; node = node.parent)
		{
			var currentPos = new Grid(node.row, node.col);
			pathList.Add(currentPos);
		}
		pathList.Reverse();
		return pathList;
	}
    
    /// <summary>
    /// Lists the cells bordering an h-by-w footprint whose top-left is (row, col). The array has
    /// 2w+2h slots, plus 4 corner slots when allowOblique; h=2, w=3 gives 14. A left, right, top or
    /// bottom cell beyond that edge of the grid is skipped, which leaves trailing slots as
    /// NULL_GRID.
    /// </summary>
    private Grid[] getNeabyGrids(int row, int col, int h, int w, bool horizonFirst, bool allowOblique)
    {
        Grid[] neabyGrids = new Grid[w * 2 + h * 2 + (allowOblique ? 4 : 0)];
        for (int i = 0; i < neabyGrids.Length; i++) {
            neabyGrids[i] = Grid.NULL_GRID;
        }
        
        //boarder grids
        int loc = 0;
        if (horizonFirst)
        {
            //left and right grids
            for (int i = 0; i < h; i++)
            {
                int posY = row + i;
                int posXL = col - 1;
                int posXR = col + w;
                if (posXL >= 0)
                {
                    neabyGrids[loc++] = new Grid(posY, posXL);
                }
                if (posXR < _grids[0].Length)
                {
                    neabyGrids[loc++] = new Grid(posY, posXR);
                }
            }
            
            //top and bottom grids
            for (int i = 0; i < w; i++)
            {
                int posX = col + i;
                int posYB = row + h;
                int posYT = row - 1;
                if (posYB < _grids.Length)
                {
                    neabyGrids[loc++] = new Grid(posYB, posX);
                }
                if (posYT >= 0)
                {
                    neabyGrids[loc++] = new Grid(posYT, posX);
                }
            }
        } else {
       		//top and bottom grids
            for (int i = 0; i < w; i++)
            {
                int posX = col + i;
                int posYB = row + h;
                int posYT = row - 1;
                if (posYB < _grids.Length)
                {
                    neabyGrids[loc++] = new Grid(posYB, posX);
                }
                if (posYT >= 0)
                {
                    neabyGrids[loc++] = new Grid(posYT, posX);
                }
            }
            //left and right grids
            for (int i = 0; i < h; i++)
            {
                int posY = row + i;
                int posXL = col - 1;
                int posXR = col + w;
                if (posXL >= 0)
                {
                    neabyGrids[loc++] = new Grid(posY, posXL);
                }
                if (posXR < _grids[0].Length)
                {
                    neabyGrids[loc++] = new Grid(posY, posXR);
                }
            } 
        }
        
        if (allowOblique)
        {
            neabyGrids[loc++] = new Grid(row - 1, col - 1);
            neabyGrids[loc++] = new Grid(row + h, col - 1);
            neabyGrids[loc++] = new Grid(row + h, col + w);
            neabyGrids[loc++] = new Grid(row - 1, col + w);
        }
        return neabyGrids;
    }
    
    private float CalculateNeighborG(Grid current, Grid neighbor, Grid sptSize)
    {
        float costG = 1;
        if (IsBlocked(current, neighbor, sptSize))
        {
            costG = float.MaxValue;
        }
        return costG;
    }
    
    /// <summary>
    /// Returns true when the footprint of size, placed at to, leaves the grid or covers a nonzero
    /// cell. Cells shared with the footprint at from are skipped, since the mover already stands
    /// there: a 2x2 mover going from (3,3) to (3,4) checks only column 5 of rows 3 and 4. Here posX
    /// holds the row and posY the column.
    /// </summary>
    private bool IsBlocked(Grid from, Grid to, Grid size)
    {
        int row = to.row;
		int col = to.col;
		byte[][] grids = _grids;
        if (row < 0 || row + size.row > grids.Length) return true;
        if (col < 0 || col + size.col > grids[row].Length) return true;
        
        for (int i = 0; i < size.row; i++) {
            for (int j = 0; j < size.col; j++) {
                int posX = row + i;
                int posY = col + j;
                if (posX >= from.row && posX < from.row + size.row && posY >= from.col && posY < from.col + size.col) {
                    continue;
                }
                byte value = grids[posX][posY];
                if (value != 0) {
                    return true;
                }
            }
        }
        return false;
    }
}
