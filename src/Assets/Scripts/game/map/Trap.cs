/*
 * Puts a pit on the map that sends the hero to another map, given by the model's toMap and toGrid.
 * An untriggered pit replays a hide animation every five seconds. A triggered one loops its open
 * animation. The first entry plays the opening sequence and, at the "op" label, makes the hero
 * jump in, fade and move maps. Later entries slide the hero in and fade at once. gotoMap saves the
 * hero and the MapModel held in _map, then presents the target scene.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.map
{
	public class Trap : MoviePlacement
	{
		/// <summary>
		/// Tags the repeating hide action so playHideLoop can stop an earlier one and never stacks
		/// two loops.
		/// </summary>
		const int	HIDE_ACT_TAG = 111;
		
		game.model.MapModel		_map;
		game.model.TrapModel	_model;
		
		
		public Trap(game.model.TrapModel model,game.model.MapModel map)
		{
			_map = map;
			_model = model;
			
			////////////////////
			//
			// view
			//
			_position = MapUtils.GridToPixels(model.grid) + MapUtils.TileSize*0.5f;
			_movie = null;
			
			Vector2 dif = MapUtils.GridToPixels(1, 1);
			_viewBounds = new Rect(-dif.x / 2, -dif.y / 2, dif.x, dif.y);	
			_touchBounds = new Rect(0, 0, 0, 0);			

			////////////////////
			//
			// logic bounds
			//
			_colliderBounds = new Rect(0, 0, 0, 0);
			
			// Enter zone is one tile wide and 1.4 tiles tall around the centre: 100x50 units give
			// (-50, -35, 100, 70).
			_enterBounds = new Rect(-dif.x*0.5f, -dif.y*0.7f, dif.x * 1.0f, dif.y *1.4f);
		}
		
		protected override CCNode createViewCache() 
		{
			_movie = Flash.GetMovie(Flash.BUILDING, "didong_suiji");
			_movie.view.position = _position;
			if(!_model.isVisited)
			{
				playHideLoop();
			}else{
				playShow();
			}
			
			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;
			_colliderBounds.yMax = MapUtils.TileSize.y / 2;
			_colliderBounds.yMin = -100f;
			
			return _movie.view;
		}
		
		/// <summary>
		/// On reuse the cached view is shown again and restarts the animation for its current
		/// state.
		/// </summary>
		protected override void resetViewCahce()
		{
			_movie.view.visible = true;
			if(!_model.isVisited)
			{
				playHideLoop();
			}else{
				playShow();
			}
		}
		
		void playHideLoop()
		{
			// Rests on the last frame between hide plays.
			_movie.gotoAndStop(_movie.totalFrames-1);
			_movie.view.stopActionByTag(HIDE_ACT_TAG);
			_movie.loop=false;
			// Each cycle waits 2 seconds, plays the hide animation and waits 3 more, so it repeats
			// every 5 seconds.
			CCAction hideActs = new CCRepeatForever(
			  	CCSequence.Actions(
					new CCDelayTime(2),
			  		new CCCallBlock(playHide),
			  		new CCDelayTime(3)		
			  	) as CCActionInterval
			  );
			hideActs.tag = HIDE_ACT_TAG;
			_movie.view.runAction(hideActs);
		}
		
		void playHide()
		{
			// Cave maps stop on "recB"; other themes play from "B" to "recB".
			if(_map.theme != game.model.Theme.Cave)
			{
				_movie.gotoAndPlay("B","recB");
			}else{
				_movie.gotoAndStop("recB");
			}
		}
		
		void playShow()
		{
			_movie.loop = true;
			_movie.gotoAndPlay("op","rec");
		}
		
		public override void onHeroEnter (HeroLogic hero)
		{
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingTrap;
			// The hero ends 10 pixels below the trap's centre.
			Vector2 toPos =_position - new Vector2(0,10) ;
			if(!_model.isVisited)
			{
				// Cancels the hide loop before the opening plays.
				_movie.view.stopAllActions();
				_model.isVisited = true;
				_movie.loop = false;
				// Plays from frame 0 to "rec". The listener checks every frame until the label
				// reaches "op", then removes itself so the block runs only once.
				_movie.gotoAndPlay( 0 ,_movie.getFrame("rec"));
				_movie.frameEventMode = kFrameEventMode.EveryFrame;
				_movie.addFrameEventListener(this,(obj)=>{
					if(_movie.currentLabel == "op")
					{
						_movie.removeFrameEventListener(this);
						CCActionFiniteTime acts1 = CCSequence.Actions(
							new CCJumpTo(0.4f,toPos,150,1),
							new CCCallFunc(this,gotoMapWithTran)
						);
						CCActionFiniteTime acts2 = CCSequence.Actions(
							new CCDelayTime(0.4f),
							new CCFadeOut(0.5f)
						);						
						CCActionFiniteTime acts3 = CCSequence.Actions(
							new CCDelayTime(0.4f),
							new CCCallFunc(this,sound)
						);
						// Draws the hero above the trap during the sequence.
						hero.view.zOrder = _movie.view.zOrder+1;
						hero.view.runAction(CCSpawn.Actions(
							acts1, 
							acts2,
							acts3
						));
						// The trap switches to its open loop while the hero falls.
						playShow();
					}
				});
			}else{
				// On repeat entries the hero moves for 0.3 seconds and fades from 0.2 to 0.6
				// seconds. The transition starts at 0.6, so the fade ends just as it begins.
				PPSound.Sound("fade");
				hero.view.zOrder = _movie.view.zOrder+1;			
				hero.view.runAction(CCSequence.Actions(
					new CCDelayTime(0.6f),
					new CCCallFunc(this,gotoMapWithTran))
				);
				
				hero.view.runAction(CCSpawn.Actions(					
					new CCMoveTo(0.3f,toPos),
					CCSequence.Actions(
						new CCDelayTime(0.2f),
						new CCFadeOut(0.4f)
					)
				));
				
			}
		}
		void sound ()
		{
			PPSound.Sound("fade");
		}
		void gotoMapWithTran()
		{
			PPTransaction.StartTransaction(new GoSceneCallback(gotoMap));
		}
		
		void gotoMap()
		{
			// The exit event goes out before the hero model is changed and saved.
			NSNotificationCenter.defaultCenter.postNotification(MapMain.EVENT_SCENE_TO_EXIT,this,null);
			game.model.HeroModel hero = game.model.DataManager.Instance.hero;
			
			hero.currentMap = _model.toMap;
			// The hero's saved position is zeroed; the new scene is placed by toGrid instead.
			hero.currentPosition = Vector2.zero;
			game.model.DataManager.Instance.saveHero(hero);
			game.model.DataManager.Instance.saveMap(_map);
			// Map resources are unloaded before the next scene is presented.
			ResourcesManager.UnloadMapResourcesToPortal(_map.theme);
			CCDirector.sharedDirector.presentScene(MapMain.SceneWithRowGrid(_model.toGrid,true));
		}
		
	}
}
