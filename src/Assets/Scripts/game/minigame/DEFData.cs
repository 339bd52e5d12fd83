/*
 * Holds the minigame's state behind the static Instance: kills, elapsed time, wave and life.
 */
namespace game.minigame
{
	public class DEFData
	{
		public const string EVENT_LIFE_CHANGED = "EVENT_LIFE_CHANGED";

		public static DEFData Instance = null;
		public int killed = 0;
		public long elapsed = 0L;

		private int _life = 3;
		public int life {
			get {
				return _life;
			}
			set {
				// Posts EVENT_LIFE_CHANGED only on a real change, so setting the same value is
				// silent.
				if (_life != value) {
					_life = value;

					BBGamelib.NSNotificationCenter.defaultCenter.
						postNotification(EVENT_LIFE_CHANGED, this, null);
				}
			}
		}

		public int wave = 5;

		public DEFData()
		{
		}
	}
}
