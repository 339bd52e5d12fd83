using System;
using BBGamelib;
using BBGamelib.net.sf_http;
using UnityEngine;

namespace game.battle
{
	public class BlocksBanner : CCNodeRGBA
	{
		public BlocksBanner ()
		{
			cascadeColorEnabled = true;
		}
		
		protected override void init(){
			base.init();
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			Vector2 tileSize = MapUtils.TileSize;
			int columnCount = Mathf.FloorToInt(winSize.x / tileSize.x);
			// a strip of two tree rows anchored at its centre: the callers set its height per resolution (battle Map.cs, DEFMap.cs)
			contentSize = MapUtils.GridToPixels(2, columnCount + 1);
			anchorPoint = new Vector2(0.5f, 0.5f);
			float y3 = tileSize.y * 0.5f;
			float y4 = y3 + tileSize.y;
			
			// Runs columnCount + 1 times so a partial column at the right edge is covered. Each
			// column stacks tree 15 in the lower row and tree 12 in the upper row, centred in its
			// tile.
			for(int i=0; i <= columnCount; ++i){
				float x = (i + 0.5f) * tileSize.x;
				
				CCSprite tree3 = new CCSprite(string.Format("tree_{0:00}.png", 15));
				tree3.position = new Vector2(x, y3);
				this.addChild(tree3);
				
				CCSprite tree4 = new CCSprite(string.Format("tree_{0:00}.png", 12));
				tree4.position = new Vector2(x, y4);
				this.addChild(tree4);
			}
		}
	}
}
