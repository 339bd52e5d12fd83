/*
 * Shows the backpack dialog, whose 16 slots are named ge01 to ge16. A resurrection-scroll slot
 * comes first when the hero has scrolls, then one slot per equipment, and the rest are set to
 * frame 0. Tapping a filled slot opens a detail popup beside it. Tapping the same slot again
 * closes the popup, and tapping another slot moves it there. At most one popup exists, held in
 * _detailDialog, whose userObject records the slot that opened it. The sheet and flash caches are
 * dropped in onExit.
 */
using UnityEngine;

using BBGamelib;
using game.model;

namespace game.map {
public class Backpack : CCNode {
    private const string IMAGE = "images/ui_entity";

	private BBFlashMovie _dialog;
	private BBFlashMovie _detailDialog;

	public Backpack() {
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(IMAGE);

		_dialog = Flash.GetMovie(Flash.UI_ENTITY, "beibao");
		_dialog.gotoAndStop(0);
		addChild(_dialog.view);

		// This touch has no callback and covers the whole dialog at priority 499, while the slots
		// use 400.
		var touch = BBUITouch.AddTouchEndToNode(_dialog.view);
		touch.touchBounds = _dialog.bounds;
		touch.touchPriority = 499;


        HeroModel hero = DataManager.Instance.hero;
		int galleryIndex = 1;

		//卷轴
		if (hero.resurrectScrollsNum > 0) {
			// Names use two digits, so the first slot is ge01 and the tenth is ge10. galleryIndex
			// moves on after each slot is used.
			var gallery = _dialog.getChildByInstanceName(string.Format("ge{0:00}", galleryIndex++));
			gallery.gotoAndStop("juanzhou");

			// The count label is anchored at its bottom-right, at (30, -30) inside the slot.
			BitmapLabel ttf = new BitmapLabel("" + DataManager.Instance.hero.resurrectScrollsNum, "map-font2");
			ttf.anchorPoint = new Vector2(1, 0);
			ttf.position = new Vector2(30, -30);
			gallery.view.addChild(ttf, 100);

            BBUITouch gtouch = BBUITouch.AddTouchEndToNode(gallery.view, onScrollerClicked, gallery);
			gtouch.touchPriority = 400;
		}

		// Slots end at ge16, so the scroll slot plus the equipment must fit in 16.
		int n = hero.equips.Count;
		//装备
		for (int i = 0; i < n; i++) {
            EquipModel equip = hero.equips[i];

            BBFlashMovie gallery = _dialog.getChildByInstanceName(string.Format("ge{0:00}", galleryIndex++));
            // The slot's frame label is the equip's typeId. The model is stored on the slot view
            // so onEquipClicked can read it back.
            gallery.gotoAndStop(equip.typeId);
            gallery.view.userObject = equip;

            BBUITouch gtouch = BBUITouch.AddTouchEndToNode(gallery.view, onEquipClicked, gallery);
			gtouch.touchPriority = 400;
		}

		// The loop counts with i but names slots by galleryIndex. Both start equal and rise
		// together, so every slot from the next free one through ge16 is cleared. A scroll slot
		// plus 3 equips fills ge01 to ge04 and clears ge05 to ge16.
		for (int i = galleryIndex; i <= 16; i++) {
            BBFlashMovie gallery = _dialog.getChildByInstanceName(string.Format("ge{0:00}", galleryIndex++));
			gallery.gotoAndStop(0);
		}
	}

	public override void onExit() {
        CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(IMAGE);
        Flash.RemoveFlashCache(Flash.UI_ENTITY);

		base.onExit();
	}

    public Rect movieBounds {
        get { return _dialog.bounds; }
    }

