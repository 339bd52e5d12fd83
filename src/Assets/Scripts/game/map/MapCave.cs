/*
 * A cave map that reuses MapForest but builds its own layer list: fire, cave wave, land, top-left
 * land, then the inherited block and placement layers.
 */
using System.Collections.Generic;

namespace game.map
{
	public class MapCave : MapForest
	{
		public MapCave(game.model.MapModel model):base(model)
		{
			
		}
		
		protected override List<MapLayer> buildLayers ()
		{
			// Fire layer.
			FireLayer fireLayer = new FireLayer(model.rows, model.cols);
			
			// Land layer.
			LandLayer landLayer = new LandLayer(model.terrianFlags, getTheme());
			
			// Land layer at top-left.
			LandBLayer landLayerB = new LandBLayer(landLayer.flags, getTheme());
			
			// Wave layer.
			WaveLayer waveLayer = CaveWaveLayer.CaveWave(this);
			
			// Capacity 16 only reserves space; six layers are added.
			List<MapLayer> layers = new List<MapLayer>(16);
			layers.Add(fireLayer);
			layers.Add(waveLayer);
			layers.Add(landLayer);
			layers.Add(landLayerB);
			layers.Add(_blockLayer);
			layers.Add(_placementLayer);
			
			return layers;
		}
	}
}
