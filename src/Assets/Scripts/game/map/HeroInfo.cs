/*
 * Builds a hero stat panel for the map. The panel has eight rows, each made of an icon clip, a
 * stat name and a right-aligned value read from SharedRules for the given hero. Rows are stacked
 * downward from the top position, one spacing step apart. Tapping the panel calls onShowDetail,
 * which adds one second clip beside it with an arrow and a description for each row, at the same
 * heights so each description lines up with its stat. On the hero's first showing, the constructor
 * opens that detail itself, clears the hero's flag and turns the tap off.
 */
using UnityEngine;
using BBGamelib;

namespace game.map 
{
	public class HeroInfo : CCNode
	{
		/// <summary>
		/// Height of the first row in both the panel and the detail; eight rows at this spacing run
		/// 110, 80, 50 … down to 110 - 7*30 = -100.
		/// </summary>
		private const int y = 110;
		/// <summary>
		/// Vertical step between rows, shared by the panel and the detail so their rows stay level.
		/// </summary>
		private const int space = 30;

		/// <summary>
		/// Icons and arrows are added at this lower z so the labels at z2 draw above them.
		/// </summary>
		private const int z1 = 500;
		private const int z2 = 1000;
		
		private BBFlashMovie _dialog;
		/// <summary>
		/// Stays null until onShowDetail runs; onShowDetail checks it so the detail is built at
		/// most once.
		/// </summary>
		private BBFlashMovie _detail;
		
		public HeroInfo(model.HeroModel hero)
		{		
			_dialog = Flash.GetMovie(Flash.UI_BLUE, "shuxinglan");
			_dialog.gotoAndStop(0);
			
			addChild(_dialog.view);
			// A tap that ends on the panel calls onShowDetail; setting the touch bounds to the
			// clip's bounds makes the whole panel area respond.
			BBUITouch touch = BBUIOneShotEndTouch.AddTouchEndToNode(_dialog.view, onShowDetail, 499);
			touch.touchBounds = _dialog.bounds;

			// This local shadows the constant, so the constant is reached through the class name;
			// it is lowered by space after each row.
			float y = HeroInfo.y;
			
			BBFlashMovie xiaotu = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu.gotoAndStop("zhihui");
			// Icons sit at x = -100 and names start at -80 anchored on their left edge, while
			// values are anchored on their right edge at 100, so numbers of any digit count end in
			// the same column.
			xiaotu.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu.view, z1);
			
			CCLabelTTF label1 = new CCLabelTTF("LEADERSHIP", "fonts/DTLNobelT-Bold.otf", 14f);
			label1.anchorPoint = new Vector2(0f, 0.5f);
			label1.position = new Vector2(-80, y);
			_dialog.view.addChild(label1, z2);
			
