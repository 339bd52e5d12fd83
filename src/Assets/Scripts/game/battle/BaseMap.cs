/*
 * Abstract battle layer that tracks the level, the map, the boss and the kill and star counters,
 * all of which start at zero. pause and resume only forward to _map, so _map must be assigned
 * before either is called. start is an empty hook for subclasses.
 */
using UnityEngine;
using SimpleJSON;
using BBGamelib;
using BBGamelib.scheduler;

namespace game.battle {
	public abstract class BaseMap : CCLayerRGBA {
		public int level {get; set;}
		/// <summary>
		/// Level 1 counts as easy mode, and every other level does not.
		/// </summary>
		public bool isEasyMode {
			get { return level == 1; }
		}
		public bool isOneStarCleared {
			get { return _stars == 1; }
		}
		public bool isTwoStarCleared {
			get { return _stars == 2; }
		}
		public bool isThreeStarCleared {
			get { return _stars == 3; }
		}
		public string mapAssetId { get; protected set; }
		public bool isGameover { get; set; }

		protected Boss _boss;

		protected Map _map;

		protected int _kills;
		protected int _killTimes;
		protected int _stars;
		public BaseMap() {
			touchMode = kCCTouchesMode.AllAtOnce;
			isTouchEnabled = true;

			isGameover = false;
			_kills = 0;
			_killTimes = 0;
			_stars = 0;
		}

		public Map map {
			get { return _map; }
		}
		public Boss boss {
			get { return _boss; }
		}

		public int kills{
			get { return _kills; }
		}

		public int killTimes {
			get { return _killTimes; }
		}

		public int stars {
			get { return _stars; }

		}
		public virtual void start() {
		}

		public virtual void pause() {
			_map.pause ();
		}

		public virtual void resume() {
			_map.resume ();

		}

	}
}
