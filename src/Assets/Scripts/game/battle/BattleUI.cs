/*
 * Builds the battle spell bar and drives spell casting by touch. start lays out up to eight spell
 * icons with mana labels and cooldown masks, fills the slots past the unlocked maximum with locked
 * icons, and wires up the escape button. Tapping an affordable spell pauses the map and highlights
 * its valid targets. The next touch picks a monster, and for grid spells an empty grid after that;
 * then the hero casts, the mana display is redrawn and a cooldown starts. update shrinks the
 * cooldown masks while the map runs, and resetSpellSelected undoes every selection side effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;
using BBGamelib.scheduler;
using game.model;
namespace game.battle {
	public class BattleUI : CCLayerRGBA {
		public const string EVENT_ESCAPE = "EVENT_ESCAPE";
		const int Z_DIALOG_SPRITE = 1000;
		const int Z_DIALOG_LABEL = 10000;
		Map _map;
		List<BBFlashMovie> _spellIcos;
		List<BBFlashMovie> _spellMasks;
		BBFlashMovie _selectedSellSfx;
		BitmapLabel _manaLabel;
		BBFlashMovie _leftManaMask;
		Spell _selectedSpell;
		Monster _selectedMonster;
		List<BBFlashMovie> _availableGrids;

		/// <summary>
		/// Cooldown timer: spell buttons ignore taps while _spellElapsed is below _spellDelay. Both
		/// start at zero, so there is no cooldown at first.
		/// </summary>
		float _spellDelay;
		float _spellElapsed;

		public BattleUI(Map map) {
			cascadeColorEnabled = true;
			_map = map;

			int num = map.hero.model.tookSpellIds.Count;
			_spellIcos = new List<BBFlashMovie>(num);
			_spellMasks = new List<BBFlashMovie>(num);

			_selectedSpell = null;
			_availableGrids = null;

			_spellDelay = 0;
			_spellElapsed = 0;

		}
		
		public void start() {


			touchPriority = 800;
			touchMode = kCCTouchesMode.OneByOne;
			isTouchEnabled = true;

			// bar
			BBFlashMovie bar = Flash.GetMovie(Flash.UI_BATTLE, "war_bar");
			bar.gotoAndStop(0);
			addChild(bar.view);
			// The bar keeps full size only at 1024x768; every other resolution shrinks it to three
			// quarters.
			if (Resolution.Type != kResolution.k1024x768) {
				bar.view.scale = 0.75f;
			}
			bar.view.positionX = CCDirector.sharedDirector.winSize.x/2 + 4;

			// spell icos
			int i = 0;

			foreach (Spell spell in _map.hero.spells) {
				BBFlashMovie spellIco = spell.createIco();
				// Slots are bar children named fa01 to fa08, so index 0 formats to fa01.
				spellIco.view.position = bar.getChildByInstanceName(string.Format("fa{0:00}", i+1)).view.position;
				bar.view.addChild(spellIco.view, Z_DIALOG_SPRITE);
				_spellIcos.Add(spellIco);

				// mana label
				CCNode manaLabel = createSpellManaLabel(spell);
				// The label is added to this layer rather than to the bar, so the icon's local
				// point (40, -40) is converted to world space.
				manaLabel.position = spellIco.view.convertToWorldSpace(new Vector2(40, -40)) ;
				addChild(manaLabel, 1);

				// spell mask
				BBFlashMovie sellMask = Flash.GetMovie(Flash.UI_BATTLE, "ze");
				sellMask.gotoAndStop(0);
				// The mask sits at the icon's bottom edge with zero height, so it starts hidden;
				// update and updateLeftMana later grow it through scaleY.
				sellMask.view.position = new Vector2(0, spellIco.bounds.yMin);
				sellMask.view.scaleY = 0.0f;
				// The mask keeps its icon in userObject, and update reads that icon's own
				// userObject as its Spell.
				sellMask.view.userObject = spellIco;
				spellIco.view.addChild(sellMask.view, 100);
				_spellMasks.Add(sellMask);

				BBUITouch touch = BBUITouch.AddTouchEndToNode(spellIco.view, onSpellButtonClicked, spell);
				touch.touchPriority = 600;

				if (++i == 8) break;
			}
			// 没有解锁位置的情况
			int max = SharedRules.GetMaxSpell(_map.hero.model);
			// Slots from the unlocked maximum up to eight show a locked icon with no mask or touch
			// handler, but these icons still go into _spellIcos.
			for (int j = max; j < 8; ++j) {
				BBFlashMovie spellIco = Flash.GetMovie(Flash.UI_SAMPLE, "suo");
				spellIco.play();
				spellIco.view.position = bar.getChildByInstanceName(string.Format("fa{0:00}", j+1)).view.position;
				bar.view.addChild(spellIco.view, Z_DIALOG_SPRITE);
				_spellIcos.Add(spellIco);

			}

			_selectedSellSfx = Flash.GetMovie(Flash.UI_BATTLE, "xuanding");
			_selectedSellSfx.loop = true;
			_selectedSellSfx.play();
			_selectedSellSfx.view.visible = false;
			bar.view.addChild(_selectedSellSfx.view, Z_DIALOG_SPRITE);

			_manaLabel = new BitmapLabel(_map.hero.leftMana.ToString(), "font1");
			_manaLabel.position = bar.getChildByInstanceName("mofa").view.convertToWorldSpace(Vector2.zero);
			addChild(_manaLabel, 1);

			_leftManaMask = bar.getChildByInstanceName("mana");
			// A scale of 0 means no mana has been spent; updateLeftMana sets it to the spent
			// fraction.
			_leftManaMask.view.scaleY = 0;


			BBFlashMovie taopao = bar.getChildByInstanceName("taopao");
			BBUITouch escapeTouch = BBUITouch.AddTouchToNode(taopao.view);
			escapeTouch.endTouch = new BBUITouchEvent(onEscapeTouched);
			escapeTouch.touchPriority = 600;

			scheduleUpdateWithPriority(0);

		}

		/// <summary>
		/// Clears the selection without resuming, so the map is still paused when EVENT_ESCAPE is
		/// posted.
		/// </summary>
		void onEscapeTouched() {
			if (_map.isGameover) return;
			PPSound.SoundBtn();
			_map.pause();

			resetSpellSelected(false);

			NSNotificationCenter.defaultCenter.postNotification(EVENT_ESCAPE, this);
		}

		public void pause() {
			unscheduleUpdate();
		}

		public void resume() {
			scheduleUpdateWithPriority(0);
		}

		/// <summary>
		/// Handles the touch that follows a spell selection. It always returns false, and it does
		/// nothing when no spell is selected.
		/// </summary>
		public override bool ccTouchBegan(UITouch touch) {
			if (_selectedSpell == null) return false;

			// 收集所有可用对象
			List<Monster> monsters = new List<Monster>();
			if (_selectedSpell.applyableToHeroMonster) {
				foreach (Monster mon in _map.placementLayer.heroMonsters) {
					if (checkMonsterAvailabelForSpell(mon, _selectedSpell)) {
						monsters.Add(mon);
					}
				}
			}
			if (_selectedSpell.applyableToEnemyMonster) {
				foreach (Monster mon in _map.placementLayer.evilMonsters) {
					if (checkMonsterAvailabelForSpell(mon, _selectedSpell)) {
						monsters.Add(mon);
					}
				}
			}
			// Candidates are sorted by descending positionY, so where bounds overlap, the monster
			// higher on screen is tested first and wins.
			monsters.Sort((x, y)=> y.view.positionY.CompareTo(x.view.positionY));

			// Grid spells take two taps: one on a monster to select it and show its empty grids,
			// then one on a grid. Monsters are tested first, so a tap that also covers a grid
			// reselects the monster.
			if (_selectedSpell.needChooseEmptyGrid) {
				bool selectMonster = false;
				foreach (Monster mon in monsters) {
					Vector2 pos = mon.view.convertTouchToNodeSpace(touch);
					Rect rect = mon.viewBounds;

					if (rect.Contains(pos)) {
						_selectedMonster = mon;
						chooseEmptyGrids();
						selectMonster = true;
						break;
					}
				}

				if (selectMonster) {
					foreach (Monster mon in monsters) {
						if (mon == _selectedMonster) {
							mon.turnOn();
						} else {
							mon.turnOff();
						}
					}
					return false;
				}

				if (_availableGrids != null) {
					foreach (BBFlashMovie movie in _availableGrids) {
						Vector2 pos = movie.view.convertTouchToNodeSpace(touch);
						if (movie.bounds.Contains(pos)) {
							Grid grid = (Grid)movie.view.userObject;
							_spellElapsed = 0;
							_spellDelay = _selectedSpell.delay;

							// The spell and the monster are copied into locals because
							// resetSpellSelected clears both fields before castSpell runs.
							Spell spell = _selectedSpell;
							Monster mon = _selectedMonster;
							resetSpellSelected(false);
							_map.tipOnGroundLayer.removeAllChildrenAndCleanup(true);
							_map.hero.castSpell(spell, mon, grid);
							updateLeftMana();
							break;
						}

					}

				}

			} else {
				foreach (Monster mon in monsters) {
					Vector2 pos = mon.view.convertTouchToNodeSpace(touch);
					Rect rect = mon.viewBounds;

					if (rect.Contains(pos)) {
						_spellElapsed = 0;
						_spellDelay = _selectedSpell.delay;
						// In debug builds the cooldown is skipped by marking it as already
						// elapsed.
						if (Config.DEBUG) {
							_spellElapsed = _spellDelay;
						}
						_map.hero.castSpell(_selectedSpell, mon, Grid.NULL_GRID);
						updateLeftMana();
						resetSpellSelected(true);
						break;
					}
				}
			}


			return false;
		}

		public override void ccTouchesMoved(HashSet<UITouch> touches) {
		}

		public override void ccTouchEnded(UITouch touch) {
		}

		/// <summary>
		/// Runs the cooldown only while the map is not paused. While elapsed stays below the delay,
		/// each affordable spell's mask is set to 1 - elapsed/delay; with a 4 s delay and 1 s
		/// elapsed, that covers 0.75 of the icon. Once the delay is reached, those masks are
		/// cleared and their icons play once. Unaffordable spells keep the full mask that
		/// updateLeftMana set.
		/// </summary>
		public override void update(float dt) {

			if (_map.isPaused) return;

			if (FloatUtils.Small(_spellElapsed , _spellDelay)) {
				_spellElapsed += dt;
				if (FloatUtils.EB(_spellElapsed, _spellDelay)) {
					foreach (BBFlashMovie mask in _spellMasks) {
						BBFlashMovie icon = mask.view.userObject as BBFlashMovie;
						Spell spell = icon.view.userObject as Spell;
						if (spell.manaCost <= _map.hero.leftMana) {
							mask.view.scaleY = 0;
							icon.loop = false;
							icon.play();
						}

					}
				} else {
					foreach (BBFlashMovie mask in _spellMasks) {
						BBFlashMovie icon = mask.view.userObject as BBFlashMovie;
						Spell spell = icon.view.userObject as Spell;
						if (spell.manaCost <= _map.hero.leftMana) {
							mask.view.scaleY = 1 - _spellElapsed / _spellDelay;
						}


					}
				}
			}
		}

		/// <summary>
		/// Refreshes the mana text, sets the mana mask to the spent fraction and covers every spell
		/// mask fully. With 30 of 120 mana left, 1 - 30/120 gives a scaleY of 0.75.
		/// </summary>
		void updateLeftMana() {

			_manaLabel.text = _map.hero.leftMana.ToString();

			float percent = 1-(1.0f * _map.hero.leftMana / SharedRules.GetMana(_map.hero.model));
			_leftManaMask.view.scaleY = percent;

			foreach(BBFlashMovie mask in _spellMasks) {
				mask.view.scaleY = 1;
			}

		}

		/// <summary>
		/// The tap is ignored after game over or during cooldown. Tapping the selected spell again
		/// deselects it and resumes the map, and an unaffordable spell is ignored. Otherwise any
		/// earlier selection is cleared and the map is paused. Each monster is then lit with a
		/// marker if the spell can target it, or dimmed if not, and city towers are dimmed.
		/// </summary>
		void onSpellButtonClicked(object obj) {
			if (_map.isGameover) return;
			Spell spell = (Spell)obj;
			if (FloatUtils.Small(_spellElapsed , _spellDelay)) return;

			if (_selectedSpell == spell) {
				resetSpellSelected(true);
				return;
			}

			if (spell.manaCost > _map.hero.leftMana) return;

			PPSound.SoundBtn();
			resetSpellSelected(false);
			_map.pause();
			_selectedSpell = spell;
			foreach(BBFlashMovie icon in _spellIcos) {
				// The chosen icon is found by matching its userTag to the spell id.
				if (icon.view.userTag == _selectedSpell.id) {
					_selectedSellSfx.view.position = icon.view.position;
					_selectedSellSfx.view.visible = true;
					break;
				}
			}

			foreach (Monster mon in _map.placementLayer.heroMonsters) {
				if (checkMonsterAvailabelForSpell(mon, spell)) {
					mon.turnOn();

					BBFlashMovie sfx = Flash.GetMovie(Flash.SPELLS, "chuansongC");
					sfx.play();
					sfx.view.position = mon.view.position +  new Vector2(0, 20);
					_map.tipOnGroundLayer.addChild(sfx.view);

				} else {
					mon.turnOff();
				}
			}

			foreach (Monster mon in _map.placementLayer.evilMonsters) {
				if (checkMonsterAvailabelForSpell(mon, spell)) {
					mon.turnOn();

					BBFlashMovie sfx = Flash.GetMovie(Flash.SPELLS, "chuansongC");
					sfx.play();
					sfx.view.position = mon.view.position +  new Vector2(0, 20);
					_map.tipOnGroundLayer.addChild(sfx.view);

				} else {
					mon.turnOff();
				}
			}

			if (_map is MapToCity) {
				MapToCity map = _map as MapToCity;
				map.turnOffTowers();
			}

		}

		bool checkMonsterAvailabelForSpell(Monster mon, Spell spell) {
			if (mon.isEvil && !spell.applyableToEnemyMonster) {
				return false;
			}
			if (!mon.isEvil && !spell.applyableToHeroMonster) {
				return false;
			}
			if (spell.mustAlive && mon.isDead) {
				return false;
			}
			// mustHasDead requires the monster's current count to be below its model's num, so a
			// full squad is rejected.
			if (spell.mustHasDead && mon.getNum() == mon.model.num) {
				return false;
			}

			return true;
		}


		/// <summary>
		/// Turns every monster and city tower back on, hides the highlight, clears the spell,
		/// monster and grid state and removes the ground markers. The map resumes only when
		/// resumeMap is true.
		/// </summary>
		void resetSpellSelected(bool resumeMap) {
			if (resumeMap) {
				_map.resume();
			}
			foreach (Monster mon in _map.placementLayer.heroMonsters) {
				mon.turnOn();
			}
			foreach (Monster mon in _map.placementLayer.evilMonsters) {
				mon.turnOn();
			}

			if (_map is MapToCity) {
				MapToCity map = _map as MapToCity;
				map.turnOnTowers();
			}


			_selectedSellSfx.view.visible = false;
			_selectedSpell = null;
			_selectedMonster = null;
			_availableGrids = null;

			_map.tipOnGroundLayer.removeAllChildrenAndCleanup(true);
		}


		BitmapLabel createSpellManaLabel(Spell spell) {
			BitmapLabel ret = new BitmapLabel(spell.manaCost.ToString(), "font1");
			ret.anchorPoint = new Vector2(1, 0);
			return ret;
		}

		void chooseEmptyGrids() {
			if (_selectedMonster == null) return;

			_map.tipOnGroundLayer.removeAllChildrenAndCleanup(true);

			List<Grid> grids = _map.placementLayer.getEmptyGridsForMonster(_selectedMonster);
			_availableGrids = new List<BBFlashMovie>(grids.Count);
			foreach (Grid grid in grids) {
				// Grid indices are shifted by one before conversion, so grid (0, 0) is drawn one
				// half-tile in on each axis. Each marker stores its Grid in userObject for
				// ccTouchBegan.
				Vector2 pos = BattleUtils.Grid2x2ToPixels(grid.row+1, grid.col+1);
				BBFlashMovie movie = Flash.GetMovie(Flash.SPELLS, "chuansongC");
				movie.play();
				movie.view.position = pos;
				movie.view.userObject = grid;
				_map.tipOnGroundLayer.addChild(movie.view);

				_availableGrids.Add(movie);
			}
		}


	}
}
