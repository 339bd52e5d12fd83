using System.Collections.Generic;
using UnityEngine;
using BBGamelib;

namespace game.battle {
	// an archer tower on the city walls: it shoots arrows at the hero's monsters during a city siege
	public class ArcherTower {
		// one arrow every 3 seconds, 20 damage per city level: the plainest scale, like Boss's level*40 spell power
		const float SHOOT_DELAY = 3f;
		const int DAMAGE_PER_LEVEL = 20;

		MapToCity _map;
		int _level;
		BBFlashMovie _movie;

		float _elapsed;
		bool _isStarted;

		public ArcherTower(MapToCity map, int cityLevel) {
			_map = map;
			// City levels below 1 count as 1, so an arrow deals at least 20.
			_level = Mathf.Max(cityLevel, 1);

			_movie = Flash.GetMovie(Flash.ATTCITY, "jianta");
			_movie.gotoAndStop(0);
			// This lets turnOff's grey tint the tower's children too.
			_movie.view.cascadeColorEnabled = true;

			_elapsed = 0;
			_isStarted = false;
		}

		public CCNodeRGBA view { get { return _movie.view; } }

		public void start() {
			// start and stop are idempotent, so update is never scheduled twice.
			if (_isStarted) return;
			_isStarted = true;

			_movie.view.schedule(update);
		}

		public void stop() {
			if (!_isStarted) return;
			_isStarted = false;

			_movie.view.unschedule(update);
		}

		public void turnOff() {
			_movie.view.color = new Color32(150, 150, 150, 255);
		}

		public void turnOn() {
			_movie.view.color = Color.white;
		}

		void update(float dt) {
			// A paused map freezes the timer without resetting it.
			if (_map.isPaused) return;

			_elapsed += dt;
			if (FloatUtils.EB(_elapsed, SHOOT_DELAY)) {
				// The timer resets to 0 rather than subtracting, so time beyond 3 seconds is
				// dropped.
				_elapsed = 0;
				shoot();
			}
		}

		void shoot() {
			Vector2 towerPosition = _movie.view.convertToWorldSpace(_movie.bounds.center);
			Monster target = findTarget(towerPosition);
			// With no living monster, no arrow is shot and the timer has already been reset.
			if (target == null) return;

			// arrows fly in the sfx layer, the space of the monsters' views
			Vector2 firstPosition = _map.sfxLayer.convertToNodeSpace(towerPosition);
			// For example, city level 3 gives 60 damage per arrow.
			Bullet arrow = new Bullet(_map, firstPosition, target, DAMAGE_PER_LEVEL * _level, "jian", "jian_il", true, false, null);
			_map.sfxLayer.addChild(arrow);
		}

		// the nearest living monster of the hero
		Monster findTarget(Vector2 towerPosition) {
			Monster ret = null;
			float minDistance = float.MaxValue;
			List<Monster> monsters = _map.placementLayer.heroMonsters;
			foreach (Monster mon in monsters) {
				if (mon.isDead) continue;

				// Monster positions are in placementLayer space, so they are taken to world space
				// to compare with the tower.
				Vector2 monPosition = _map.placementLayer.convertToWorldSpace(mon.view.position);
				float distance = Vector2.Distance(monPosition, towerPosition);
				if (FloatUtils.Small(distance, minDistance)) {
					minDistance = distance;
					ret = mon;
				}
			}
			return ret;
		}
	}
}