    void onEquipClicked(object equipIcoObj) {
        if (_detailDialog != null) {
            // A tap on the same slot only closes the popup. A tap on another slot closes the old
            // popup and goes on to open a new one.
            if (_detailDialog.view.userObject == equipIcoObj) {
                _detailDialog.view.removeFromParent();
                _detailDialog = null;
                return;
            }
            else {
                _detailDialog.view.removeFromParent();
                _detailDialog = null;
            }
        }

		PPSound.SoundBtn();

        BBFlashMovie gallery = (BBFlashMovie)equipIcoObj;
        // The callback argument is the slot movie, and the equip model was stored on its view in
        // the constructor.
        EquipModel equip = (EquipModel)gallery.view.userObject;

		_detailDialog = Flash.GetMovie(Flash.UI_BLUE, "zbxx");
		_detailDialog.gotoAndStop(0);
		// The popup's right edge lands on the slot's left edge. It is raised by the slot height
		// minus the popup's yMin, minus 50.
		_detailDialog.view.position = new Vector2(gallery.bounds.xMin - _detailDialog.bounds.xMax,
		        gallery.bounds.size.y - _detailDialog.bounds.yMin - 50);
		_detailDialog.view.userObject = equipIcoObj;

		CCLabelTTF nameLabel = new CCLabelTTF(equip.name, "fonts/DTLNobelT-Bold.otf", 18);
		nameLabel.position = new Vector2(0, 50);
		_detailDialog.view.addChild(nameLabel, 100);

		CCLabelTTF descLabel = new CCLabelTTF(equip.desc, "fonts/DTLNobelT-Bold.otf", 18);
		descLabel.dimensions = new Vector2(260, 200);
		descLabel.anchorPoint = new Vector2(0.5f, 1);
		descLabel.horizontalAlignment = CCTextAlignment.Center;
		descLabel.verticalAlignment = CCVerticalTextAlignment.Top;
		descLabel.position = new Vector2(0, 10);
		_detailDialog.view.addChild(descLabel, 100);

		// Because the popup is a child of the slot view, its position is in the slot's coordinates
		// and it is removed along with the slot.
		gallery.view.addChild(_detailDialog.view, 100);
	}
	
    /// <summary>
    /// Uses the same toggle and placement as onEquipClicked, with fixed scroll text in place of
    /// model fields.
    /// </summary>
    void onScrollerClicked(object scollerIcoObj) {
		if (_detailDialog != null) {
			if (_detailDialog.view.userObject == scollerIcoObj) {
				_detailDialog.view.removeFromParent();
				_detailDialog = null;
				return;
			}
			else {
				_detailDialog.view.removeFromParent();
				_detailDialog = null;
			}
		}

		PPSound.SoundBtn();

        BBFlashMovie gallery = (BBFlashMovie)scollerIcoObj;

		_detailDialog = Flash.GetMovie(Flash.UI_BLUE, "zbxx");
		_detailDialog.gotoAndStop(0);
		_detailDialog.view.position = new Vector2(gallery.bounds.xMin - _detailDialog.bounds.xMax,
		        gallery.bounds.size.y - _detailDialog.bounds.yMin - 50);
		_detailDialog.view.userObject = scollerIcoObj;

		CCLabelTTF nameLabel = new CCLabelTTF("Resurrection scroll", "fonts/DTLNobelT-Bold.otf", 18);
		nameLabel.position = new Vector2(0, 50);
		_detailDialog.view.addChild(nameLabel, 100);

		CCLabelTTF descLabel = new CCLabelTTF("Resurrection scroll can resurrect your army once.", "fonts/DTLNobelT-Bold.otf", 18);
		descLabel.dimensions = new Vector2(260, 200);
		descLabel.anchorPoint = new Vector2(0.5f, 1);
		descLabel.horizontalAlignment = CCTextAlignment.Center;
		descLabel.verticalAlignment = CCVerticalTextAlignment.Top;
		descLabel.position = new Vector2(0, 15);
		_detailDialog.view.addChild(descLabel, 100);

		gallery.view.addChild(_detailDialog.view, 100);
	}
}

}
