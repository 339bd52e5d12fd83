/*
 * A city placement on the map. Its enemy state is refreshed from the hero's stage progress in the
 * constructor and again in resetQuestIco. The view shows either a boss head or an animated mission
 * marker when an enemy is present. Tapping a city with an enemy opens a tip listing its army,
 * positioned to stay on screen. Entering the city plays a short hero animation, then switches to a
 * battle scene or a city scene after saving the hero and the map. The army is built lazily by
 * setArmy from the model's level and a seed derived from position, and it is shared by the tip and
 * the battle.
 */
using UnityEngine;
using BBGamelib;
using game.model;
namespace game.map
{
    public class City : MoviePlacement
    {
		private const string IMAGE = "images/ui_entity";
        CityModel _model;
        /// <summary>
        /// Built on demand by setArmy, and set to null by resetQuestIco when the enemy is removed.
        /// </summary>
        Army _army;
		MapModel _map;
        public City(CityModel model, MapModel map)
        {
            _model = model;
			_map = map;
			// Anchor point: half a tile across and 0.7 of a tile up from the grid corner.
			_position = MapUtils.GridToPixels(model.grid)+new Vector2(MapUtils.TileSize.x*0.5f,MapUtils.TileSize.y*0.7f);
			_movie = null;
			
			Vector2 tileSize = MapUtils.GridToPixels(3,10);
			_viewBounds = new Rect(-tileSize.x/2,-tileSize.y/5,tileSize.x,tileSize.y);
			_touchBounds = new Rect(0,0,0,0);
			_colliderBounds = new Rect(0,0,0,0);
			Vector2 enterSize = MapUtils.TileSize;
			_enterBounds = new Rect(-enterSize.x*0.5f,-enterSize.y*0.7f,enterSize.x*1,enterSize.y*0.7f);


            HeroModel hero = DataManager.Instance.hero;
            if (_model.isFriendCity)
            {       //若已经占领此城，开始探索时会生成新的任务
                // A friend city has an enemy only while the hero's currentWorldStrike equals
                // currentStage; otherwise the enemy is cleared. diamondFetched is reset only when
                // the enemy is newly switched on, so an existing enemy keeps its value.
                if (hero.currentWorldStrike == hero.currentStage)
                {
                    if (!_model.hasEnemy)
                    {
                        _model.hasEnemy = true;
                        _model.diamondFetched = false;
                    }
                    // The enemy level is clamped to at least 1.
                    _model.level = Mathf.Max(hero.currentEnemyLevel, 1);
                }
                else
                {
                    _model.hasEnemy = false;
                }
            }
        }
		/// <summary>
		/// The army is created before the view so that a later tap or battle finds it ready.
		/// </summary>
		protected override CCNode createViewCache ()
		{
			if (_model.hasEnemy)
			{
				if (_army == null)
					setArmy();
			}

			_movie = Flash.GetMovie(Flash.BUILDING,"zhucheng");
			_movie.view.position = _position;
			_movie.loop = true;
			_movie.play();

			_viewBounds = _movie.bounds;
			_colliderBounds = _viewBounds;
			_colliderBounds.yMax = MapUtils.TileSize.y*3;
			_colliderBounds.yMin = -40;

	        HeroModel hero = DataManager.Instance.hero;
            BBFlashMovie mission = _movie.getChildByClassName("misson");
			if (_model.hasEnemy)
			{
				if (_model.bossId != null)
				{
					BBFlashMovie bossHead = Flash.GetMovie(Flash.UI_MAIN,"citihead");
					bossHead.gotoAndStop(0);
					// The frame label is the stage as two digits, so stage 7 selects "h07".
					bossHead.gotoAndStop(string.Format("h{0:00}",hero.currentStage));
					_movie.view.addChild(bossHead.view,1000);

					mission.view.visible = false;

					// With a boss, the boss head is both the visible marker and the tap area, and
					// the mission marker is hidden.
					_touchBounds = bossHead.bounds;
				}
				else
				{
					int start = mission.getFrame("em");
					int stop = mission.totalFrames-1;
					mission.gotoAndPlay(start,stop);

					// A non-boss enemy gets a fixed tap area and loops the marker from the "em"
					// frame to the end.
					_touchBounds = new Rect(-150,-150,300,250);
				}
			}
			else
			{
				// Without an enemy, the touch bounds stay as set earlier: empty from the
				// constructor, or whatever resetQuestIco left.
				mission.view.visible = false;
			}
			return _movie.view;
        }
        /// <summary>
        /// Re-applies the constructor's enemy rule to a live city and also resets the tap area and
        /// the army. The marker is updated only if the view already exists. Non-friend cities are
        /// left untouched.
        /// </summary>
        public void resetQuestIco()
        {
            if(_model.isFriendCity){
                HeroModel hero = DataManager.Instance.hero;
                if (hero.currentWorldStrike == hero.currentStage)
                {
                    if (!_model.hasEnemy)
                    {
                        _model.hasEnemy = true;
                        _model.diamondFetched = false;
                    }
                    _model.level = hero.currentEnemyLevel;
                    _touchBounds = new Rect(-150,-150,300,250);
                }
                else
                {
                    _model.hasEnemy = false;
                    _army = null;
                    _touchBounds = new Rect(0,0,0,0);
                }
                if(_movie!=null){
                    updateMission();
                }
            }
        }
		/// <summary>
		/// After the base reset, the mission marker is resynced with the current enemy state.
		/// </summary>
		protected override void resetViewCahce ()
		{
			base.resetViewCahce ();
			updateMission();
		}
        private void setArmy()
        {
            _army = new Army();
		
			int highestMonsterLevel = _model.maxMonLevel;
			// Once the hero has any revolution, the monster level cap is removed.
			if(DataManager.Instance.hero.revolution>0)
				highestMonsterLevel = int.MaxValue;
            // Seeded from the position, the same seed that gotoFight passes to the battle scene.
            _army.init(_model.level, 5, GetSeed(_position), _model.mosnterIds, MapModel.kType.any, highestMonsterLevel, true);
        }

