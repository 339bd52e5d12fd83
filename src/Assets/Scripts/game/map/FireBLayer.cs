/*
 * Builds the background grid around fire terrain and spawns short rock movies on random non-empty
 * cells in view. The constructor turns terrain flags into a corner grid, inverts it so it marks
 * the area outside the terrain, and passes it through SeaBLayer's init. update then works like the
 * desert layer, on a one-second timer with a higher chance. Movies are pooled through takeLava and
 * onLavaEnd, capped at MaxLava. showView forwards the window to the base and keeps it for update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BBGamelib;

namespace game.map
{
	public class FireBLayer : SeaBLayer
	{
		private const float LavaInterval = 1f;
		private const int LavaChanche = 70;
		private const int MaxLava = 8;
		
		private Rect _window;
		private int _lavaCount = 0;
		private List<BBFlashMovie> _lavaCaches;
		private float _lavaElapsed = LavaInterval;
		private Grid _pridGrid = Grid.NULL_GRID;
		
		public FireBLayer (byte[][] terrianFlags)
		{
			nameInHierarchy = "FireB";
			
			int rows = terrianFlags.Length;
			int cols = terrianFlags[0].Length;
			// The corner grid is one larger in each dimension. Each non-zero terrain cell adds 1,
			// 2, 4 and 8 to its top-left, top-right, bottom-left and bottom-right corners. For
			// example, a lone cell at (0,0) gives corners 1, 2, 4 and 8, and a corner shared by
			// four filled cells reaches 0xf.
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
			
			// Swaps full and empty corners (0xf becomes 0, 0 becomes 0xf) and leaves mixed edge
			// values as they are, so fully enclosed corners drop out and open ground becomes full.
			for (int i = 0; i < flags.Length; i++) {
				for (int j = 0; j < flags[i].Length; j++) {
					if(flags[i][j] == 0xf){
						flags[i][j] = 0x0;
					}else if(flags[i][j] == 0x0){
						flags[i][j] = 0xf;
					}
				}
			}

			// This resolves to SeaBLayer's init override, which reads these corners as cell flags
			// and builds another, larger corner grid from those equal to 0xf.
			init(flags,"seaB_{0:00}.png");

			_lavaCaches = new List<BBFlashMovie>();

			scheduleUpdateWithPriority(0);
		}

		public override void showView (Rect window)
		{
			base.showView (window);
			_window = window;
		}

		public override void update (float dt)
		{
			_lavaElapsed += dt;
			if(FloatUtils.EB(_lavaElapsed,LavaInterval)){
				_lavaElapsed = 0f;
				// Values 0 to 70 of 0..99 go on, so an attempt is made on 71 of 100 ticks.
				if(UnityEngine.Random.Range(0,100) > LavaChanche) return;

				Grid min = pixelsToGrid(_window.min);
				Grid max = pixelsToGrid(_window.max);
				
				int minRow = Math.Max(min.row,0);
				int maxRow = Math.Min(max.row,_flags.Length - 1);
				int minCol = Math.Max(min.col,0);
				int maxCol = Math.Min(max.col,_flags[0].Length - 1);
				
				List<Grid> avalibles = new List<Grid>();
				int avalibleCount = 0;
				for (int row = minRow; row <= maxRow; row++) {
					for (int col = minCol; col <= maxCol; col++) {
						// _flags is set by the base layer's init, not by this class. Any non-zero
						// value counts as a candidate here.
						byte flag = _flags[row][col];
						if(flag != 0){
							Grid tmp = new Grid(row,col);
							if(tmp == _pridGrid){
								_pridGrid = Grid.NULL_GRID;
							}else{
								avalibles.Add(new Grid(row,col));
								avalibleCount++;
							}
						}
					}
				}
				
				if(avalibleCount > 0){
					BBFlashMovie lava = takeLava();
					if(lava != null){
						Grid g = avalibles[UnityEngine.Random.Range(0,avalibleCount)];
						_pridGrid = g;
						Vector2 pos = getTilePosition(g.row,g.col) + new Vector2(UnityEngine.Random.Range(-10,10),UnityEngine.Random.Range(-10,10));
						lava.view.position = pos;
					}
				}
			}
		}

		BBFlashMovie takeLava ()
		{
			if(!_lavaCaches.Any()){
				// At the cap with every movie still playing, it returns null and update places
				// nothing this tick.
				if(_lavaCount >= MaxLava) return null;

				_lavaCount++;
				BBFlashMovie lava = Flash.GetMovie(Flash.WAVE_FIRE,"ROCKA");
				lava.loop = false;
				addChild(lava.view,1);
				lava.play(onLavaEnd);
				return lava;
			}else{
				BBFlashMovie lava = _lavaCaches[0];
				_lavaCaches.RemoveAt(0);
				lava.play(onLavaEnd);
				return lava;
			}
		}

		private void onLavaEnd (BBFlashMovie lava)
		{
			_lavaCaches.Add(lava);
		}
	}
}
