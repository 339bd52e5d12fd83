/*
 * Abstract battle map that builds and aligns the scene's layers, owns the hero, and decides when a
 * battle ends. Its constructor asks subclasses for the tile grid and the block layer, then stacks
 * land, banner, blocks, hero, placement and effect layers. It positions them for the current
 * screen resolution. start launches every monster, and pause and resume toggle the isPaused flag
 * that bullets check. onMonsterDiedForGameoverPrepare checks whether the dead monster's side is
 * wiped out; if so, it zooms in, slows time, and posts EVENT_WIN or EVENT_FAIL.
 */
using System.Collections.Generic;
using System.Linq;
using BBGamelib;
using game.model;
using UnityEngine;

namespace game.battle
{
	public abstract class Map : CCNodeRGBA
	{
		public const string
		EVENT_FAIL = "EVENT_FAIL";
		public const string
		EVENT_WIN = "EVENT_WIN";
		protected const int cols = 9;
		protected const int rows = 5;
		
		public CCNode tipOnGroundLayer { get { return _tipOnGroundLayer; } }
		public BattlePlacementLayer placementLayer { get { return _placementLayer; } }
		public BlockLayer blockLayer { get { return _blockLayer; } }
		public byte[][] tiles { get { return _tiles; } }
		public byte[][] tiles2x2 { get { return _tiles2x2; } }
		public CCNode sfxOnGroudLayer { get { return _sfxOnGroudLayer;  } }
		public CCNode sfxLayer { get { return _sfxLayer; } }
		public Hero hero { get { return _hero; } }
		public bool isPaused { get { return _isPaused;  } }
		public bool isGameover { get { return _isGameover; } set { _isGameover = value; } }
		

		public Map(Army heroArmy, Army enemyArmy, Theme theme, byte[][] tiles)
		{
			nameInHierarchy = "Map";
			this.cascadeColorEnabled = true;
			
			// Subclasses supply the tiles when none are given. generateBlocks and
			// generateBlocksLayer are called from this base constructor, so an override runs
			// before the subclass constructor body.
			if ( tiles == null ) {
				tiles = generateBlocks(rows, cols);
			}
			_tiles = tiles;
			_tiles2x2 = MapGenerator.GenerateBlocks2x2(tiles);
			
			var winSize = CCDirector.sharedDirector.winSize;
			
			var land = generateLand(theme);
			addChild(land);
			
			_tipOnGroundLayer = new CCNodeRGBA();
			_tipOnGroundLayer.nameInHierarchy = "TipOnLand";
			addChild(_tipOnGroundLayer);
			
			var bottomBanner = generateBottomBanner(theme);
			addChild(bottomBanner, 2);
			bottomBanner.position = new Vector2(winSize.x/2, 0);
			
			
			_blockLayer = generateBlocksLayer(tiles, theme);
			addChild(_blockLayer);
			
			// The hero is created before the placement layer exists.
			_hero = new Hero(this);
			_hero.wait();
			addChild(_hero.view);
			
			_sfxOnGroudLayer = new CCNode();
			_sfxOnGroudLayer.nameInHierarchy = "SfxOnGroudLayer";
			addChild(_sfxOnGroudLayer, 1);
			
			_placementLayer = new BattlePlacementLayer(this, heroArmy, enemyArmy, theme);
			_placementLayer.nameInHierarchy = "PlacementLayer";
			addChild(_placementLayer, 1);
			
			_sfxLayer = new CCNode();
			_sfxLayer.nameInHierarchy = "SfxLayer";
			addChild(_sfxLayer, 3);
			
			// Layout depends on screen resolution, and only the 1136x640 case leaves the layer
			// scale at 1.
			if ( Resolution.Type == kResolution.k1136x640 ) {
				bottomBanner.positionY = 35;
				_blockLayer.positionX = winSize.x/2 + 20;
				_hero.view.position = new Vector2(100, winSize.y-125);
			}
			else if ( Resolution.Type == kResolution.k1024x768 ) {
				bottomBanner.positionY = 100;
				_blockLayer.positionX = winSize.x/2;
				_hero.view.position = new Vector2(80, winSize.y-165);
				_blockLayer.positionY = -10;
				
				var scale = 0.96f;
				_blockLayer.scale = scale;
				_placementLayer.scale = scale;
				_tipOnGroundLayer.scale = scale;
				_sfxLayer.scale = scale;
			}
			else {
				bottomBanner.positionY = 35;
				_blockLayer.positionX = winSize.x/2;
				_hero.view.position = new Vector2(70, winSize.y-125);
				_blockLayer.positionY = -20;
				
				var scale = 0.93f;
				_blockLayer.scale = scale;
				_placementLayer.scale = scale;
				_tipOnGroundLayer.scale = scale;
				_sfxLayer.scale = scale;
			}
			// Lift the blocks above the banner by the banner's offset, plus a 50-unit gap, plus
			// half the block layer's height.
			_blockLayer.positionY += bottomBanner.positionY + 50 + _blockLayer.contentSize.y/2;
			
			// The overlay layers copy the placement layer's position, anchor and size, so a given
			// point means the same spot in each.
			_placementLayer.position = _blockLayer.position;
			_sfxLayer.anchorPoint = _placementLayer.anchorPoint;
			_sfxLayer.contentSize = _placementLayer.contentSize;
			_sfxLayer.position = _placementLayer.position;
			_sfxOnGroudLayer.anchorPoint = _sfxLayer.anchorPoint;
			_sfxOnGroudLayer.contentSize = _sfxLayer.contentSize;
			_sfxOnGroudLayer.position = _sfxLayer.position;
			_tipOnGroundLayer.anchorPoint = _placementLayer.anchorPoint;
			_tipOnGroundLayer.contentSize = _placementLayer.contentSize;
			_tipOnGroundLayer.position = _placementLayer.position;
			
			_isPaused = false;
			_isGameover = false;
		}
		
