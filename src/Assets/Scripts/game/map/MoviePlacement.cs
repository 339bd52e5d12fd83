/*
 * Implements Placement's view cache on top of a single flash movie: the movie's view is the cache,
 * hiding stops the movie and makes it invisible, and a later takeView replays it. Destroying
 * detaches the view and drops the movie, so the next takeView(true) builds a new one through the
 * subclass's createViewCache.
 */
using game.model;
using BBGamelib;
using UnityEngine;

namespace game.map
{
	public abstract class MoviePlacement:Placement
	{
		protected BBFlashMovie _movie;
		protected Vector2 _position;
		
		protected MoviePlacement(){}
		
		public override Vector2 position
		{
			get{return _position;}
		}
		
		
		protected override CCNode getViewCahce()
		{
			if (_movie != null)
			{
				return _movie.view;
			}
			return null;
		}
		
		protected override void resetViewCahce()
		{
			// Only called from takeView when getViewCahce returned a node, so _movie is set here.
			_movie.view.visible = true;
			_movie.play();
		}
		
		public override void hideView()
		{
			if (_movie != null && _movie.view.visible)
			{
				_movie.stop();
				_movie.view.visible = false;
			}
		}
	
		public override void destroyView()
		{
			if (_movie != null)
			{
				_movie.view.removeFromParent();
				// Clearing the field makes getViewCahce return null, which tells takeView to
				// create a new view.
				_movie = null;
			}
		}
	}
}
