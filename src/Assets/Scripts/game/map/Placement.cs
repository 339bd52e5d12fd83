/*
 * Base for objects placed on the map: it holds four bounds rectangles for drawing, touching,
 * collision and entry, and it offers empty hooks for when the hero touches or enters one. Views
 * are created lazily and reused. takeView asks the subclass for its cached node, creates one only
 * when allowed, and replays a hidden one instead of rebuilding it. GetSeed turns a map position
 * into a per-position number derived from the global seed.
 */
using game.model;
using BBGamelib;
using UnityEngine;

namespace game.map
{
	public abstract class Placement
	{
		protected Rect _viewBounds;
		protected Rect _touchBounds;
		protected Rect _colliderBounds;
		protected Rect _enterBounds;
		
		protected Placement(){}
		
		public virtual Rect viewBounds
		{
			get{return _viewBounds;}
		}
		
		public virtual Rect touchBounds
		{
			get{return _touchBounds;}
		}
		
		public virtual Rect colliderBounds
		{
			get{return _colliderBounds;}
		}
		
		public virtual Rect enterBounds
		{
			get{return _enterBounds;}
		}
		
		public virtual void onTouched(HeroLogic hero)
		{
		}
		
		public virtual void onHeroEnter(HeroLogic hero)
		{
		}
		
		public abstract void hideView();
		
		public abstract void destroyView();
		
		/// <summary>
		/// Three cases: no cache creates one only when createIfNeed is set; a hidden cache is
		/// replayed when createIfNeed is set; if it is not set, the hidden cache is reported as
		/// null; a visible cache is returned as is.
		/// </summary>
		public virtual CCNode takeView(bool createIfNeed)
		{
			CCNode cache = getViewCahce();
			if (cache == null)
			{
				if (createIfNeed)
				{
					cache = createViewCache();
				}
			}
			else if (!cache.visible)
			{
				if (createIfNeed)
				{
					resetViewCahce();
				}
				else
				{
					cache = null;
				}
			}
			return cache;
		}
		
		protected abstract CCNode getViewCahce();
		
		protected abstract CCNode createViewCache();
		
		protected abstract void resetViewCahce();
		
		public abstract Vector2 position{get;}

		public static int GetSeed(Vector2 pos)
		{
			int baseSeed = DataManager.Instance.seed;
			// Mixes position and global seed with float division. For pos (87, 91) and seed 10: 1
			// + 1 + 0.115 + 0.110 + 10 = 12.225, rounded to 12.
			return Mathf.RoundToInt(pos.x/87 + pos.y/91 + baseSeed/pos.x + baseSeed/pos.y + baseSeed);
		}
	}
}