			CCLabelTTF lable1number = new CCLabelTTF(SharedRules.GetHeroLeadership(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable1number.anchorPoint = new Vector2(1, 0.5f);
			lable1number.position = new Vector2(100, y);
			_dialog.view.addChild(lable1number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu2 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu2.gotoAndStop("licai");
			xiaotu2.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu2.view, z1);
			
			CCLabelTTF label2 = new CCLabelTTF("REVENUE", "fonts/DTLNobelT-Bold.otf", 14f);
			label2.anchorPoint = new Vector2(0f, 0.5f);
			label2.position = new Vector2(-80, y);
			_dialog.view.addChild(label2, z2);
			
			CCLabelTTF lable2number = new CCLabelTTF(SharedRules.GetSalary(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable2number.anchorPoint = new Vector2(1, 0.5f);
			lable2number.position = new Vector2(100, y);
			_dialog.view.addChild(lable2number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu3 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu3.gotoAndStop("gongji");
			xiaotu3.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu3.view, z1);
			
			CCLabelTTF label3 = new CCLabelTTF("ATTACK", "fonts/DTLNobelT-Bold.otf", 14f);
			label3.anchorPoint = new Vector2(0f, 0.5f);
			label3.position = new Vector2(-80, y);
			_dialog.view.addChild(label3, z2);
			
			CCLabelTTF lable3number = new CCLabelTTF(SharedRules.GetHeroAttack(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable3number.anchorPoint = new Vector2(1, 0.5f);
			lable3number.position = new Vector2(100, y);
			_dialog.view.addChild(lable3number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu4 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu4.gotoAndStop("fangyu");
			xiaotu4.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu4.view, z1);
			
			CCLabelTTF label4 = new CCLabelTTF("DEFENSE", "fonts/DTLNobelT-Bold.otf", 14f);
			label4.anchorPoint = new Vector2(0f, 0.5f);
			label4.position = new Vector2(-80, y);
			_dialog.view.addChild(label4, z2);
			
			CCLabelTTF lable4number = new CCLabelTTF(SharedRules.GetDefense(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable4number.anchorPoint = new Vector2(1, 0.5f);
			lable4number.position = new Vector2(100, y);
			_dialog.view.addChild(lable4number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu5 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu5.gotoAndStop("zhanshu");
			xiaotu5.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu5.view, z1);
			
			CCLabelTTF label5 = new CCLabelTTF("TACTIC", "fonts/DTLNobelT-Bold.otf", 14f);
			label5.anchorPoint = new Vector2(0f, 0.5f);
			label5.position = new Vector2(-80, y);
			_dialog.view.addChild(label5, z2);
			
			CCLabelTTF lable5number = new CCLabelTTF(SharedRules.GetTactic(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable5number.anchorPoint = new Vector2(1, 0.5f);
			lable5number.position = new Vector2(100, y);
			_dialog.view.addChild(lable5number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu6 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu6.gotoAndStop("waijiao");
			xiaotu6.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu6.view, z1);
			
			CCLabelTTF label6 = new CCLabelTTF("DIPLOMACY", "fonts/DTLNobelT-Bold.otf", 14f);
			label6.anchorPoint = new Vector2(0f, 0.5f);
			label6.position = new Vector2(-80, y);
			_dialog.view.addChild(label6, z2);
			
			CCLabelTTF lable6number = new CCLabelTTF(SharedRules.GetDiplomacy(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable6number.anchorPoint = new Vector2(1, 0.5f);
			lable6number.position = new Vector2(100, y);
			_dialog.view.addChild(lable6number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu7 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu7.gotoAndStop("mogong");
			xiaotu7.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu7.view, z1);
			
			CCLabelTTF label7 = new CCLabelTTF("SPELL POWER", "fonts/DTLNobelT-Bold.otf", 14f);
			label7.anchorPoint = new Vector2(0f, 0.5f);
			label7.position = new Vector2(-80, y);
			_dialog.view.addChild(label7, z2);
			
			// Spell power is divided by 60 and rounded down before display, so 150 shows as 2 and
			// anything below 60 shows as 0.
			CCLabelTTF lable7number = new CCLabelTTF(Mathf.FloorToInt(SharedRules.GetSpellpower(hero) / 60f).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable7number.anchorPoint = new Vector2(1, 0.5f);
			lable7number.position = new Vector2(100, y);
			_dialog.view.addChild(lable7number, z2);
			
			y -= space;
			
			BBFlashMovie xiaotu8 = Flash.GetMovie(Flash.UI_BLUE, "sxxiaotu");
			xiaotu8.gotoAndStop("mofazhi");
			xiaotu8.view.position = new Vector2(-100, y);
			_dialog.view.addChild(xiaotu8.view, z1);
			
			CCLabelTTF label8 = new CCLabelTTF("MANA", "fonts/DTLNobelT-Bold.otf", 14f);
			label8.anchorPoint = new Vector2(0f, 0.5f);
			label8.position = new Vector2(-80, y);
			_dialog.view.addChild(label8, z2);
			
			CCLabelTTF lable8number = new CCLabelTTF(SharedRules.GetMana(hero).ToString(), "fonts/DTLNobelT-Bold.otf", 14f);
			lable8number.anchorPoint = new Vector2(1, 0.5f);
			lable8number.position = new Vector2(100, y);
			_dialog.view.addChild(lable8number, z2);
			
			y -= space;
			
			// Only on the first showing does the detail open without a tap; the flag is then
			// cleared on the model so later panels for this hero start closed.
			if (hero.firstTimeShowStatus)
			{
				onShowDetail();
				hero.firstTimeShowStatus = false;
				// The detail is already built here, so a tap would only hit the early return in
				// onShowDetail; disabling the touch stops it from firing at all.
				touch.isTouchEnabled = false;
			}
		}
		
		/// <summary>
		/// Bounds of the panel clip only; the detail clip added later is not part of this value.
		/// </summary>
		public Rect movieBounds
		{
			get
			{
				return _dialog.bounds;
			}
		}

		/// <summary>
		/// Called by the panel's tap or by the constructor on the first showing; it adds the detail
		/// as a child of the panel, so both are shown and removed together.
		/// </summary>
		void onShowDetail()
		{
			if (_detail != null) return;
			
			_detail = Flash.GetMovie(Flash.UI_BLUE, "shuxinkz");
			_detail.gotoAndStop(0);	
			// Offsets the detail so its left edge lands 12 units inside the panel's right edge,
			// taking bounds as local to each clip: with a panel xMax of 150 and a detail xMin of
			// -200, x = 150 + 200 - 12 = 338, and the left edge falls at 138.
			_detail.view.position = new Vector2(_dialog.bounds.xMax - _detail.bounds.xMin - 12, 0);
			_dialog.view.addChild(_detail.view, z2);
			
			// Text starts 30 units right of the detail's left edge, and arrows sit 45 units
			// further left; with xMin = -200, x1 = -170 and x2 = -215.
			float x1 = _detail.bounds.xMin + 30;
			float x2 = x1 - 45;
			// Starts at the panel's top row height; the detail is placed at y = 0 inside the
			// panel, so each description is level with its stat row.
			float y = HeroInfo.y;
			
			BBFlashMovie jiantou0 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou0.gotoAndStop(0);	
			jiantou0.view.position = new Vector2(x2, y);
			// Halves the arrow clip's width while leaving its height unchanged.
			jiantou0.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou0.view, z1);
			
			// Descriptions follow the panel's row order (leadership, revenue, attack, defense,
			// tactic, diplomacy, spell power, mana), so adding or reordering a stat means changing
			// both lists in step.
			CCLabelTTF jcopy0 = new CCLabelTTF("Increases the maximum amount of creatures you can lead.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy0.anchorPoint = new Vector2(0f, 0.5f);
			jcopy0.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy0, z2);
			
			y -= space;
			
			BBFlashMovie jiantou1 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou1.gotoAndStop(0);	
			jiantou1.view.position = new Vector2(x2, y);
			jiantou1.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou1.view, z1);
			
			CCLabelTTF jcopy1 = new CCLabelTTF("Weekly earnings from your knighthood of the kingdom.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy1.anchorPoint = new Vector2(0f, 0.5f);
			jcopy1.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy1, z2);
			
			y -= space;
			
			BBFlashMovie jiantou2 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou2.gotoAndStop(0);	
			jiantou2.view.position = new Vector2(x2, y);
			jiantou2.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou2.view, z1);
			
			CCLabelTTF jcopy2 = new CCLabelTTF("Adds 10% damage to your army per level.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy2.anchorPoint = new Vector2(0f, 0.5f);
			jcopy2.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy2, z2);
			
			y -= space;
			
			BBFlashMovie jiantou3 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou3.gotoAndStop(0);	
			jiantou3.view.position = new Vector2(x2, y);
			jiantou3.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou3.view, z1);
			
			CCLabelTTF jcopy3 = new CCLabelTTF("Reduces damage received by 10% per level.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy3.anchorPoint = new Vector2(0f, 0.5f);
			jcopy3.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy3, z2);
			
			y -= space;
			
			BBFlashMovie jiantou4 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou4.gotoAndStop(0);	
			jiantou4.view.position = new Vector2(x2, y);
			jiantou4.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou4.view, z1);
			
			// Sixth line of text, level with the TACTIC row.
			CCLabelTTF jcopy4 = new CCLabelTTF("Expand territory deploy troops before battle.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy4.anchorPoint = new Vector2(0f, 0.5f);
			jcopy4.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy4, z2);
			
			y -= space;
			
			BBFlashMovie jiantou5 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou5.gotoAndStop(0);	
			jiantou5.view.position = new Vector2(x2, y);
			jiantou5.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou5.view, z1);
			
			CCLabelTTF jcopy5 = new CCLabelTTF("Increases the chance of pacifying enemies.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy5.anchorPoint = new Vector2(0f, 0.5f);
			jcopy5.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy5, z2);
			
			y -= space;
			
			BBFlashMovie jiantou6 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou6.gotoAndStop(0);	
			jiantou6.view.position = new Vector2(x2, y);
			jiantou6.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou6.view, z1);
			
			CCLabelTTF jcopy6 = new CCLabelTTF("Increases the power and duration of spells.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy6.anchorPoint = new Vector2(0f, 0.5f);
			jcopy6.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy6, z2);
			
			y -= space;
			
			BBFlashMovie jiantou7 = Flash.GetMovie(Flash.UI_BLUE, "jt");
			jiantou7.gotoAndStop(0);	
			jiantou7.view.position = new Vector2(x2, y);
			jiantou7.view.scaleX = 0.5f;
			_detail.view.addChild(jiantou7.view, z1);
			
			// Last line, level with the MANA row at y = -100.
			CCLabelTTF jcopy7 = new CCLabelTTF("Increases the amount of spells you can cast in battle.", "fonts/DTLNobelT-Bold.otf", 16f);
			jcopy7.anchorPoint = new Vector2(0f, 0.5f);
			jcopy7.position = new Vector2(x1, y);
			_detail.view.addChild(jcopy7, z2);
			
			y -= space;
		}
	}
}
