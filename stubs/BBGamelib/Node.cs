// Stand-in for BBGamelib (not the real engine): the node tree, its lifecycle, transforms, colour/opacity cascade, actions and schedules.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BBGamelib
{
	public interface CCRGBAProtocol
	{
		Color32 color { get; set; }
		byte opacity { get; set; }
	}

	public class CCNode
	{
		static int _arrivals;

		Vector2 _position;
		Vector2 _anchorPoint;
		Vector2 _contentSize;
		float _scaleX = 1;
		float _scaleY = 1;
		float _rotation;
		bool _visible = true;
		int _zOrder;
		int _arrival;
		CCNode _parent;
		List<CCNode> _children = new List<CCNode>();
		protected bool _isRunning;
		internal bool _paused;

		public string userTag;
		public object userObject;
		public string nameInHierarchy;

		public CCNode()
		{
			init();
		}

		protected virtual void init()
		{
		}

		public Vector2 position {
			get { return _position; }
			set { _position = value; }
		}

		public float positionX {
			get { return _position.x; }
			set { _position.x = value; }
		}

		public float positionY {
			get { return _position.y; }
			set { _position.y = value; }
		}

		public Vector2 anchorPoint {
			get { return _anchorPoint; }
			set { _anchorPoint = value; }
		}

		public Vector2 anchorPointInPixels {
			get { return new Vector2(_anchorPoint.x * _contentSize.x, _anchorPoint.y * _contentSize.y); }
		}

		public virtual Vector2 contentSize {
			get { return _contentSize; }
			set { _contentSize = value; }
		}

		public float scale {
			get { return _scaleX; }
			set { _scaleX = value; _scaleY = value; }
		}

		public float scaleX {
			get { return _scaleX; }
			set { _scaleX = value; }
		}

		public float scaleY {
			get { return _scaleY; }
			set { _scaleY = value; }
		}

		public float rotation {
			get { return _rotation; }
			set { _rotation = value; }
		}

		public bool visible {
			get { return _visible; }
			set { _visible = value; }
		}

		public int zOrder {
			get { return _zOrder; }
			set {
				_zOrder = value;
				if (_parent != null) {
					_parent._children.Remove(this);
					_parent.insertChild(this);
				}
			}
		}

		public CCNode parent {
			get { return _parent; }
		}

		public List<CCNode> children {
			get { return new List<CCNode>(_children); }
		}

		internal bool isRunning {
			get { return _isRunning; }
		}

		// children are kept sorted by z, then by the order they arrived in
		void insertChild(CCNode child)
		{
			int i = _children.Count;
			while (i > 0 && (_children[i - 1]._zOrder > child._zOrder || (_children[i - 1]._zOrder == child._zOrder && _children[i - 1]._arrival > child._arrival))) {
				--i;
			}
			_children.Insert(i, child);
		}

		public void addChild(CCNode child)
		{
			addChild(child, child._zOrder);
		}

		public void addChild(CCNode child, int z)
		{
			if (child._parent != null) {
				throw new InvalidOperationException("child already added");
			}
			child._zOrder = z;
			child._arrival = ++_arrivals;
			child._parent = this;
			insertChild(child);
			if (_isRunning) {
				child.onEnter();
			}
		}

		public virtual void removeChildAndCleanup(CCNode child, bool cleanup)
		{
			if (child == null || child._parent != this) {
				return;
			}
			if (_isRunning) {
				child.onExit();
			}
			if (cleanup) {
				child.cleanup();
			}
			_children.Remove(child);
			child._parent = null;
		}

		public void removeFromParent()
		{
			if (_parent != null) {
				_parent.removeChildAndCleanup(this, true);
			}
		}

		public void removeAllChildrenAndCleanup(bool cleanup)
		{
			foreach (var child in children) {
				removeChildAndCleanup(child, cleanup);
			}
		}

		public CCNode getChildByTag(string tag)
		{
			foreach (var child in _children) {
				if (child.userTag == tag) {
					return child;
				}
			}
			return null;
		}

		public void removeChildByTag(string tag, bool cleanup)
		{
			var child = getChildByTag(tag);
			if (child != null) {
				removeChildAndCleanup(child, cleanup);
			}
		}

		public virtual void onEnter()
		{
			_isRunning = true;
			foreach (var child in children) {
				if (child._parent == this && !child._isRunning) {
					child.onEnter();
				}
			}
		}

		public virtual void onExit()
		{
			foreach (var child in children) {
				if (child._parent == this && child._isRunning) {
					child.onExit();
				}
			}
			_isRunning = false;
		}

		public virtual void cleanup()
		{
			stopAllActions();
			unscheduleAllSelectors();
			foreach (var child in children) {
				child.cleanup();
			}
		}

		public virtual void update(float dt)
		{
		}

		#region actions and schedules

		CCScheduler scheduler {
			get { return CCDirector.sharedDirector.scheduler; }
		}

		public void runAction(CCAction action)
		{
			scheduler.addAction(this, action);
		}

		public void stopAction(CCAction action)
		{
			if (action != null) {
				scheduler.removeAction(this, action);
			}
		}

		public void stopAllActions()
		{
			scheduler.removeAllActions(this);
		}

		public void stopActionByTag(int tag)
		{
			scheduler.removeActionByTag(this, tag);
		}

		public void scheduleUpdateWithPriority(int priority)
		{
			scheduler.scheduleUpdate(this, priority);
		}

		public void unscheduleUpdate()
		{
			scheduler.unscheduleUpdate(this);
		}

		public void schedule(BBGamelib.scheduler.TICK_IMP selector)
		{
			schedule(selector, 0, CCScheduler.kRepeatForever, 0);
		}

		public void schedule(BBGamelib.scheduler.TICK_IMP selector, float interval, uint repeat, float delay)
		{
			scheduler.schedule(this, selector, interval, repeat, delay);
		}

		public void unschedule(BBGamelib.scheduler.TICK_IMP selector)
		{
			scheduler.unschedule(this, selector);
		}

		public void unscheduleAllSelectors()
		{
			scheduler.unscheduleAll(this);
		}

		public void pauseSchedulerAndActions()
		{
			_paused = true;
			scheduler.pauseActions(this, true);
		}

		public void resumeSchedulerAndActions()
		{
			_paused = false;
			scheduler.pauseActions(this, false);
		}

		#endregion

		#region transforms

		// local point (origin at the node's bottom-left) to the parent's local space
		internal Vector2 toParent(Vector2 p)
		{
			p -= anchorPointInPixels;
			p = new Vector2(p.x * _scaleX, p.y * _scaleY);
			if (_rotation != 0) {
				// cocos2d rotation is clockwise in degrees
				float r = -_rotation * (float)Math.PI / 180f;
				float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
				p = new Vector2(p.x * c - p.y * s, p.x * s + p.y * c);
			}
			return p + _position;
		}

		internal Vector2 fromParent(Vector2 p)
		{
			p -= _position;
			if (_rotation != 0) {
				float r = _rotation * (float)Math.PI / 180f;
				float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
				p = new Vector2(p.x * c - p.y * s, p.x * s + p.y * c);
			}
			p = new Vector2(_scaleX == 0 ? 0 : p.x / _scaleX, _scaleY == 0 ? 0 : p.y / _scaleY);
			return p + anchorPointInPixels;
		}

		public Vector2 convertToWorldSpace(Vector2 local)
		{
			for (CCNode node = this; node != null; node = node._parent) {
				local = node.toParent(local);
			}
			return local;
		}

		public Vector2 convertToNodeSpace(Vector2 world)
		{
			var chain = new List<CCNode>();
			for (CCNode node = this; node != null; node = node._parent) {
				chain.Add(node);
			}
			for (int i = chain.Count - 1; i >= 0; --i) {
				world = chain[i].fromParent(world);
			}
			return world;
		}

		public Vector2 convertTouchToNodeSpace(UITouch touch)
		{
			return convertToNodeSpace(touch.location);
		}

		public Vector2 convertTouchToNodeSpaceAR(UITouch touch)
		{
			return convertTouchToNodeSpace(touch) - anchorPointInPixels;
		}

		#endregion
	}

	public class CCNodeRGBA : CCNode, CCRGBAProtocol
	{
		Color32 _color = new Color32(255, 255, 255, 255);
		byte _opacity = 255;
		bool _opacityModifyRGB;

		public bool cascadeColorEnabled;
		public bool cascadeOpacityEnabled;

		public Color32 color {
			get { return _color; }
			set { _color = value; }
		}

		public byte opacity {
			get { return _opacity; }
			set { _opacity = value; }
		}

		public virtual bool opacityModifyRGB {
			get { return _opacityModifyRGB; }
			set { _opacityModifyRGB = value; }
		}
	}

	public class CCScene : CCNode
	{
		public CCScene()
		{
			contentSize = CCDirector.sharedDirector.winSize;
		}
	}

	// what the player sees of a node once its parents' colour and opacity are cascaded down
	internal static class Displayed
	{
		internal static byte Opacity(CCNode node)
		{
			float o = 255;
			bool cascade = true;
			for (CCNode n = node; n != null && cascade; n = n.parent) {
				var rgba = n as CCRGBAProtocol;
				if (rgba == null) {
					break;
				}
				o = o * rgba.opacity / 255f;
				cascade = n.parent is CCNodeRGBA ? ((CCNodeRGBA)n.parent).cascadeOpacityEnabled : n.parent is CCLayerRGBA && ((CCLayerRGBA)n.parent).cascadeOpacityEnabled;
			}
			return (byte)Mathf.RoundToInt(o);
		}

		internal static Color32 Color(CCNode node)
		{
			float r = 255, g = 255, b = 255;
			bool cascade = true;
			for (CCNode n = node; n != null && cascade; n = n.parent) {
				var rgba = n as CCRGBAProtocol;
				if (rgba == null) {
					break;
				}
				r = r * rgba.color.r / 255f;
				g = g * rgba.color.g / 255f;
				b = b * rgba.color.b / 255f;
				cascade = n.parent is CCNodeRGBA ? ((CCNodeRGBA)n.parent).cascadeColorEnabled : n.parent is CCLayerRGBA && ((CCLayerRGBA)n.parent).cascadeColorEnabled;
			}
			return new Color32((byte)Mathf.RoundToInt(r), (byte)Mathf.RoundToInt(g), (byte)Mathf.RoundToInt(b), 255);
		}
	}
}
