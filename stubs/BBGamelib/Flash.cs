// Stand-in for BBGamelib's BBFlash (not the real engine): movies are empty placeholders; their timelines (frames, labels, size) come from a placeholder text file per flash file, and they play over game time with their callbacks and frame events.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BBGamelib
{
	public enum kFrameEventMode
	{
		LabelFrames,
		EveryFrame,
	}

	public enum kTweenMode
	{
		Normal,
		SkipNoLabelFrames,
	}

	public static class BBFlashFactory
	{
		static Dictionary<string, BBFlashData> _cache = new Dictionary<string, BBFlashData>();

		public static BBFlashData LoadFlash(string file, bool cache)
		{
			BBFlashData data;
			if (!_cache.TryGetValue(file, out data)) {
				data = new BBFlashData(FileUtils.ReadTextFileFromResources(file));
				if (cache) {
					_cache[file] = data;
				}
			}
			return data;
		}

		public static void RemoveCacheData(string file)
		{
			_cache.Remove(file);
		}
	}

	internal class Timeline
	{
		internal int frames = 1;
		internal Vector2 size;
		internal Dictionary<string, int> labels = new Dictionary<string, int>();
		internal string[] labelAt;
	}

	public class BBFlashData
	{
		Dictionary<string, Timeline> _timelines = new Dictionary<string, Timeline>();

		// one movie a line: <key> <totalFrames> [<W>x<H>] [<label>=<frame> ...]
		internal BBFlashData(string text)
		{
			if (text == null) {
				return;
			}
			foreach (var raw in text.Split('\n')) {
				var line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) {
					continue;
				}
				var tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				var tl = new Timeline();
				tl.frames = int.Parse(tokens[1], CultureInfo.InvariantCulture);
				for (int i = 2; i < tokens.Length; ++i) {
					int eq = tokens[i].IndexOf('=');
					if (eq > 0) {
						tl.labels[tokens[i].Substring(0, eq)] = int.Parse(tokens[i].Substring(eq + 1), CultureInfo.InvariantCulture);
					}
					else {
						var wh = tokens[i].Split('x');
						tl.size = new Vector2(float.Parse(wh[0], CultureInfo.InvariantCulture), float.Parse(wh[1], CultureInfo.InvariantCulture));
					}
				}
				_timelines[tokens[0]] = tl;
			}
		}

		internal Timeline timeline(string key, string parentKey)
		{
			Timeline tl;
			if (_timelines.TryGetValue(key, out tl)) {
			}
			else if (parentKey == null) {
				_timelines.TryGetValue("*", out tl);
			}
			else if (!_timelines.TryGetValue("*/" + key.Substring(parentKey.Length + 1), out tl)) {
				_timelines.TryGetValue("*/*", out tl);
			}
			if (tl == null) {
				tl = new Timeline();
			}
			if (tl.size == Vector2.zero) {
				tl.size = parentKey == null ? Placeholder.Size : new Vector2(60, 60);
			}
			if (tl.labelAt == null) {
				tl.labelAt = new string[tl.frames];
				foreach (var pair in tl.labels) {
					tl.labelAt[pair.Value] = pair.Key;
				}
			}
			return tl;
		}

		public BBFlashMovie createMovie(string className)
		{
			return new BBFlashMovie(this, className, null);
		}
	}

	internal class FlashView : CCNodeRGBA
	{
		internal BBFlashMovie movie;

		public override void onEnter()
		{
			base.onEnter();
			CCDirector.sharedDirector.scheduler.addMovie(movie);
		}

		public override void onExit()
		{
			CCDirector.sharedDirector.scheduler.removeMovie(movie);
			base.onExit();
		}
	}

	public class BBFlashMovie
	{
		const float kPitch = 90;

		class Listener
		{
			public object target;
			public Action<BBFlashMovie> callback;
			public bool removed;
		}

		BBFlashData _data;
		string _key;
		Timeline _tl;
		FlashView _view;
		Dictionary<string, BBFlashMovie> _children = new Dictionary<string, BBFlashMovie>();
		List<Listener> _listeners = new List<Listener>();

		int _frame, _from, _to, _generation;
		bool _playing, _pending = true;
		float _elapsed;
		Action<BBFlashMovie> _callback;

		public bool loop = true;
		public float fps = 24;
		public kFrameEventMode frameEventMode;
		public kTweenMode tweenMode;

		internal BBFlashMovie(BBFlashData data, string key, string parentKey)
		{
			_data = data;
			_key = key;
			_tl = data.timeline(key, parentKey);
			_view = new FlashView();
			_view.movie = this;
			_view.cascadeColorEnabled = true;
			_view.cascadeOpacityEnabled = true;
			_view.nameInHierarchy = parentKey == null ? key : key.Substring(parentKey.Length + 1);
		}

		public CCNodeRGBA view {
			get { return _view; }
		}

		public Rect bounds {
			get { return new Rect(-_tl.size.x / 2, -_tl.size.y / 2, _tl.size.x, _tl.size.y); }
		}

		public int currentFrame {
			get { return _frame; }
		}

		public int totalFrames {
			get { return _tl.frames; }
		}

		public string currentLabel {
			get { return _tl.labelAt[_frame]; }
		}

		public int getFrame(string label)
		{
			int frame;
			return _tl.labels.TryGetValue(label, out frame) ? frame : -1;
		}

		int frameOf(string label, int unknown)
		{
			int frame = getFrame(label);
			return frame < 0 ? unknown : frame;
		}

		public void play()
		{
			play(null);
		}

		// a movie that has reached its end starts again; one that was stopped on the way goes on
		public void play(Action<BBFlashMovie> callback)
		{
			if (_frame >= _tl.frames - 1) {
				start(0, _tl.frames - 1, callback);
			}
			else {
				bool pending = _pending;
				start(_frame, _tl.frames - 1, callback);
				_pending = pending;
			}
		}

		public void stop()
		{
			_playing = false;
		}

		public void gotoAndStop(int frame)
		{
			_generation++;
			_playing = false;
			_frame = Mathf.Max(0, Mathf.Min(_tl.frames - 1, frame));
			_pending = false;
		}

		public void gotoAndStop(string label)
		{
			int frame = getFrame(label);
			if (frame >= 0) {
				gotoAndStop(frame);
			}
			else {
				_playing = false;
			}
		}

		public void gotoAndPlay(string from, string to)
		{
			gotoAndPlay(from, to, null);
		}

		public void gotoAndPlay(string from, string to, Action<BBFlashMovie> callback)
		{
			start(frameOf(from, 0), frameOf(to, _tl.frames - 1), callback);
		}

		public void gotoAndPlay(int from, int to)
		{
			gotoAndPlay(from, to, null);
		}

		public void gotoAndPlay(int from, int to, Action<BBFlashMovie> callback)
		{
			start(from, to, callback);
		}

		void start(int from, int to, Action<BBFlashMovie> callback)
		{
			_generation++;
			_from = Mathf.Max(0, Mathf.Min(_tl.frames - 1, from));
			_to = Mathf.Max(_from, Mathf.Min(_tl.frames - 1, to));
			_frame = _from;
			_callback = callback;
			_pending = true;
			_playing = true;
			_elapsed = 0;
		}

		public void addFrameEventListener(object target, Action<BBFlashMovie> callback)
		{
			_listeners.Add(new Listener { target = target, callback = callback });
		}

		public void removeFrameEventListener(object target)
		{
			foreach (var l in _listeners.ToArray()) {
				if (l.target == target) {
					l.removed = true;
					_listeners.Remove(l);
				}
			}
		}

		public BBFlashMovie getChildByInstanceName(string name)
		{
			BBFlashMovie child;
			if (!_children.TryGetValue(name, out child)) {
				child = new BBFlashMovie(_data, _key + "/" + name, _key);
				// children are laid out on a grid inside the parent's box, so that none overlaps another
				int cols = Mathf.Max(1, (int)(_tl.size.x / kPitch));
				int i = _children.Count;
				child._view.position = new Vector2(-_tl.size.x / 2 + kPitch / 2 + (i % cols) * kPitch, _tl.size.y / 2 - kPitch / 2 - (i / cols) * kPitch);
				_children[name] = child;
				_view.addChild(child._view);
			}
			return child;
		}

		public BBFlashMovie getChildByClassName(string name)
		{
			return getChildByInstanceName(name);
		}

		// called by the scheduler each frame while the view runs and is not paused
		internal void advance(float dt)
		{
			if (!_playing) {
				return;
			}
			_elapsed += dt;
			float spf = 1f / fps;
			while (_playing && _elapsed >= spf) {
				_elapsed -= spf;
				stepFrame();
			}
		}

		void stepFrame()
		{
			if (_pending) {
				_pending = false;
			}
			else if (_frame >= _to) {
				if (!loop) {
					_playing = false;
					return;
				}
				_frame = _from;
			}
			else {
				_frame++;
			}
			int generation = _generation;
			if (frameEventMode == kFrameEventMode.EveryFrame || currentLabel != null) {
				foreach (var l in _listeners.ToArray()) {
					if (!l.removed) {
						l.callback(this);
					}
					if (generation != _generation) {
						return;
					}
				}
			}
			if (_frame == _to) {
				var callback = _callback;
				if (!loop) {
					_playing = false;
					_callback = null;
				}
				if (callback != null) {
					callback(this);
				}
			}
		}
	}
}
