/*
 * Builds the spell book dialog with nine spell slots for the hero. Touching a learned spell shows
 * its icon, name, mana cost and description. The sprite frames and movie cache loaded here are
 * released in onExit. GetSpellDesc fills a description template with a value derived from the
 * hero's spell power.
 */
using BBGamelib;
using BBGamelib.BBFlash;
using game.model;
using SimpleJSON;
using System;
using UnityEngine;


namespace game.map {
    public class SpellsBook : CCNode {
        private const string IMAGE = "images/ui_magic_book";

        BBFlashMovie _dialog;
        public SpellsBook() {
            CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);
            _dialog = Flash.GetMovie(Flash.UI_SPELLS_BOOK, "mofashu");
            _dialog.gotoAndStop(0);
            _dialog.view.position = (CCDirector.sharedDirector.winSize / 2) + new Vector2(0, 20);
            this.addChild(_dialog.view);

            var touch = BBUITouch.AddTouchEndToNode(_dialog.view);
            // The dialog takes touch ends over its whole bounds at priority 499, while learned
            // spell icons use priority 400.
            touch.touchBounds = _dialog.bounds;
            touch.touchPriority = 499;

            var hero = DataManager.Instance.hero;
            var num = hero.tookSpellIds.Count;
            var max = SharedRules.GetMaxSpell(hero);
            // The slot check runs in a fixed order. A slot at or past the hero's maximum shows its
            // last frame, even when a spell was taken for it. Otherwise the first num slots show
            // taken spells, and the remaining slots show frame 0.
            for (int i=0; i < 9; ++i) {
                var icoMovie = _dialog.getChildByInstanceName(String.Format("fa{0:00}", i+1));
                if (i >= max) {
                    icoMovie.gotoAndStop(icoMovie.totalFrames - 1);
                } else if (i < num) {
                    var spellId = hero.tookSpellIds[i];
                    var spellAsset = DataManager.Instance.asset["spells"][spellId];
                    // The icon frame is selected by the label stored in the spell's ico field.
                    icoMovie.gotoAndStop(spellAsset["ico"].Value);

                    // The spell id is passed back to onSelectSpell when the icon is touched.
                    var touchIco = BBUITouch.AddTouchEndToNode(icoMovie.view, onSelectSpell, spellId);
                    touchIco.touchPriority = 400;
                } else {
                    icoMovie.gotoAndStop(0);
                }
            }
        }

        public override void onExit() {
            Flash.RemoveFlashCache(Flash.UI_SPELLS_BOOK);
            CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
            base.onExit();
        }

        void onSelectSpell(object spellIdObj) {
            PPSound.SoundBtn();

            // The previous spell's details are removed by tag first, and the new nodes reuse the
            // same tags. This keeps only one spell's details on screen.
            _dialog.view.removeChildByTag("ico", true);
            _dialog.view.removeChildByTag("name", true);
            _dialog.view.removeChildByTag("mana", true);
            _dialog.view.removeChildByTag("desc", true);

            var spellId = (string)spellIdObj;
            var spellAsset = DataManager.Instance.asset["spells"][spellId];
            var icoMovie = Flash.GetMovie(Flash.UI_SAMPLE, spellAsset["ico"].Value);
            icoMovie.gotoAndStop(0);
            icoMovie.view.position = _dialog.getChildByInstanceName("mofatu").view.position - new Vector2(0, 30);
            icoMovie.view.userTag = "ico";
            _dialog.view.addChild(icoMovie.view, 100);

            var nameLabel = new CCLabelTTF(spellAsset["name"].Value, "fonts/DTLNobelT-Bold.otf", 16);
            nameLabel.color = new Color32(121, 92, 51, 255);
            nameLabel.position = icoMovie.view.position - new Vector2(0, 80);
            nameLabel.userTag = "name";
            _dialog.view.addChild(nameLabel, 100);

            var manaLabel = new CCLabelTTF(String.Format("mana:{0}", spellAsset["mana"].Value), "fonts/DTLNobelT-Bold.otf", 16);
            manaLabel.color = new Color32(121, 92, 51, 255);
            manaLabel.position = nameLabel.position - new Vector2(0, 35);
            manaLabel.userTag = "mana";
            _dialog.view.addChild(manaLabel, 100);

            var desc = GetSpellDesc(spellId,spellAsset);
            var descLabel = new CCLabelTTF(desc, "fonts/DTLNobelT-Bold.otf", 16);
            descLabel.dimensions = new Vector2(210, 200);
            descLabel.color = new Color32(121, 92, 51, 255);
            descLabel.position = _dialog.getChildByInstanceName("miaoshu").view.position - new Vector2(0, 46);
            descLabel.userTag = "desc";
            _dialog.view.addChild(descLabel, 100);
        }


        /// <summary>
        /// Worked values: power 30 with spell power 120 gives 60. For timed spells, spell power 50
        /// gives 350/60 = 5.83, and rounding to one decimal shows 5.8. Spells not listed use the
        /// template unchanged.
        /// </summary>
        public static string GetSpellDesc(string spellId, JSONNode spellAsset) {
            string desc = null;
            var origin = spellAsset["desc"].Value;
            if (spellId == "fireball" || spellId == "lightning" || spellId == "resurrect") {
                //damage = power * spellpower / 60
                //recover = power * spellpower / 60
                var power = spellAsset["power"].AsInt;
                var val = Mathf.RoundToInt(power * SharedRules.GetSpellpower(DataManager.Instance.hero) / 60);
                desc = String.Format(origin, val);
            } else if (spellId == "shield" || spellId == "slow" || spellId == "fast" || spellId == "berserk" || spellId == "root") {
                //duration = spellpower*3 + 200
                var val = Mathf.RoundToInt((SharedRules.GetSpellpower(DataManager.Instance.hero) * 3 + 200) / 60f * 10) / 10f;
                desc = String.Format(origin, val);
            } else {
                desc = origin;
            }
            return desc;
        }
    }
    
}