		protected abstract byte[][] generateBlocks(int rows, int cols);
		protected abstract BlockLayer generateBlocksLayer(byte[][] tiles, Theme theme);
		
		public void onMonsterDiedForGameoverPrepare(Monster mon)
		{
			// Only the dead monster's side is checked; the battle ends when all of that side is
			// dead.
			var gameover = gameoverCheck(mon.isEvil);
			if ( gameover ) {
				_isPaused = true;
				_isGameover = true;
				
				// Target offset that, at the doubled scale, moves the monster's point toward the
				// screen centre. It is clamped to [-winSize, 0] so the doubled map still covers
				// the screen. Example at 1136x640 with the monster at world (100, 300): (568-200,
				// 320-600) = (368, -280), clamped to (0, -280).
				Vector2 fp = CCDirector.sharedDirector.winSize/2 - _placementLayer.convertToWorldSpace(mon.view.position) * 2f;
				fp.x = Mathf.Max(fp.x, -CCDirector.sharedDirector.winSize.x*1);
				fp.x = Mathf.Min(fp.x, 0);
				fp.y = Mathf.Max(fp.y, -CCDirector.sharedDirector.winSize.y*1);
				fp.y = Mathf.Min(fp.y, 0);
				var moveTo = new CCMoveTo(0.1f, fp);
				var scaleBy = new CCScaleTo(0.1f, 2f);
				var sequeue = CCSpawn.Actions(moveTo, scaleBy) as CCActionInterval;
				
				var callfunc1 = new CCCallFunc(this, onScaleEnd);
				
				CCCallFunc callfunc2 = null;
				// Wiping out the evil side is a win; wiping out the hero side is a loss.
				if ( mon.isEvil ) {
					PPSound.Sound("win");
					callfunc2 = new CCCallFunc(this, onGameWin);
				}
				else {
					PPSound.Sound("fail");
					callfunc2 = new CCCallFunc(this, onGameFailed);
				}
				
				// Zoom in over 0.1 s, slow the scheduler to quarter speed, hold for 0.7 s, then
				// restore speed and post the result.
				var sequeue2 = CCSequence.Actions(sequeue, callfunc1, new CCDelayTime(0.7f), callfunc2);
				runAction(sequeue2);
			}
		}
		
