/*
 * Builds the fire map's layers in place of water: a fire layer sized by rows and columns, a second
 * fire layer from the terrain flags, land layers, and the inherited block and placement layers.
 * The air layer from FireWaveLayer.FireAir is added last.
 */
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;
using game.model;

namespace game.map
{
	public class MapFire : MapForest
	{
		public MapFire(MapModel model) : base(model)
		{
		}

		protected override List<MapLayer> buildLayers()
		{
			FireLayer fireLayer = new FireLayer(model.rows, model.cols);
			FireBLayer fireBlayer = new FireBLayer(model.terrianFlags);
			LandLayer landLayer = new LandLayer(model.terrianFlags, getTheme());
			LandBLayer landBlayer = new LandBLayer(landLayer.flags, getTheme());
			FireWaveLayer airLayer = FireWaveLayer.FireAir(this);

			List<MapLayer> layers = new List<MapLayer>(16);
			layers.Add(fireLayer);
			layers.Add(fireBlayer);
			layers.Add(landLayer);
			layers.Add(landBlayer);
			layers.Add(_blockLayer);
			layers.Add(_placementLayer);
			layers.Add(airLayer);
			
			return layers;
		}
	}
}
