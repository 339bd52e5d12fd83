/*
 * Places a chest on a map tile and runs its pickup dialog. A chest on land can instead become a
 * windmill, decided from a seed derived from its position. The constructor fixes the kind.
 * createViewCache and playMovie choose the art and frames from that kind and from the model's
 * isVisited flag. onHeroEnter holds the hero and opens a dialog: gold chests offer money or
 * leadership, and windmills add salary. The button callbacks apply the reward and post the close
 * notification, and onCloseDialog then releases the hero. A static flag carries each new chest's
 * windmill result over to the next one constructed.
 */
using game.model;
using UnityEngine;
using BBGamelib;
using System;

namespace game.map
{
    public class Chest:MoviePlacement
    {
        /// <summary>
        /// Effective level: the passed level plus 10 for each hero revolution, so level 3 with
        /// revolution 2 gives 23. It scales both the gold and the salary amounts.
        /// </summary>
        int
            _level;
        MapModel
            _map;
        ChestModel
            _model;
        /// <summary>
        /// _isOnLand comes from the terrain flag under the tile. _isSalary marks the windmill
        /// variant, which is only possible on land.
        /// </summary>
        bool
            _isOnLand,
            _isSalary;
        /// <summary>
        /// Shared by all chests. It holds whether the previously constructed chest became a
        /// windmill, so two chests constructed one after another never both become windmills.
        /// </summary>
        static bool
            _isPreChestSalarly = false;
        /// <summary>
        /// Set in onHeroEnter, read by the take* callbacks, and cleared by onCloseDialog.
        /// </summary>
        HeroLogic
            _hero;
        public Chest(ChestModel model, int level, MapModel map)
        {
            _map = map;
            _level = level + DataManager.Instance.hero.revolution * 10;
            _model = model;
            // Anchor point: half a tile in from the grid corner horizontally, and half a tile plus
            // 25 pixels up.
            _position = MapUtils.GridToPixels(model.grid) + new Vector2(MapUtils.TileSize.x/2, MapUtils.TileSize.y*0.5f+25);
            _movie = null;
            Vector2 tileSize = MapUtils.GridToPixels(1,3);
            // These are placeholder bounds until createViewCache takes them from the movie. Touch
            // and collider bounds start empty, so nothing can hit the chest before its view
            // exists.
            _viewBounds = new Rect(-tileSize.x/2,-tileSize.y/2,tileSize.x,tileSize.y*3);
            _touchBounds = new Rect(0,0,0,0);
            _colliderBounds = new Rect(0,0,0,0);
            // A nonzero terrain flag means land. Chests on zero-flag tiles pick their art by map
            // theme in createViewCache.
            _isOnLand = map.terrianFlags[model.grid.row][model.grid.col] != 0;
            if (_isOnLand&&_isPreChestSalarly == false)
            {
                // The chest becomes a windmill when the position seed modulo 8 equals 5, so
                // roughly one in eight land chests that do not follow a windmill.
                _isSalary = Placement.GetSeed(_position) % 8 == 5;
            }
            else
            {
                _isSalary = false;
            }
            _isPreChestSalarly = _isSalary;
            
            Vector2 enterSize = MapUtils.TileSize;
            if (_isSalary)
            {
                _enterBounds = new Rect(-enterSize.x*0.35f,-enterSize.y*0.5f,enterSize.x*0.7f,enterSize.y*0.9f);
            }
            else
            {
                _enterBounds = new Rect(-enterSize.x*0.35f,-enterSize.y*0.5f,enterSize.x*0.7f,enterSize.y*0.9f);
            }
        }
        /// <summary>
        /// Art is chosen in this priority: windmill, then land chest, then the sky or fire variant,
        /// with water as the fallback. Once the movie exists, view and touch bounds copy its
        /// bounds, and the collider runs from -40 up to three tiles high.
        /// </summary>
        protected override CCNode createViewCache ()
        {
            if (_isSalary)
            {
                _movie = Flash.GetMovie(Flash.BUILDING,"fengche");
            }
            else if (_isOnLand)
            {
                _movie = Flash.GetMovie(Flash.ITEMS,"baoxiang");
            }
            else if(_map.theme == Theme.Sky){
                _movie = Flash.GetMovie(Flash.ITEMS,"baoxiang_yun");
            }
            else if(_map.theme == Theme.Fire){
                _movie = Flash.GetMovie(Flash.ITEMS,"baoxiang_yanjiang");
            }
                else{
                    _movie = Flash.GetMovie(Flash.ITEMS,"baoxiang_water");
                }
            _movie.view.position = _position;
            _movie.loop = true;
            // playMovie relies on _movie being set and on loop already being true, so the chosen
            // frame range repeats.
            playMovie();
            _viewBounds = _movie.bounds;
            _touchBounds = _viewBounds;
            _colliderBounds = _viewBounds;
            _colliderBounds.yMax = MapUtils.TileSize.y*3;
            _colliderBounds.yMin = -40;
            return _movie.view;
        }
        protected override void resetViewCahce ()
        {
            _movie.view.visible = true;
            playMovie();
        }
        /// <summary>
        /// Chooses frames from the kind and from isVisited. It is called on view creation, on reset
        /// and after a reward is taken, so the art always matches the visited state.
        /// </summary>
        void playMovie()
        {
            if (_isSalary)
            {
                _movie.play();
            }
            else if (_isOnLand)
            {
                if (_model.isVisited)
                {
                    // A visited land chest freezes on its last frame. An unvisited one loops every
                    // frame except the last, so the last frame appears only after a visit.
                    _movie.gotoAndStop(_movie.totalFrames-1);
                }
                else
                {
                    _movie.gotoAndPlay(0,_movie.totalFrames-2);
                }
            }
            else
            {
                // Non-land chest art is split at the frame labelled "recA". With "recA" at 20 of
                // 40 frames, an unvisited chest loops frames 0 to 20 and a visited one loops 21 to
                // 39.
                int stop = _movie.getFrame("recA");
                int end = _movie.totalFrames-1;
                if (_model.isVisited)
                {
                    _movie.gotoAndPlay(stop+1,end);
                }
                else
                {
                    _movie.gotoAndPlay(0,stop);
                }
            }
        }
        public override void onHeroEnter (HeroLogic hero)
        {
            // Visited chests ignore the hero entirely: no sound, and the hero is not stopped.
            // Windmills always respond, and visited ones show a notice instead.
            if (_model.isVisited&&!_isSalary)
            {
                return;
            }
            PPSound.SoundChest();
            // wait and the VisitingChest status hold the hero until a callback sets the status
            // back to NoVisiting.
            hero.wait();
            hero.visitingStatus = HeroLogic.kVisitingStatus.VisitingChest;
            _hero = hero;
            // The seed comes from the position, the same input used for the windmill roll.
            int rndSeed = Placement.GetSeed(_position);
            if (_isSalary)
            {
                if (_model.isVisited)
                    this.getVisitedSalary();
                else
                    this.getSalary(rndSeed);
            }
            else
            {
                this.getGold(rndSeed);
            }
        }
        void getGold(int rndSeed)
        {
            // dialog
            int gold = SharedRules.GetGoldCountForLevel(_level,rndSeed)-rndSeed%20;
            // The multiplier is at least 1 and only exceeds it for levels below 13. For example,
            // at level 6 with a base of 200: 11 - 6/1.3 ≈ 6.385, so 200 × 6.385 rounds to 1277.
            gold = Mathf.RoundToInt(gold*Mathf.Max(1,(11-_level/1.3f)));
            // One leadership point per 50 gold, rounded; 1277 gold gives 26.
            int leadership = Mathf.RoundToInt(gold/50f);
            BBFlashMovie clip = Flash.GetMovie(Flash.UI_BLUE,"saveorparty");
            clip.gotoAndStop(0);
            clip.view.position = CCDirector.sharedDirector.winSize/2 + new Vector2(0,20);
            // A touch with no callback covers the whole panel at priority 499. The two option
            // buttons use 400, so the library's priority order decides which one handles a tap
            // where they overlap.
            BBUITouch touch = BBUITouch.AddTouchEndToNode(clip.view);
            touch.touchBounds = clip.bounds;
            touch.touchPriority = 499;
            CCNode dialog = new DialogLayerNoEvent(onCloseDialog);
            dialog.addChild(clip.view);
            CCLabelTTF title = new CCLabelTTF("You found some treasures".ToUpper(),"fonts/DTLNobelT-Bold.otf",18);
            title.position = new Vector2(0,130);
            clip.view.addChild(title,500);
            CCLabelTTF label = new CCLabelTTF(
                "\tYou can sell it for "+gold+" gold, or have a party to your army to increase your leadership by "+leadership+".",
                "fonts/DTLNobelT-Bold.otf",18);
            label.dimensions = new Vector2(360,100);
            label.position = new Vector2(0,60);
            clip.view.addChild(label,500);
            BBFlashMovie money = clip.getChildByInstanceName("cunqian");
            // The amount is bound into the callback here as a boxed object, and takeMoney casts it
            // back to int.
            BBUITouch touch1 = BBUITouch.AddTouchEndToNode(money.view,takeMoney,gold);
            touch1.touchBounds = money.bounds;
            touch1.touchPriority = 400;
            BBFlashMovie leadershipMovie = clip.getChildByInstanceName("yanhui");
            BBUITouch touch2 = BBUITouch.AddTouchEndToNode(leadershipMovie.view,takeLeadership,leadership);
            touch2.touchBounds = leadershipMovie.bounds;
            touch2.touchPriority = 400;
            // The dialog is handed over in the notification under the key "dialog" for the dialog
            // layer to show.
            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(dialog,"dialog");
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG,this,param);
        }
        void takeMoney(object moneyObj)
        {
            PPSound.Sound("ui-coins");
            int money = (int)moneyObj;
            _hero.model.money += money;
            _hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
            // isVisited is set only here and in takeLeadership. If the dialog closes any other
            // way, the chest stays unvisited and can be entered again.
            _model.isVisited = true;
            playMovie();
            NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_MONEY_CHANGED,this,null);
            // Closing is posted last, after every use of _hero, because the dialog's close
            // callback onCloseDialog clears it.
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG,this,null);
        }
        void takeLeadership(object leadershipObj)
        {
            PPSound.Sound("cheer");
            int leadership = (int)leadershipObj;
            _hero.model.leadership += leadership;
            _hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
            _model.isVisited = true;
            playMovie();
            NSNotificationCenter.defaultCenter.postNotification(HeroLogic.EVENT_LEADERSHIP_CHANGED,this,null);
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG,this,null);
        }
        void getSalary(int rndSeed)
        {
            // Integer division applies: a base of 112 with a seed remainder of 7 gives 105 / 5 =
            // 21.
            int salary = SharedRules.GetGoldCountForLevel(_level,rndSeed)-rndSeed%20;
            salary/=5;
            // The salary and the visited flag are applied before the dialog appears, so the reward
            // is kept however the dialog closes. takeSalary only plays a sound and closes.
            _hero.model.salary += salary;
            _model.isVisited = true;
            BBFlashMovie clip = Flash.GetMovie(Flash.UI_BLUE,"fcdl");
            clip.gotoAndStop(0);
            clip.view.position = CCDirector.sharedDirector.winSize/2 + new Vector2(0,20);
            CCNode dialog = new DialogLayerNoEvent(onCloseDialog);
            dialog.addChild(clip.view);
            CCLabelTTF title = new CCLabelTTF("WINDMILL","fonts/DTLNobelT-Bold.otf",20);
            title.position = new Vector2(0,130);
            clip.view.addChild(title,500);
            CCLabelTTF label = new CCLabelTTF(
                "\tYou found a windmill and your revenue was increased by "+salary+".",
                "fonts/DTLNobelT-Bold.otf",18);
            label.dimensions = new Vector2(360,100);
            label.position = new Vector2(0,60);
            clip.view.addChild(label,500);
            BBUITouch btouch = BBUITouch.AddTouchEndToNode(clip.view);
            btouch.touchBounds = clip.bounds;
            btouch.touchPriority = 499;
            BBFlashMovie money = clip.getChildByInstanceName("cunqian");
            BBUITouch touch1 = BBUITouch.AddTouchEndToNode(money.view,takeSalary);
            touch1.touchBounds = money.bounds;
            touch1.touchPriority = 400;
            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(dialog,"dialog");
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG,this,param);
        }
        /// <summary>
        /// Windmill button: the reward is already applied, so this only resets the hero status and
        /// closes the dialog.
        /// </summary>
        void takeSalary()
        {
            PPSound.SoundBuy();
            _hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG,this,null);
        }
        /// <summary>
        /// Shown when a visited windmill is entered again. It grants nothing, and its button only
        /// closes the dialog.
        /// </summary>
        void getVisitedSalary()
        {
            BBFlashMovie clip = Flash.GetMovie(Flash.UI_BLUE,"fcdlb");
            clip.gotoAndStop(0);
            clip.view.position = CCDirector.sharedDirector.winSize/2 + new Vector2(0,20);
            CCNode dialog = new DialogLayerNoEvent(onCloseDialog);
            dialog.addChild(clip.view);
            CCLabelTTF title = new CCLabelTTF("WINDMILL","fonts/DTLNobelT-Bold.otf",18);
            title.position = new Vector2(0,130);
            clip.view.addChild(title,500);
            CCLabelTTF label = new CCLabelTTF(
                "\tYou have already visited the windmill.",
                "fonts/DTLNobelT-Bold.otf",18);
            label.dimensions = new Vector2(360,100);
            label.position = new Vector2(0,60);
            clip.view.addChild(label,500);
            BBUITouch btouch = BBUITouch.AddTouchEndToNode(clip.view);
            btouch.touchBounds = clip.bounds;
            btouch.touchPriority = 499;
            BBFlashMovie ok = clip.getChildByInstanceName("ok");
            BBUITouch touch = BBUITouch.AddTouchEndToNode(ok.view,onCloseBtnTouched);
            touch.touchBounds = ok.bounds;
            touch.touchPriority = 400;
            NSDictionary param = NSDictionary.DictionaryWithObjectsAndKeys(dialog,"dialog");
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_SHOW_DIALOG,this,param);
        }
        void onCloseBtnTouched()
        {
            PPSound.SoundBtn();
            NSNotificationCenter.defaultCenter.postNotification(DialogLayer.EVENT_CLOSE_DIALOG,this,null);
        }
        /// <summary>
        /// Close callback for every dialog built here. It frees the hero to move and drops the
        /// stored reference.
        /// </summary>
        void onCloseDialog()
        {
            _hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
            _hero = null;
        }
    }
}
