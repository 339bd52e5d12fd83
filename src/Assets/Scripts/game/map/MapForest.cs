/*
 * Builds the forest layers that the ice map inherits: sea and sea B layers, a water wave layer,
 * land and land B layers, and then the shared block and placement layers.
 */
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;
using game.model;

namespace game.map
{
	public class MapForest : MapLogic
	{
		public MapForest(MapModel model) : base(model)
		{
		}

		protected override List<MapLayer> buildLayers()
		{
			SeaLayer seaLayer = new SeaLayer(model.terrianFlags);
			// Reads seaLayer.flags straight after construction, so SeaLayer must exist before
			// SeaBLayer.
			SeaBLayer seaBlayer = new SeaBLayer(seaLayer.flags);
			LandLayer landLayer = new LandLayer(model.terrianFlags, getTheme());
			LandBLayer landBlayer = new LandBLayer(landLayer.flags, getTheme());
			WaveLayer waveLayer = new WaveLayer(this, new Vector2(10f, 70f), Flash.WAVE_WATER, "WAA", 700f, 300f);

			List<MapLayer> layers = new List<MapLayer>(16);
			layers.Add(seaLayer);
			layers.Add(seaBlayer);
			layers.Add(waveLayer);
			layers.Add(landLayer);
			layers.Add(landBlayer);
			layers.Add(_blockLayer);
			layers.Add(_placementLayer);

			return layers;
		}
	}
}
