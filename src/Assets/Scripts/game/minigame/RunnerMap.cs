/*
 * An empty scene node type; its constructor adds no children or state.
 */
using BBGamelib;
using UnityEngine;

namespace game.minigame
{
	public class RunnerMap : CCNode
	{
		public RunnerMap ()
		{
		}
	}
}