		private void onScaleEnd()
		{
			// Quarter-speed slow motion; onGameWin and onGameFailed restore the scale to 1.
			CCDirector.sharedDirector.scheduler.timeScale = 0.25f;
		}
		
		private void onGameWin()
		{
			CCDirector.sharedDirector.scheduler.timeScale = 1f;
			NSNotificationCenter.defaultCenter.postNotification(EVENT_WIN, this, null);
		}
		
		private void onGameFailed()
		{
			CCDirector.sharedDirector.scheduler.timeScale = 1f;
			NSNotificationCenter.defaultCenter.postNotification(EVENT_FAIL, this, null);
		}
		
		public virtual void start()
		{
			// Clear the ground tips before monsters start; hero monsters start before evil ones.
			_tipOnGroundLayer.removeAllChildrenAndCleanup(true);
			
			foreach ( var mon in _placementLayer.heroMonsters ) {
				mon.start();
			}
			foreach ( var mon in _placementLayer.evilMonsters ) {
				mon.start();
			}
		}
		
		public virtual void stop()
		{
		}
		
		public virtual void pause()
		{
			// Bullet.update reads this flag and stops moving while it is set.
			_isPaused = true;
			Cocos2dUtils.PauseTimersForHierarchy(this);
		}
		
		public virtual void resume()
		{
			_isPaused = false;
			Cocos2dUtils.ResumeTimersForHierarchy(this);
		}
		
		protected virtual CCNode generateLand(Theme theme)
		{
			var winSize = CCDirector.sharedDirector.winSize;
			
			var landLayer = new LandLayer(theme);
			landLayer.nameInHierarchy = "Land";
			landLayer.position = winSize * 0.5f;

			var bottom = new CCSprite(string.Format("warbg_{0}.png", theme.name));
			bottom.anchorPoint = new Vector2(0.5f, 0);
			// Stretch the backdrop to the screen width. It is bottom-anchored and placed in screen
			// coordinates, then converted into the land layer's space.
			bottom.scale = winSize.x/bottom.contentSize.x;
			
			if ( Resolution.Type == kResolution.k1024x768 )
				bottom.position = landLayer.convertToNodeSpace(new Vector2(winSize.x/2, winSize.y-bottom.contentSize.y+20));
			else
				bottom.position = landLayer.convertToNodeSpace(new Vector2(winSize.x/2, winSize.y-bottom.contentSize.y+50));
			landLayer.addChild(bottom);
			
			return landLayer;
		}
		
		protected virtual CCNode generateBottomBanner(Theme theme)
		{
			var banner = Banner.BottomBanner(theme);
			banner.nameInHierarchy = "BottomBanner";
			return banner;
		}
		
		private bool gameoverCheck(bool isEvil)
		{
			List<Monster> monsters = null;
			if ( isEvil ) {
				monsters = _placementLayer.evilMonsters;
			}
			else {
				monsters = _placementLayer.heroMonsters;
			}
			
			// An empty list counts as wiped out.
			var gameover = true;
			foreach ( var mon in monsters ) {
				if ( mon.isDead == false ) {
					gameover = false;
					break;
				}
			}
			return gameover;
		}

		
		protected byte[][] _tiles;
		protected byte[][] _tiles2x2;
		protected CCNode _tipOnGroundLayer;
		protected CCNode _sfxOnGroudLayer;	// 地上面的一层
		protected BattlePlacementLayer _placementLayer;
		protected BlockLayer _blockLayer;
		
		protected CCNode _sfxLayer;
		protected Hero _hero;
		
		protected bool _isPaused;
		protected bool _isGameover;
	};
}
