// Stand-in for BBGamelib (not the real engine): actions that change their node over game time and call back when they get there.
using System;
using UnityEngine;

namespace BBGamelib
{
	public class CCAction
	{
		protected CCNode _target;

		public int tag;

		internal virtual void startWithTarget(CCNode target)
		{
			_target = target;
		}

		internal virtual void step(float dt)
		{
		}

		internal virtual bool isDone {
			get { return true; }
		}

		internal virtual void stop()
		{
		}

		// t goes from 0 to 1 over the action's duration
		internal virtual void update(float t)
		{
		}
	}

	public class CCActionFiniteTime : CCAction
	{
		internal float duration;
	}

	// an action that happens at once: it runs on its first step
	public class CCActionInstant : CCActionFiniteTime
	{
		internal override void step(float dt)
		{
			update(1);
		}
	}

	public class CCActionInterval : CCActionFiniteTime
	{
		float _elapsed;
		bool _firstTick;

		internal CCActionInterval(float duration)
		{
			this.duration = duration;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_elapsed = 0;
			_firstTick = true;
		}

		internal override void step(float dt)
		{
			if (_firstTick) {
				_firstTick = false;
				_elapsed = 0;
			}
			else {
				_elapsed += dt;
			}
			update(duration <= 0 ? 1 : Mathf.Max(0, Mathf.Min(1, _elapsed / duration)));
		}

		internal override bool isDone {
			get { return _elapsed >= duration; }
		}

		internal float elapsed {
			get { return _elapsed; }
		}
	}

	public class CCSequence : CCActionInterval
	{
		CCActionFiniteTime _one, _two;
		float _split;
		int _last;

		public CCSequence(CCActionFiniteTime one, CCActionFiniteTime two) : base(one.duration + two.duration)
		{
			_one = one;
			_two = two;
		}

		public static CCSequence Actions(params CCActionFiniteTime[] actions)
		{
			return ActionWithArray(actions);
		}

		public static CCSequence ActionWithArray(CCActionFiniteTime[] actions)
		{
			CCActionFiniteTime prev = actions[0];
			if (actions.Length == 1) {
				return new CCSequence(prev, new CCDelayTime(0));
			}
			for (int i = 1; i < actions.Length; ++i) {
				prev = new CCSequence(prev, actions[i]);
			}
			return (CCSequence)prev;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_split = duration > 0 ? _one.duration / duration : 1;
			_last = -1;
		}

		internal override void stop()
		{
			if (_last == 0) {
				_one.stop();
			}
			else if (_last == 1) {
				_two.stop();
			}
		}

		internal override void update(float t)
		{
			int found;
			float newT;
			if (t < _split) {
				found = 0;
				newT = _split != 0 ? t / _split : 1;
			}
			else {
				found = 1;
				newT = _split >= 1 ? 1 : (t - _split) / (1 - _split);
			}
			if (found == 1 && _last != 1) {
				// the first action ends before the second starts
				if (_last == -1) {
					_one.startWithTarget(_target);
				}
				_one.update(1);
				_one.stop();
			}
			var action = found == 0 ? _one : _two;
			if (found == _last && action.isDone) {
				return;
			}
			if (found != _last) {
				action.startWithTarget(_target);
			}
			action.update(newT);
			_last = found;
		}
	}

	public class CCSpawn : CCActionInterval
	{
		CCActionFiniteTime[] _actions;
		bool[] _done;

		public CCSpawn(CCActionFiniteTime one, CCActionFiniteTime two) : this(new[] { one, two })
		{
		}

		CCSpawn(CCActionFiniteTime[] actions) : base(MaxDuration(actions))
		{
			_actions = actions;
		}

		static float MaxDuration(CCActionFiniteTime[] actions)
		{
			float d = 0;
			foreach (var a in actions) {
				d = Mathf.Max(d, a.duration);
			}
			return d;
		}

		public static CCSpawn Actions(params CCActionFiniteTime[] actions)
		{
			return new CCSpawn(actions);
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_done = new bool[_actions.Length];
			foreach (var a in _actions) {
				a.startWithTarget(target);
			}
		}

		internal override void update(float t)
		{
			float time = t * duration;
			for (int i = 0; i < _actions.Length; ++i) {
				if (_done[i]) {
					continue;
				}
				var a = _actions[i];
				float ct = a.duration > 0 ? Mathf.Min(1, time / a.duration) : 1;
				a.update(ct);
				if (ct >= 1) {
					_done[i] = true;
					a.stop();
				}
			}
		}
	}

	public class CCRepeatForever : CCAction
	{
		CCActionInterval _inner;

		public CCRepeatForever(CCActionInterval action)
		{
			_inner = action;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_inner.startWithTarget(target);
		}

		internal override void step(float dt)
		{
			_inner.step(dt);
			if (_inner.isDone) {
				float over = _inner.elapsed - _inner.duration;
				_inner.stop();
				_inner.startWithTarget(_target);
				_inner.step(0);
				if (over > 0) {
					_inner.step(over);
				}
			}
		}