        /// <summary>
        /// Shows the looping marker only for a non-boss enemy. A boss head added in createViewCache
        /// is not touched here.
        /// </summary>
        private void updateMission()
        {
            BBFlashMovie mission = _movie.getChildByClassName("misson");
			if (_model.hasEnemy && _model.bossId == null)
			{
				int start = mission.getFrame("em");
				int stop = mission.totalFrames-1;
				mission.gotoAndPlay(start,stop);
				mission.view.visible = true;
			}
			else
			{
				mission.view.visible = false;
			}
        }
        public override void onTouched(HeroLogic hero)
        {
            if (hero.visitingStatus == HeroLogic.kVisitingStatus.VisitingWeeken)
            {   //若当前状态为拜访别人，则不进入详细页面
                return;
            }
            // Cities without an enemy ignore taps. The army is built now if the view never built
            // it.
            if (!_model.hasEnemy)
            {
                return;
            }
            if (_army == null)
            {
                this.setArmy();
            }
            CCNode dialog;
            
            
            // These sprite frames are loaded for the tip and released in onTipDialogClosed.
            CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);
            Vector2 winSize = CCDirector.sharedDirector.winSize;
            BBFlashMovie movie = Flash.GetMovie(Flash.UI_ENTITY,"dfxingxi");
            movie.gotoAndStop(0);
            Rect bounds = movie.bounds;
            // The tip first sits just above the top of the city's view, converted to world
            // coordinates.
            Vector2 tipPosition = new Vector2(_position.x,_position.y+viewBounds.yMax - bounds.yMin);
            tipPosition = _movie.view.parent.convertToWorldSpace(tipPosition);
            Vector2 cityWorldPosition = _movie.view.parent.convertToWorldSpace(_position);
            Rect movieBounds = bounds;
            movieBounds.position += tipPosition;
            // If the tip would cross winSize.y - 100, its top is pinned there. Example: window
            // height 640 and tip yMax 200 give y = 340. If that falls below a city at world y 400,
            // the tip moves under the city instead, to 400 - 200 - 20 = 180. Otherwise it shifts
            // beside the city: to the right when on the left half of the screen, to the left when
            // on the right half.
            if (FloatUtils.Big(movieBounds.yMax,winSize.y-100))
            {
                tipPosition.y = winSize.y - 100 - bounds.yMax;
                if (FloatUtils.Small(tipPosition.y,cityWorldPosition.y))
                {
                    tipPosition.y = cityWorldPosition.y - bounds.yMax - 20;
                }
                else if (FloatUtils.Small(tipPosition.x,winSize.x/2))
                {
                    tipPosition.x += _movie.bounds.xMax - bounds.xMin;
                }
                else
                {
                    tipPosition.x += _movie.bounds.xMin - bounds.xMax;
                }
            }
            else if (FloatUtils.Small(movieBounds.yMin,100))
            {
                // A tip whose bottom would fall below 100 is lifted so its bottom sits at 100.
                tipPosition.y = 100 - bounds.yMin;
            }
            // The bounds are recomputed from the adjusted position, then the tip is clamped inside
            // the window horizontally.
            movieBounds = bounds;
            movieBounds.position += tipPosition;
            if (FloatUtils.Small(movieBounds.xMin,0))
            {
                tipPosition.x = -bounds.xMin;
            }
            else if (FloatUtils.Big(movieBounds.xMax,winSize.x))
            {
                tipPosition.x = winSize.x - bounds.xMax;
            }
            movie.view.position = tipPosition;
            dialog = new DialogLayerNoEvent(onTipDialogClosed);
            dialog.addChild(movie.view);
            int size = _army.monsters.Count;
            for (int i = 0; i < size; i++)
            {
                MonsterModel monsterModel = _army.monsters[i];
                BBFlashMovie mon = Flash.GetMovie(Flash.UI_MAIN,"touxiang");
                mon.gotoAndStop(monsterModel.asset["flash"].Value);
                // Each monster goes to the child slot named "em" plus its one-based two-digit
                // index, so i = 0 uses "em01". Its count label sits 60 pixels below it.
                mon.view.position = movie.getChildByInstanceName("em" + (i + 1).ToString("00")).view.position;
                movie.view.addChild(mon.view,1000);
                string numDesc = SharedRules.GetMonsterNumDesc(monsterModel.num);
                CCLabelTTF label = new CCLabelTTF(numDesc, "fonts/DTLNobelT-Bold.otf", 18);
                movie.view.addChild(label,int.MaxValue);
                label.position = mon.view.position + new Vector2(0f,-60);
            }
            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(dialog,"dialog");
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG,this,param);
        }
        void onTipDialogClosed()
        {
            CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
            Flash.RemoveFlashCache(Flash.UI_ENTITY);
        }
        public override void onHeroEnter(HeroLogic hero)
        {
			hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingCity;
			// The hero is anchored 35 pixels below the city point and drawn just above the city's
			// view.
			Vector2 position = _position + new Vector2(0,-35);
            hero.model.currentPosition = position;
			hero.view.zOrder = _movie.view.zOrder+1;
			if (_model.hasEnemy)
			{
				PPSound.Sound("enemy_fight");
				// With an enemy, the move takes 0.1 s and the scene call fires at 0.2 s, while the
				// 1.2 s fade is still running. Otherwise the move takes 0.4 s, the fade runs from
				// 0.3 s to 0.7 s, and the call fires at 0.5 s.
				hero.view.runAction(new CCSequence(new CCDelayTime(0.2f),new CCCallFunc(this,gotoCityWithTran)));
				hero.view.runAction(new CCSpawn(new CCMoveTo(0.1f,position),new CCFadeOut(1.2f)));
			}
			else
			{
				PPSound.Sound("fade");
				hero.view.runAction(new CCSequence(new CCDelayTime(0.5f),new CCCallFunc(this,gotoCityWithTran)));
				hero.view.runAction(new CCSpawn(new CCMoveTo(0.4f,position),new CCSequence(new CCDelayTime(0.3f),new CCFadeOut(0.4f))));
			}
        }
        void gotoCityWithTran()
        {
			// hasEnemy is read when the delayed call fires, not when the hero entered.
			if (_model.hasEnemy)
			{
				PPTransaction.StartTransaction(gotoFight);
			}
			else
			{
				PPTransaction.StartTransaction(gotoCity);
			}
        }
        void gotoFight()
        {
			if (_army == null)
			    setArmy();
			HeroModel hero = DataManager.Instance.hero;
			// The hero and the map are saved before the map caches are unloaded and the battle
			// scene replaces this one.
			DataManager.Instance.saveHero(hero);
			DataManager.Instance.saveMap(_map);
			ResourcesManager.UnloadMapResourcesToBattle();
			CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile("images/map");
			Flash.RemoveFlashCache(Flash.BUILDING);
			Flash.RemoveFlashCache(Flash.ITEMS);
			Flash.RemoveFlashCache(Flash.UI_MAIN);
			Resources.UnloadUnusedAssets();
			CCDirector.sharedDirector.presentScene(game.battle.BattleToCity.Scene(_army,_map,_model,GetSeed(_position),null));
        }
        void gotoCity()
        {
			HeroModel hero = DataManager.Instance.hero;
            DataManager.Instance.saveHero(hero);
			DataManager.Instance.saveMap(_map);
			// Saves first, then unloads the theme's map resources before replacing the scene with
			// the city view.
			ResourcesManager.UnloadMapResourcesToCity(_map.theme);
			CCScene scene = CityScene.Scene(_map,_model,_position,true);
			CCDirector.sharedDirector.replaceScene(scene);
        }
    }
}
