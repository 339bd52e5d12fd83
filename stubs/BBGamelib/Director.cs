// Stand-in for BBGamelib (not the real engine): the director's scene stack and the scheduler that advances updates, schedules, actions and movies with game time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BBGamelib.scheduler
{
	public delegate void TICK_IMP(float dt);
}

namespace BBGamelib
{
	public class CCDirector
	{
		static CCDirector _sharedDirector;

		List<CCScene> _scenes = new List<CCScene>();
		CCScene _nextScene;
		int _nextKind;
		CCScheduler _scheduler = new CCScheduler();
		CCTouchDispatcher _touchDispatcher = new CCTouchDispatcher();

		public static CCDirector sharedDirector {
			get {
				if (_sharedDirector == null) {
					_sharedDirector = new CCDirector();
				}
				return _sharedDirector;
			}
		}

		public Vector2 winSize {
			// Always 1136 by 640 here, whatever the screen; in cocos2d the window size follows the
			// size of the view.
			get { return new Vector2(1136, 640); }
		}

		public float animationInterval {
			get { return 1f / 60; }
		}

		public CCScheduler scheduler {
			get { return _scheduler; }
		}

		public CCTouchDispatcher touchDispatcher {
			get { return _touchDispatcher; }
		}

		public CCScene runningScene {
			get { return _scenes.Count == 0 ? null : _scenes[_scenes.Count - 1]; }
		}

		// scene changes take effect at the start of the next frame, as in cocos2d
		public void replaceScene(CCScene scene)
		{
			_nextScene = scene;
			_nextKind = 0;
		}

		public void presentScene(CCScene scene)
		{
			replaceScene(scene);
		}

		public void pushScene(CCScene scene)
		{
			_nextScene = scene;
			_nextKind = 1;
		}

		public void popScene()
		{
			_nextScene = null;
			_nextKind = 2;
		}

		void setNextScene()
		{
			// Only onEnter and onExit run on a scene change here; cocos2d also calls
			// onExitTransitionDidStart on the outgoing scene and onEnterTransitionDidFinish on the
			// incoming one.
			var running = runningScene;
			if (_nextKind == 2) {
				if (running != null) {
					running.onExit();
					running.cleanup();
					_scenes.RemoveAt(_scenes.Count - 1);
				}
				if (runningScene != null) {
					runningScene.onEnter();
				}
			}
			else {
				if (running != null) {
					running.onExit();
					if (_nextKind == 0) {
						running.cleanup();
						_scenes.RemoveAt(_scenes.Count - 1);
					}
				}
				_scenes.Add(_nextScene);
				_nextScene.onEnter();
			}
			_nextScene = null;
			_nextKind = -1;
		}

		// one frame of the game loop; the host calls it
		internal void mainLoop(float dt)
		{
			if (_nextScene != null || _nextKind == 2) {
				setNextScene();
			}
			_scheduler.tick(dt);
		}

		CCDirector()
		{
			_nextKind = -1;
		}
	}

	public class CCScheduler
	{
		internal const uint kRepeatForever = 0xFFFFFFFE;

		class Entry
		{
			public CCNode node;
			public int priority;
			public BBGamelib.scheduler.TICK_IMP selector;
			public CCAction action;
			public float interval, delay, elapsed;
			public uint repeat, times;
			public bool removed, started, paused;
		}

		List<Entry> _actions = new List<Entry>();
		List<Entry> _updates = new List<Entry>();
		List<Entry> _selectors = new List<Entry>();
		List<BBFlashMovie> _movies = new List<BBFlashMovie>();

		public float timeScale = 1;

		static bool active(CCNode node)
		{
			return node.isRunning && !node._paused;
		}

		internal void addAction(CCNode node, CCAction action)
		{
			action.startWithTarget(node);
			// as in cocos2d, a pause holds the actions a node has; an action run on a paused node that has none left runs
			_actions.Add(new Entry { node = node, action = action, paused = _actions.Exists(e => e.node == node && e.paused) });
		}

		internal void pauseActions(CCNode node, bool paused)
		{
			foreach (var e in _actions) {
				if (e.node == node) {
					e.paused = paused;
				}
			}
		}

		void remove(List<Entry> list, Predicate<Entry> match)
		{
			for (int i = list.Count - 1; i >= 0; --i) {
				if (match(list[i])) {
					list[i].removed = true;
					list.RemoveAt(i);
				}
			}
		}

		internal void removeAction(CCNode node, CCAction action)
		{
			remove(_actions, e => e.node == node && e.action == action);
		}

		internal void removeAllActions(CCNode node)
		{
			remove(_actions, e => e.node == node);
		}

		internal void removeActionByTag(CCNode node, int tag)
		{
			foreach (var e in _actions) {
				if (e.node == node && e.action.tag == tag) {
					e.removed = true;
					_actions.Remove(e);
					return;
				}
			}
		}

		internal void scheduleUpdate(CCNode node, int priority)
		{
			unscheduleUpdate(node);
			int i = _updates.Count;
			while (i > 0 && _updates[i - 1].priority > priority) {
				--i;
			}
			_updates.Insert(i, new Entry { node = node, priority = priority });
		}

		internal void unscheduleUpdate(CCNode node)
		{
			remove(_updates, e => e.node == node);
		}

		internal void schedule(CCNode node, BBGamelib.scheduler.TICK_IMP selector, float interval, uint repeat, float delay)
		{
			foreach (var e in _selectors) {
				if (e.node == node && e.selector.Equals(selector)) {
					e.interval = interval;
					return;
				}
			}
			_selectors.Add(new Entry { node = node, selector = selector, interval = interval, repeat = repeat, delay = delay });
		}

		internal void unschedule(CCNode node, BBGamelib.scheduler.TICK_IMP selector)
		{
			remove(_selectors, e => e.node == node && e.selector.Equals(selector));
		}

		internal void unscheduleAll(CCNode node)
		{
			remove(_selectors, e => e.node == node);
			unscheduleUpdate(node);
		}

		internal void addMovie(BBFlashMovie movie)
		{
			if (!_movies.Contains(movie)) {
				_movies.Add(movie);
			}
		}

		internal void removeMovie(BBFlashMovie movie)
		{
			_movies.Remove(movie);
		}

		internal void tick(float dt)
		{
			dt *= timeScale;
			foreach (var e in _actions.ToArray()) {
				if (e.removed || !e.node.isRunning || e.paused) {
					continue;
				}
				try {
					e.action.step(dt);
				}
				catch {
					// an action that throws is dropped, not run again every frame
					e.removed = true;
					_actions.Remove(e);
					throw;
				}
				if (!e.removed && e.action.isDone) {
					e.removed = true;
					_actions.Remove(e);
					e.action.stop();
				}
			}
			foreach (var e in _updates.ToArray()) {
				if (!e.removed && active(e.node)) {
					e.node.update(dt);
				}
			}
			foreach (var e in _selectors.ToArray()) {
				if (e.removed || !active(e.node)) {
					continue;
				}
				e.elapsed += dt;
				if (!e.started) {
					if (e.elapsed < e.delay) {
						continue;
					}
					e.started = true;
					e.elapsed -= e.delay;
				}
				if (e.interval > 0 && e.elapsed < e.interval) {
					continue;
				}
				float passed = e.elapsed;
				e.elapsed = 0;
				e.times++;
				if (e.repeat != kRepeatForever && e.times > e.repeat) {
					unschedule(e.node, e.selector);
				}
				e.selector(passed);
			}
			foreach (var movie in _movies.ToArray()) {
				if (_movies.Contains(movie) && !movie.view._paused) {
					movie.advance(dt);
				}
			}
		}
	}
}
