/*
 * Runs the village screen on top of the shared city and village scene. The constructor finds
 * unbeaten enemies near the village. When no quest rewards are waiting, it stacks one request
 * button per enemy; otherwise it shows one reward button per stored quest. Request buttons open an
 * information dialog, and reward buttons open a dialog that pays out. Both dialogs call
 * MapUtils.TurnOff when they open and TurnOn when closed through cancelRequestDialog.
 */
using BBGamelib;
using BBGamelib.BBFlash;
using game.model;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace game.map {
    public class VillageScene : CitiAndVillageBaseScene {
        VillageModel _model;
        public VillageScene(MapModel map
            , VillageModel model
            , Vector2 villagePosition
            , bool resetBgm) : base(map,model.grid,model.boatPrice, villagePosition) {
            // resetBgm is false when the scene is rebuilt through buildScene.
            if (resetBgm) {
                PPSound.BGM("village");
            }

            _model = model;

            List<EnemyModel> requestMonsters = new List<EnemyModel>();
            var num = 0;
            foreach (EnemyModel monster in map.enemies) {
                if (monster.beaten) {
                    continue;
                }

                // An enemy counts when it is within two rows and between two columns left and
                // three columns right of the village. Example: for a village at column 10, that
                // means columns 8 to 13.
                var deltaRow = Math.Abs(monster.grid.row - model.grid.row);
                var deltaCol = monster.grid.col - model.grid.col;
                if (deltaCol >= -2 && deltaCol <= 3 && deltaRow <= 2) {
                    requestMonsters.Add(monster);
                    ++num;
                }
            }


            // The first button sits 400 pixels below the window top, and each following one sits
            // 150 pixels lower.
            _rewardsStartY = CCDirector.sharedDirector.winSize.y - 400;
            if (_model.questReards == null || !_model.questReards.Any()) {
                for (int i=0;i<num;++i) {
                    var requestFlash = Flash.GetMovie(Flash.TOWN_AND_CITY, "renwu");
                    requestFlash.gotoAndStop(0);
                    requestFlash.view.position = new Vector2(120, _rewardsStartY);
                    this.addChild(requestFlash.view);

                    var enemy = requestMonsters[i];
                    // The enemy is passed to getRequestDialog when the button is touched.
                    var reqTouch = BBUITouch.AddTouchEndToNode(requestFlash.view, getRequestDialog, enemy);
                    reqTouch.touchPriority = 600;

                    _rewardsStartY -= 150;
                }
            } else {
                updateRewards();
            }
        }

        float _rewardsStartY;
        List<CCNode> _rewardIcos;
        /// <summary>
        /// Removes the previous reward buttons, then adds one per remaining quest using frame 1 of
        /// the same movie, starting at _rewardsStartY. The list is created on first use.
        /// </summary>
        private void updateRewards() {
            if (_rewardIcos != null) {
                foreach (var ico in _rewardIcos) {
                    ico.removeFromParent();
                }
                _rewardIcos.Clear();
            }


            if (_model.questReards != null) {
                var y = _rewardsStartY;
                foreach (var quest in _model.questReards) {
                    var rewardFlash = Flash.GetMovie(Flash.TOWN_AND_CITY, "renwu");
                    rewardFlash.gotoAndStop(1);
                    rewardFlash.view.position = new Vector2(120, y);
                    this.addChild(rewardFlash.view);

                    var touch = BBUITouch.AddTouchEndToNode(rewardFlash.view, getRewardDialog, quest);
                    touch.touchPriority = 600;
                    if (_rewardIcos == null) {
                        _rewardIcos = new List<CCNode>();
                    }
                    _rewardIcos.Add(rewardFlash.view);
                    y -= 150;
                }
            }
        }

        /// <summary>
        /// Touch callback form; it casts the argument back to an enemy.
        /// </summary>
        private void getRequestDialog(object obj) {
            getRequestDialog((EnemyModel)obj);
        }

        private void getRequestDialog(EnemyModel enemy)
        {
            PPSound.SoundBtn();
            MapUtils.TurnOff(this);

            var dialog = Flash.GetMovie(Flash.TOWN_AND_CITY, "renwukuang");
            dialog.gotoAndStop(0);

            var node = new CCNode();
            node.addChild(dialog.view);
            node.contentSize = dialog.bounds.size;
            node.position = CCDirector.sharedDirector.winSize * 0.5f + new Vector2(0,50);

            // The head and monster name come from the first monster of the enemy's army for this
            // map type.
            var arm = Enemy.GetArmy(enemy,_map.mapType);
            var monAsset = arm.monsters[0].asset;

            var headMv = dialog.getChildByInstanceName("head");
            headMv.gotoAndStop(monAsset["flash"].Value);

            var desc = String.Format("\tThe evil {0}s are attacking our village. Please find them and kill all.",monAsset["name"].Value.ToLower());

            var descColor = new Color32(78,68,41,255);

            // Uses the same reward rule as the quest payout, based on the enemy's level.
            var reward = getRewardCount(enemy.level);
            var rewardLabel = new CCLabelTTF(String.Format("REWARD:${0}",reward), FONT, 18);
            rewardLabel.color = descColor;
            rewardLabel.position = new Vector2(0,-15);
            node.addChild(rewardLabel);

            var label = new CCLabelTTF(desc, FONT, 18);
            label.dimensions = new Vector2(280,200);
            label.color = descColor;
            label.position = new Vector2(0,-65);
            node.addChild(label);

            var cancelMv = dialog.getChildByInstanceName("btn");
            cancelMv.gotoAndStop(0);
            // The dialog's root node is passed through the touch so that cancelRequestDialog can
            // remove it.
            var cancelTouch = BBUITouch.AddTouchEndToNode(cancelMv.view, cancelRequestDialog, node);
            cancelTouch.touchPriority = 400;

            addChild(node, 1000);
        }

        private void getRewardDialog(object obj) {
            getRewardDialog((VillageModel.Quest)obj);
        }

        /// <summary>
        /// Gets the base gold for the level, seeded by the village's pixel position. Below 100 it
        /// is rounded down to tens, below 1000 to hundreds, and the result is raised to at least
        /// 100. Examples: 57 becomes 50 and then 100, 347 becomes 300, and 2345 stays the same.
        /// </summary>
        protected int getRewardCount(int level) {
            var money = SharedRules.GetGoldCountForLevel(level, Placement.GetSeed(MapUtils.GridToPixels(_model.grid)));
            if (money < 100) {
                money = Mathf.FloorToInt(money / 10f) * 10;
            } else if (money < 1000) {
                money = Mathf.FloorToInt(money / 100f) * 100;
            }
            return Math.Max(100, money);
        }

        private void getRewardDialog(VillageModel.Quest quest) {
            PPSound.SoundBtn();
            MapUtils.TurnOff(this);
            // Both flags belong to the base scene; they are set because this dialog can change the
            // hero's money and the quest list.
            _isMapDirty = true;
            _isHeroDirty = true;

            int money = getRewardCount(quest.level);

            var dialog = Flash.GetMovie(Flash.TOWN_AND_CITY, "renwukuang");
            dialog.gotoAndStop(0);

            var bg = new DialogLayerNoEvent();
            bg.isHolding = true;
            bg.addChild(dialog.view);
            bg.contentSize = dialog.bounds.size;
            bg.position = CCDirector.sharedDirector.winSize * 0.5f;

            // The head and name come from the quest's stored monster type rather than an enemy's
            // army.
            var monAsset = DataManager.Instance.monstersAsset[quest.monType];

            var headMv = dialog.getChildByInstanceName("head");
            headMv.gotoAndStop(monAsset["flash"].Value);

            var desc = String.Format("\tThe evil {0}s are attacking our village. Please find them and kill all.",monAsset["name"].Value.ToLower());

            var descColor = new Color32(78,68,41,255);

            var rewardLabel = new CCLabelTTF(String.Format("REWARD:${0}",money), FONT, 18);
            rewardLabel.color = descColor;
            rewardLabel.position = new Vector2(0,-15);
            bg.addChild(rewardLabel);

            var label = new CCLabelTTF(desc, FONT, 18);
            label.dimensions = new Vector2(280,200);
            label.color = descColor;
            label.position = new Vector2(0,-65);
            bg.addChild(label);

            var okMv = dialog.getChildByInstanceName("btn");
            okMv.gotoAndStop(1);
            // Pays the reward and drops the quest. It then rebuilds the buttons so the paid one
            // disappears, refreshes the money label and closes the dialog.
            var touch = BBUITouch.AddTouchEndToNode(okMv.view, delegate {
                PPSound.Sound("ui-coins");
                DataManager.Instance.hero.money += money;
                _model.questReards.Remove(quest);
                updateRewards();

                _moneyLabel.text = DataManager.Instance.hero.money.ToString();

                cancelRequestDialog(bg);
            });
            touch.touchPriority = 400;

            addChild(bg, 1000);
        }
        

        /// <summary>
        /// Expects the dialog's root node as its argument.
        /// </summary>
        private void cancelRequestDialog(object obj) {
            MapUtils.TurnOn(this);
            PPSound.SoundBtn();
            CCNode node = (CCNode)obj;
            node.removeFromParent();
        }

        protected override Vector2 getExitPosition() {
            return new Vector2(CCDirector.sharedDirector.winSize.x - 133, 80);
        }

        protected override Vector2 getBoatPosition() {
            return new Vector2(120,170);
        }

        protected override Vector2 getBuyBoatPosition() {
            return new Vector2(120,80);
        }

        protected override string getBgName() {
            return "images/bg-village.png";
        }

        /// <summary>
        /// Rebuilds the scene with the same map, model and position, without the music reset.
        /// </summary>
        protected override CCScene buildScene() {
            return VillageScene.Scene(_map,_model, _mapPosition, false);
        }
        
        /// <summary>
        /// Wraps a new village layer in a scene and passes that scene to
        /// PPTransaction.EndTransaction before returning it.
        /// </summary>
        public static CCScene Scene(MapModel map, VillageModel model, Vector2 villagePosition, bool resetBgm=true) {
            var layer = new VillageScene(map,model, villagePosition, resetBgm);

            var scene = new CCScene();
            scene.addChild(layer);
            scene.nameInHierarchy = "scene";

            PPTransaction.EndTransaction(scene);
            return scene;
        }
    }
    
}
