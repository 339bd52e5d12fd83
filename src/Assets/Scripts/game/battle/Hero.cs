/*
 * Drives the player's hero, along with the mana pool and the spell list taken from the hero model.
 * A single movie's labelled frame ranges serve as idle, a three-step attack combo and a spell
 * cast, and MovieStatus tracks which range is playing. attack queues a combo step only inside a
 * window opened by frame events. onAttackEnd then either chains the next step or returns to idle.
 * castSpell plays the cast animation and applies the spell after a delay.
 */
using System.Collections.Generic;
using BBGamelib;
using UnityEngine;
using game.model;
using game.map;

namespace game.battle
{
	public class Hero
	{
		public HeroModel model { get { return _model; } }
		public CCNode view { get { return _movie.view; } }
		public int leftMana { get { return _leftMana; } }
		public List<Spell> spells { get { return _spells; } }
		
		
		private enum MovieStatus
		{
			wait,
			atk01,
			atk02,
			atk03,
			atk04Pre,
			casting,
		}
		
		public Hero(Map map)
		{
			_map = map;
			_model = DataManager.Instance.hero;
			_movie = Flash.GetMovie(Flash.MONSTERS, "zhujie");
			_movie.view.scaleX = -1;
			_movie.addFrameEventListener(this, onAttackEvent);
			
			// Mana comes from the shared rules applied to the model; castSpell subtracts from it.
			_leftMana = SharedRules.GetMana(_model);
			_spells = new List<Spell>(_model.tookSpellIds.Count);
			foreach ( var id in _model.tookSpellIds ) {
				var spell = new Spell(id);
				_spells.Add(spell);
			}
		}
		
		public void wait()
		{
			_mcStatus = MovieStatus.wait;
			_movie.loop = true;
			var beginFrame = _movie.getFrame("wait");
			// Each range runs from its label to the frame just before the next section's label.
			var endFrame = _movie.getFrame("mov")-1;
			_movie.gotoAndPlay(beginFrame, endFrame);
			HeroLogic.ProcessHead(_movie, true);
		}
		
		public void castSpell(Spell spell, Monster onMonster, Grid toGrid)
		{
			_mcStatus = MovieStatus.casting;
			var beginFrame = _movie.getFrame("magic");
			var endFrame = _movie.getFrame("attack01")-1;
			_movie.loop = false;
			_movie.gotoAndPlay(beginFrame, endFrame, a=> {
				wait();
			});
			HeroLogic.ProcessHead(_movie, true);
			
			// The cast sound lags the animation by 0.18 s.
			view.runAction(CCSequence.Actions(
				new CCDelayTime(0.18f),
				new CCCallBlock(casetSpellSound)
				));
			
			var sfx = Flash.GetMovie(Flash.BATTLE, "zhujie_il");
			sfx.loop = false;
			sfx.view.position = _movie.view.position;
			_movie.view.parent.addChild(sfx.view, _movie.view.zOrder+1);
			sfx.play(a=> {
				sfx.view.removeFromParent();
			});
			// The spell lands after 25 frames of the effect movie. NULL_GRID selects the overload
			// without a target grid.
			var delay = new CCDelayTime(25f/sfx.fps);
			var callblock = new CCCallBlock(()=>{
				if ( toGrid == Grid.NULL_GRID ) {
					spell.castOnMonster(_map, SharedRules.GetSpellpower(_model), onMonster);
				}
				else {
					spell.castOnMonster(_map, SharedRules.GetSpellpower(_model), onMonster, toGrid);
				}
			});
			_movie.view.runAction(CCSequence.Actions(
				delay,
				callblock
				));
			
			// Mana is deducted when the cast starts, before the delayed effect applies.
			_leftMana -= spell.manaCost;
		}
		
		private void casetSpellSound()
		{
			PPSound.Sound("hero-cast");
		}
		
		public void attack()
		{	
			// Taps during a cast are dropped, not queued.
			if ( _mcStatus == MovieStatus.casting )
				return;

			if ( _mcStatus == MovieStatus.wait ) {
				attack01();	
			}
			else {
				// 特别说明，attack01这一帧是开始状态，必须得再点击一次，以免误操作
				if ( _isAcceptNextAtk ) {
					_hasNextAtk = true;
				}
			}
		}
		
		private void attack01()
		{
			PPSound.Sound("hero-atk1");
			
			// Both flags are cleared on every step, so one tap advances the combo by at most one
			// step. attack02 and attack03 only run after attack01, which has already turned
			// looping off.
			cleanAttackFlags();
			_movie.loop = false;
			_mcStatus = MovieStatus.atk01;
			var beginFrame = _movie.getFrame("attack01");
			var endFrame = _movie.getFrame("attack02")-1;
			_movie.gotoAndPlay(beginFrame, endFrame, onAttackEnd);
			HeroLogic.ProcessHead(_movie, false);
		}
		
		private void attack02()
		{
			PPSound.Sound("hero-atk2");
			
			cleanAttackFlags();
			_mcStatus = MovieStatus.atk02;
			var beginFrame = _movie.getFrame("attack02");
			var endFrame = _movie.getFrame("attack03")-1;
			_movie.gotoAndPlay(beginFrame, endFrame, onAttackEnd);
			HeroLogic.ProcessHead(_movie, false);
		}
		
		private void attack03()
		{
			PPSound.Sound("hero-atk3");
			
			cleanAttackFlags();
			_mcStatus = MovieStatus.atk03;
			var beginFrame = _movie.getFrame("attack03");
			var endFrame = _movie.getFrame("at04")-1;
			_movie.gotoAndPlay(beginFrame, endFrame, onAttackEnd);
			HeroLogic.ProcessHead(_movie, false);
		}
		
		private void onAttackEnd(BBFlashMovie mc)
		{
			if ( _hasNextAtk ) {
				// Combo order is 1, 2, 3, then back to 1; any other status restarts at step 1.
				if ( _mcStatus == MovieStatus.atk01 )
					attack02();
				else if ( _mcStatus == MovieStatus.atk02 )
					attack03();
				else
					attack01();
			}
			else {
				wait();
			}
		}
		
		private void onAttackEvent(BBFlashMovie mc)
		{
			if ( mc == _movie ) {
				if ( mc.currentLabel == "at01A" ||
					mc.currentLabel == "at02A" ||
					mc.currentLabel == "at03A" ||
					mc.currentLabel == "at04A" ) {
					// Opens the window in which a tap during a combo step queues the next step.
					_isAcceptNextAtk = true;
				}
			}
		}
		
		private void cleanAttackFlags()
		{
			_isAcceptNextAtk = false;
			_hasNextAtk = false;
		}

		
		private Map _map;
		private HeroModel _model;
		
		private BBFlashMovie _movie;
		private MovieStatus _mcStatus;
		private int _leftMana;
		private List<Spell> _spells;
		
		private bool _isAcceptNextAtk;	// 动画是否允许加下一次攻击
		private bool _hasNextAtk;	// 是否已经连续点击攻击了
	};
}