		internal override bool isDone {
			get { return false; }
		}

		internal override void stop()
		{
			_inner.stop();
		}
	}

	public class CCDelayTime : CCActionInterval
	{
		public CCDelayTime(float d) : base(d)
		{
		}
	}

	public class CCMoveBy : CCActionInterval
	{
		protected Vector2 _delta, _start;

		public CCMoveBy(float d, Vector2 delta) : base(d)
		{
			_delta = delta;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_start = target.position;
		}

		internal override void update(float t)
		{
			_target.position = _start + _delta * t;
		}
	}

	public class CCMoveTo : CCMoveBy
	{
		Vector2 _end;

		public CCMoveTo(float d, Vector2 position) : base(d, Vector2.zero)
		{
			_end = position;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_delta = _end - _start;
		}
	}

	public class CCScaleTo : CCActionInterval
	{
		float _end, _startX, _startY;

		public CCScaleTo(float d, float scale) : base(d)
		{
			_end = scale;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_startX = target.scaleX;
			_startY = target.scaleY;
		}

		internal override void update(float t)
		{
			_target.scaleX = _startX + (_end - _startX) * t;
			_target.scaleY = _startY + (_end - _startY) * t;
		}
	}

	public class CCJumpTo : CCActionInterval
	{
		Vector2 _end, _start;
		float _height;
		int _jumps;

		public CCJumpTo(float d, Vector2 position, float height, int jumps) : base(d)
		{
			_end = position;
			_height = height;
			_jumps = jumps;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_start = target.position;
		}

		internal override void update(float t)
		{
			float frac = (t * _jumps) % 1f;
			var delta = _end - _start;
			float y = _height * 4 * frac * (1 - frac) + delta.y * t;
			_target.position = _start + new Vector2(delta.x * t, y);
		}
	}

	public class CCFadeIn : CCActionInterval
	{
		public CCFadeIn(float d) : base(d)
		{
		}

		internal override void update(float t)
		{
			((CCRGBAProtocol)_target).opacity = (byte)Mathf.RoundToInt(255 * t);
		}
	}

	public class CCFadeOut : CCActionInterval
	{
		public CCFadeOut(float d) : base(d)
		{
		}

		internal override void update(float t)
		{
			((CCRGBAProtocol)_target).opacity = (byte)Mathf.RoundToInt(255 * (1 - t));
		}
	}

	public class CCEaseBackIn : CCActionInterval
	{
		protected CCActionInterval _inner;

		public CCEaseBackIn(CCActionInterval action) : base(action.duration)
		{
			_inner = action;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_inner.startWithTarget(target);
		}

		internal override void stop()
		{
			_inner.stop();
		}

		internal override void update(float t)
		{
			const float s = 1.70158f;
			_inner.update(t * t * ((s + 1) * t - s));
		}
	}

	public class CCEaseBackOut : CCEaseBackIn
	{
		public CCEaseBackOut(CCActionInterval action) : base(action)
		{
		}

		internal override void update(float t)
		{
			const float s = 1.70158f;
			t = t - 1;
			_inner.update(t * t * ((s + 1) * t + s) + 1);
		}
	}

	public class CCShake : CCActionInterval
	{
		// each shake moves the node by its own offset and takes it back, so that overlapping shakes add up and all come back
		Vector2 _amplitude, _offset;

		public CCShake(float d, Vector2 amplitude) : base(d)
		{
			_amplitude = amplitude;
		}

		internal override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			_offset = Vector2.zero;
		}

		internal override void update(float t)
		{
			Vector2 offset = t >= 1 ? Vector2.zero : new Vector2(UnityEngine.Random.Range(-_amplitude.x, _amplitude.x), UnityEngine.Random.Range(-_amplitude.y, _amplitude.y));
			_target.position += offset - _offset;
			_offset = offset;
		}

		internal override void stop()
		{
			_target.position -= _offset;
			_offset = Vector2.zero;
		}
	}

	public class CCCallBlock : CCActionInstant
	{
		Action _block;

		public CCCallBlock(Action block)
		{
			_block = block;
		}

		internal override void update(float t)
		{
			_block();
		}
	}

	public class CCCallBlockO<T> : CCActionInstant
	{
		Action<T> _block;
		T _obj;

		public CCCallBlockO(Action<T> block, T obj)
		{
			_block = block;
			_obj = obj;
		}

		internal override void update(float t)
		{
			_block(_obj);
		}
	}

	public class CCCallFunc : CCActionInstant
	{
		Action _selector;

		public CCCallFunc(object target, Action selector)
		{
			_selector = selector;
		}

		internal override void update(float t)
		{
			_selector();
		}
	}

	public class CCHide : CCActionInstant
	{
		internal override void update(float t)
		{
			_target.visible = false;
		}
	}

	public class CCRemove : CCActionInstant
	{
		internal override void update(float t)
		{
			_target.removeFromParent();
		}
	}
}
