/*
 * Ice map that reuses MapForest's layers unchanged and only passes the model on.
 */
using game.model;

namespace game.map
{
	public class MapIce : MapForest
	{
		public MapIce(MapModel model) : base(model)
		{
		}
	}
}
