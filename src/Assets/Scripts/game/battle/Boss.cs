/*
 * Runs the enemy hero's timed spell casting. The constructor reads spell power, delay and the
 * spell ids from the bosses asset, then builds a head movie with up to three spell icons. After
 * start schedules update on that view, time builds up while the map runs. Each time it reaches the
 * delay, a cast is attempted and the delay grows. castSpell picks the next usable spell in turn,
 * flashes its icon frame and an effect, then runs a timed sequence that applies the spell to
 * distinct random targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using SimpleJSON;
using BBGamelib;
using BBGamelib.scheduler;
using game.model;

namespace game.battle {
	public class Boss {
		Map _map;
		int _level;
		int _spellPower;
		// 1 2 3 对应 bosses.json里配置的技能，
		Spell[] _spells;
		BBFlashMovie _movie;

		// 当前CD
		float _delay;
		float _elapsed;

		// 上一次
		int _preSpellIndex;

		public Boss(Map map, string bossId, int level) {
			_level = level;
			_map = map;

			JSONNode def = DataManager.Instance.asset["bosses"][bossId];
			_spellPower = def["spellPower"].AsInt;
			_delay = def["delay"].AsFloat;

			// Starting two seconds short of the delay makes the first cast come 2 s after start; a
			// 5 s delay starts elapsed at 3. Delays under 2 s start elapsed at 0.
			_elapsed = Mathf.Max(_delay - 2, 0);

			_movie = Flash.GetMovie(Flash.ATTCITY, "herohead");
			_movie.gotoAndStop(0);
			_movie.getChildByInstanceName("head").gotoAndStop(string.Format("h{0:00}", DataManager.Instance.hero.currentStage));
			_movie.getChildByInstanceName("slt").view.visible = false;

			var spells = DataManager.Instance.asset["spells"];
			JSONNode spellIds = def["spells"];
			int len = spellIds.Count;
			_spells = new Spell[len];
			for (int i = 0; i < len; ++i) {
				_spells[i] = new Spell(spellIds[i]);
				BBFlashMovie icon = _movie.getChildByInstanceName(string.Format("sk{0:00}", i+1));
				icon.gotoAndStop(spells[spellIds[i].Value]["ico"].Value);
			}
			// Icon slots with no spell, up to the third, show their last frame.
			for (int i = len; i < 3; ++i) {
				BBFlashMovie icon = _movie.getChildByInstanceName(string.Format("sk{0:00}", i+1));
				icon.gotoAndStop(icon.totalFrames-1);
			}

			// A value of -1 makes the first round-robin search begin at index 0.
			_preSpellIndex = -1;

			wait();
		}

		public CCNodeRGBA view { get { return _movie.view; } }

		public void start() {

			_movie.view.schedule(update);
		}

		public void stop() {
			_movie.view.unschedule(update);
		}

		void wait() {

		}

		void update(float dt) {
			if (_map.isPaused) return;

			_elapsed += dt;
			if (FloatUtils.EB(_elapsed, _delay)) {
				_elapsed = 0;
				// The timer resets even when no spell is usable, and each attempt lengthens the
				// delay: 5 s, then 5.2 s, then 5.4 s.
				_delay += 0.2f;
				castSpell();
			}

		}

		void castSpell() {
			// 找到第一个能施放的技能
			Spell choosedSpell = findAvailableSpell();
			if (choosedSpell == null) return;

			// 收集可用目标
			int amount = 0;
			List<Monster> availableTargets = new List<Monster>();
			// Flags are read from the boss's side: hero-applicable spells target evilMonsters, and
			// enemy-applicable spells target heroMonsters.
			if (choosedSpell.applyableToHeroMonster) {
				foreach (Monster mon in _map.placementLayer.evilMonsters) {
					if (checkSpellAvailabelToMonster(choosedSpell, mon)) {
						availableTargets.Add(mon);
						amount++;
					}
				}
			}
			if (choosedSpell.applyableToEnemyMonster) {
				foreach (Monster mon in _map.placementLayer.heroMonsters) {
					if (checkSpellAvailabelToMonster(choosedSpell, mon)) {
						availableTargets.Add(mon);
						amount++;
					}
				}
			}

			if (amount > 0) {
				int pos = 0;
				for (int i=0; i<_spells.Length; ++i) {
					if (choosedSpell == _spells[i]) {
						pos = i;
						break;
					}
				}
				BBFlashMovie sl = _movie.getChildByInstanceName("slt");
				sl.view.visible = true;
				sl.view.opacity = 255;
				sl.view.position = _movie.getChildByInstanceName(string.Format("sk{0:00}", pos+1)).view.position;
				// The selection frame stays for 1 s, fades out over 0.1 s and then hides.
				sl.view.runAction(CCSequence.Actions(new CCDelayTime(1), new CCFadeOut(0.1f), new CCHide()));
				BBFlashMovie sfx = Flash.GetMovie(Flash.ATTCITY, "headil");
				sfx.loop = false;
				_movie.view.addChild(sfx.view, int.MaxValue);
				sfx.play(a => {
					sfx.view.removeFromParent();
				});

				int num = choosedSpell.asset["targetNum"].AsInt;
				List<CCActionFiniteTime> actions = new List<CCActionFiniteTime>();
				// Hits start 25 frames into the effect movie, which is 1 s at 25 fps.
				actions.Add(new CCDelayTime(25.0f/sfx.fps));

				for (int i=0; i<num; ++i) {
					int len = availableTargets.Count;
					// Each chosen target is removed, so no monster is hit twice. The loop stops
					// after the last candidate even if targetNum is larger, so targetNum 3 with 2
					// candidates hits 2.
					Monster target = availableTargets[UnityEngine.Random.Range(0, len)];
					availableTargets.Remove(target);
					// Power grows by 40 per level, so spellPower 100 at level 2 gives 180. The ice
					// ball always uses 0.
					int power = _spellPower + _level*40;
					if (choosedSpell.id == "boss-iceball") {
						power = 0;
					}
					CCCallBlock action = new CCCallBlock(()=>{
							choosedSpell.castOnMonster(_map, power, target);
						});
					actions.Add(action);
					if (choosedSpell.id == "boss-fireball" || choosedSpell.id == "boss-iceball") {
						actions.Add(new CCDelayTime(0.15f));
					}
					if (len == 1) {
						break;
					}
				}

				_movie.view.runAction(CCSequence.ActionWithArray(actions.ToArray()));

			}
		}

		/// <summary>
		/// Round-robin search that starts after the previous spell. With three spells and a
		/// previous index of 0, it checks 1, then 2, then 0, and records the index it picks.
		/// </summary>
		Spell findAvailableSpell() {
			Spell ret = null;
			for (int i=0; i<_spells.Length; ++i) {
				int pos = (_preSpellIndex+1+i) % _spells.Length;
				Spell spell = _spells[pos];
				if (checkSpellAvailable(spell)) {
					ret = spell;
					_preSpellIndex = pos;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Only one side is searched, and applyableToHeroMonster takes precedence when both flags
		/// are set.
		/// </summary>
		bool checkSpellAvailable(Spell spell) {

			List<Monster> places = null;
			if (spell.applyableToHeroMonster) {
				places = _map.placementLayer.evilMonsters;
			} else if (spell.applyableToEnemyMonster) {
				places = _map.placementLayer.heroMonsters;
			}
			foreach (Monster mon in places) {
				bool checkResult = checkSpellAvailabelToMonster(spell, mon);
				if (checkResult) return true;
			}

			return false;
		}

		bool checkSpellAvailabelToMonster(Spell spell, Monster mon) {
			if (mon.isEvil && !spell.applyableToHeroMonster) {
				return false;
			}
			if (!mon.isEvil && !spell.applyableToEnemyMonster) {
				return false;
			}
			if (spell.mustAlive && mon.isDead) {
				return false;
			}
			if (spell.mustHasDead && mon.getNum() == mon.model.num) {
				return false;
			}

			return true;
		}
	}
}
