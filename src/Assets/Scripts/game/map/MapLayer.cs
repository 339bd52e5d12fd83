/*
 * Abstract base for map layers; each is told the visible window through showView.
 */
using UnityEngine;
using BBGamelib;

namespace game.map
{
	public abstract class MapLayer : CCNodeRGBA
	{
		protected MapLayer ()
		{
		}
		
		public abstract void showView(Rect window);
	}
}
