// Stand-in for BBGamelib (not the real engine): touches and the touch dispatcher (priorities, swallowing, claimed touches).
using System.Collections.Generic;
using UnityEngine;

namespace BBGamelib
{
	public class UITouch
	{
		internal Vector2 location;

		internal UITouch(Vector2 location)
		{
			this.location = location;
		}
	}

	public interface CCTouchOneByOneDelegate
	{
		bool ccTouchBegan(UITouch touch);
		void ccTouchMoved(UITouch touch);
		void ccTouchEnded(UITouch touch);
		void ccTouchCancelled(UITouch touch);
	}

	public class CCTargetedTouchHandler
	{
		public object delegate_;
		public HashSet<UITouch> claimedTouches = new HashSet<UITouch>();
		internal int priority;
		internal bool swallowsTouches;
		internal bool removed;
	}

	public class CCTouchDispatcher
	{
		List<CCTargetedTouchHandler> _targeted = new List<CCTargetedTouchHandler>();
		List<CCTargetedTouchHandler> _standard = new List<CCTargetedTouchHandler>();

		// equal priorities keep the order they were added in
		static void insert(List<CCTargetedTouchHandler> list, CCTargetedTouchHandler handler)
		{
			int i = list.Count;
			while (i > 0 && list[i - 1].priority > handler.priority) {
				--i;
			}
			list.Insert(i, handler);
		}

		static bool contains(List<CCTargetedTouchHandler> list, object d)
		{
			foreach (var h in list) {
				if (h.delegate_ == d) {
					return true;
				}
			}
			return false;
		}

		public void addTargetedDelegate(CCTouchOneByOneDelegate d, int priority, bool swallowsTouches)
		{
			if (contains(_targeted, d)) {
				return;
			}
			insert(_targeted, new CCTargetedTouchHandler { delegate_ = d, priority = priority, swallowsTouches = swallowsTouches });
		}

		internal void addStandardDelegate(CCLayer d, int priority)
		{
			if (contains(_standard, d)) {
				return;
			}
			insert(_standard, new CCTargetedTouchHandler { delegate_ = d, priority = priority });
		}

		public void removeDelegate(object d)
		{
			foreach (var list in new[] { _targeted, _standard }) {
				for (int i = list.Count - 1; i >= 0; --i) {
					if (list[i].delegate_ == d) {
						list[i].removed = true;
						list.RemoveAt(i);
					}
				}
			}
		}

		public List<CCTargetedTouchHandler> getTargetedHandlers()
		{
			return new List<CCTargetedTouchHandler>(_targeted);
		}

		internal void touchBegan(UITouch touch)
		{
			bool swallowed = false;
			foreach (var h in getTargetedHandlers()) {
				if (h.removed) {
					continue;
				}
				if (((CCTouchOneByOneDelegate)h.delegate_).ccTouchBegan(touch)) {
					h.claimedTouches.Add(touch);
					if (h.swallowsTouches) {
						swallowed = true;
						break;
					}
				}
			}
			if (!swallowed) {
				// Standard delegates get only the moved phase here, and only for touches no
				// swallowing handler took; in cocos2d they also get began, ended and cancelled for
				// those touches.
				_unswallowed.Add(touch);
			}
		}

		HashSet<UITouch> _unswallowed = new HashSet<UITouch>();

		internal void touchMoved(UITouch touch)
		{
			if (dispatchClaimed(touch, 0)) {
				return;
			}
			if (_unswallowed.Contains(touch)) {
				foreach (var h in new List<CCTargetedTouchHandler>(_standard)) {
					if (!h.removed) {
						((CCLayer)h.delegate_).ccTouchesMoved(new HashSet<UITouch> { touch });
					}
				}
			}
		}

		internal void touchEnded(UITouch touch, bool cancelled)
		{
			dispatchClaimed(touch, cancelled ? 2 : 1);
			_unswallowed.Remove(touch);
		}

		// moved (0), ended (1) and cancelled (2) go only to the handlers that claimed the touch
		bool dispatchClaimed(UITouch touch, int phase)
		{
			foreach (var h in getTargetedHandlers()) {
				if (h.removed || !h.claimedTouches.Contains(touch)) {
					continue;
				}
				var d = (CCTouchOneByOneDelegate)h.delegate_;
				if (phase == 0) {
					d.ccTouchMoved(touch);
				}
				else {
					h.claimedTouches.Remove(touch);
					if (phase == 1) {
						d.ccTouchEnded(touch);
					}
					else {
						d.ccTouchCancelled(touch);
					}
				}
				if (h.swallowsTouches) {
					return true;
				}
			}
			return false;
		}

		// the host's input: a touch at a screen point (origin bottom-left)
		internal UITouch begin(Vector2 location)
		{
			var touch = new UITouch(location);
			touchBegan(touch);
			return touch;
		}

		internal void move(UITouch touch, Vector2 location)
		{
			touch.location = location;
			touchMoved(touch);
		}

		internal void end(UITouch touch, Vector2 location)
		{
			touch.location = location;
			touchEnded(touch, false);
		}
	}
}
