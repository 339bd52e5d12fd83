/*
 * Timed status effect on one monster. Construction sets the duration from spell power, sets the
 * target's matching flag, attaches the effect movie to the target's view and schedules update on
 * it. update counts down and calls onEnd once the duration runs out or the target dies. onEnd
 * clears the flag, removes the buff from target.buffs, then fades out the movie and removes it.
 */
using BBGamelib;
using BBGamelib.scheduler;
namespace game.battle {
	public class Buff {
		public const string SHIELD = "mofadun";
		public const string SLOW = "speedDownB";
		public const string FAST = "speedUpB";
		public const string BERSERK = "shixueB";
		public const string ROOT = "canrao";
		public const string FREEZE = "binbaoB";

		string _buffId;
		Monster _target;
		BBFlashMovie _sfx;
		float _duration;

		public Buff(string buffId, int spellPower, Monster target) {
			_buffId = buffId;
			_target = target;
			reset(spellPower);

			onStart();
		}

		public string buffId { get { return _buffId; }}

		public CCNodeRGBA view { get { return _sfx.view; }}

		public void reset(int spellPower) {
			// Duration in seconds; it is replaced rather than extended. A spell power of 100 gives
			// 500/60, about 8.3 s.
			_duration = (spellPower*3+200)/60f;
		}

		void onStart() {
			_sfx = Flash.GetMovie(Flash.SPELLS, _buffId);
			_sfx.view.nameInHierarchy = "Buff:" + _buffId;
			_sfx.loop = true;
			_sfx.view.positionY = _target.movieOffsetY;
			// Root and freeze play their intro from frame 0 to A once, then loop between A and
			// rec.
			if (_buffId == ROOT || _buffId == FREEZE) {

				_target.isRooted = true;
				int play_a = 0;
				int play_rec = _sfx.getFrame("rec");
				int play_A = _sfx.getFrame("A");
				_sfx.loop = false;
				_sfx.gotoAndPlay(play_a, play_A, a=>{
						_sfx.loop = true;
						_sfx.gotoAndPlay(play_A, play_rec);
					});

			} else if (_buffId == SHIELD) {
				_target.isShielded = true;
				_sfx.loop = false;
				_sfx.play();
				_sfx.view.positionY = _target.viewBounds.size.y/2 - 10;
				// Centres the shield on the target and scales it to the target's height plus 70.
				_sfx.view.scale = (_target.viewBounds.size.y+70)/_sfx.bounds.size.y;
			} else {
				if (_buffId == SLOW) {
					_target.isSpeeddown = true;
				} else if (_buffId == FAST) {
					_target.isSpeedup = true;
				} else if (_buffId == BERSERK) {
					_target.isBerserk = true;
				}

				_sfx.play();
			}

			// Multiplying by movieScaleX mirrors the effect to match the target's facing.
			_sfx.view.scaleX *= _target.movieScaleX;
			_sfx.view.schedule(update);
			_target.view.addChild(_sfx.view, Monster.Z_TEMP);
		}

		void update(float dt) {
			_duration -= dt;
			if (_buffId == FAST)
			_sfx.view.scaleX = _target.movieScaleX;
			if (FloatUtils.ES(_duration, 0) || _target.isDead) {
				onEnd();
			}
		}
		void onEnd() {
			_sfx.view.unschedule(update);
			if (_buffId == SHIELD) {
				_target.isShielded = false;
			} else if (_buffId == SLOW) {
				_target.isSpeeddown = false;
			} else if (_buffId == FAST) {
				_target.isSpeedup = false;
			} else if (_buffId == BERSERK) {
				_target.isBerserk = false;
			} else if (_buffId == ROOT || _buffId == FREEZE) {
				_target.isRooted = false;
			}

			_target.buffs.Remove(this);
			CCFadeOut fadeOut = new CCFadeOut(0.1f);
			CCRemove remove = new CCRemove();
			_sfx.view.runAction(CCSequence.Actions(fadeOut, remove));
		}

		public void stop() {
			onEnd();
		}
	}
}
