using System;
using BBGamelib;
using BBGamelib.net.sf_http;
using UnityEngine;

namespace game.battle
{
	public class BlocksBanner : CCNode
	{
		public BlocksBanner ()
		{
		}
		
		protected override void init(){
			base.init();
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			Vector2 tileSize = MapUtils.TileSize;
			int columnCount = Mathf.FloorToInt(winSize.x / tileSize.x);
			float y1 = 0;
			float y2 = 0;
			float y3 = 0;
			float y4 = 0;
			//美术说每个分辨率下背景不同所以调整高度用的参数也不同
			if(Resolution.Type == kResolution.k1136x640){
				y1 = winSize.y - 5;
				y2 = y1 - tileSize.y;
				y3 = - 15;
				y4 = y3 + tileSize.y;
			}
			else if(Resolution.Type == kResolution.k1024x768){
				y1 = winSize.y - 50;
				y2 = y1 - tileSize.y;
				y3 = 45;
				y4 = y3 + tileSize.y;
			}
			else{
				y1 = winSize.y - 5;
				y2 = y1 - tileSize.y;
				y3 = 20;
				y4 = y3 + tileSize.y;
			}
			
			for(int i=0; i <= columnCount; ++i){
				float x = (i + 0.5f) * tileSize.x;
				
				CCSprite tree1 = new CCSprite(string.Format("tree_{0:00}.png", 15));
				tree1.position = new Vector2(x, y1);
				this.addChild(tree1);
				
				CCSprite tree2 = new CCSprite(string.Format("tree_{0:00}.png", 3));
				tree2.position = new Vector2(x, y2);
				this.addChild(tree2);
				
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
