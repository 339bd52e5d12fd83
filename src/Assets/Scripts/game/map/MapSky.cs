/*
 * Builds the sky map's layers: cloud layers sized by rows and columns take the place of sea and
 * waves, followed by land layers and the block layer. A cloud layer built from the whole model
 * sits just before the placement layer, which comes last.
 */
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;
using game.model;

namespace game.map
{
	public class MapSky : MapForest
	{
		public MapSky(MapModel model) : base(model)
		{
		}

		protected override List<MapLayer> buildLayers()
		{
			CloudLayer cloudLayer = new CloudLayer(model.rows, model.cols);
			CloudBLayer cloudBlayer = new CloudBLayer(model.rows, model.cols);
			LandLayer landLayer = new LandLayer(model.terrianFlags, getTheme());
			LandBLayer landBlayer = new LandBLayer(landLayer.flags, getTheme());
			CloudCLayer cloudClayer = new CloudCLayer(model);

			List<MapLayer> layers = new List<MapLayer>(16);
			layers.Add(cloudLayer);
			layers.Add(cloudBlayer);
			layers.Add(landLayer);
			layers.Add(landBlayer);
			layers.Add(_blockLayer);
			layers.Add(cloudClayer);
			layers.Add(_placementLayer);
			
			return layers;
		}
	}
}
