/*
 * Base class for a themed map. The constructor builds a root view and a content node sized to the
 * terrain grid, creates the block and placement layers from the model, and adds the subclass's
 * layers centred on the content, with a tip layer above them. showView scrolls the content as a
 * camera, and isOnLand reads the terrain flags. BuildMap picks the subclass from the map theme.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using BBGamelib;
using game.model;

namespace game.map {

	// map	
	public abstract class MapLogic  {
		
		#region static
		#endregion

		#region fields
		protected MapModel 				_model;
		protected CCNodeRGBA 			_view;
		protected CCNodeRGBA			_content;
		protected List<MapLayer>  		_layers;
		protected BlockLayer 			_blockLayer;
		protected PlacementLayer		_placementLayer;
		protected CCNodeRGBA 			_tipLayer;

		#endregion

		/// <summary>
		/// Called from the base constructor, before the subclass constructor body runs, so it must
		/// not depend on fields the subclass sets in its own constructor.
		/// </summary>
		protected abstract List<MapLayer> buildLayers();

		#region constructor		
		public MapLogic(MapModel model){
			_model = model;
			_view = new CCNodeRGBA();
			_view.nameInHierarchy = "MapLogic";
			_view.cascadeColorEnabled = true;

			_content = new CCNodeRGBA();
			_content.cascadeColorEnabled = true;
			_content.nameInHierarchy = "content";
			_content.contentSize = MapUtils.GridToPixels((int)model.rows, (int)model.cols);
			_view.addChild(_content);

			_blockLayer = new BlockLayer(model.terrianFlags, _model.theme);
			_placementLayer = new PlacementLayer(this);

			_layers = this.buildLayers();
			foreach(MapLayer l in _layers){
				// Centres each layer on the content. A layer 1200 px wide over content 1000 px
				// wide gets x = -100.
				l.position = -(l.contentSize - _content.contentSize) * 0.5f;
				_content.addChild(l);
			}

			_tipLayer = new CCNodeRGBA();
			// z-order 10 keeps tips drawn above all map content.
			_view.addChild(_tipLayer, 10);
		}
		#endregion

		public MapModel 			model 			{ get { return _model;} }
		public CCNodeRGBA 			view 			{ get { return _view; }}
		
		public BlockLayer 			blockLayer 		{ get { return _blockLayer; }}
		public PlacementLayer		placementLayer 	{ get { return _placementLayer; }}
		public CCNodeRGBA			tipLayer		{ get { return _tipLayer; }}

		public Vector2				mapSize 		{ get { return _content.contentSize; }}
		#region methods		
		/// <summary>
		/// Clamps the window origin so that the view stays inside the map. With a 960 px window and
		/// a 3000 px map, hero x 100 gives 0 and hero x 2900 gives 2040. Each layer receives the
		/// window rectangle in its own coordinates, and the minimap records the point as visited.
		/// </summary>
		public void showView(Vector2 position){
			Vector2 winSize = CCDirector.sharedDirector.winSize;
			float x = Mathf.Max(position.x - winSize.x / 2, 0);
			x = Mathf.Min(mapSize.x - winSize.x, x);
			float y = Mathf.Max(position.y - winSize.y / 2, 0);
			y = Mathf.Min(mapSize.y - winSize.y, y);
			Rect bounds = new Rect(x, y, winSize.x, winSize.y);
			
			_content.position = - bounds.position;
			foreach(MapLayer l in _layers){
				Rect layerBounds = bounds;
				layerBounds.position -= l.position;
				l.showView(layerBounds);
			}

			MiniMapScene.UpdateMapVisited(_model, position);
		}
		
		// 将地图相对于世界的坐标转换为地图逻辑地形矩阵上的坐标，然后判断该点是陆地还是水面
		public bool isOnLand(Vector2 position){
			Grid grid = MapUtils.PixelsToGrid(position);
			
			if(grid.row < 0 || grid.row >= this.model.rows || grid.col < 0 || grid.col >= this.model.cols){
				// out of bounds
				return false;
			}
			
			bool isLand = !(this.model.terrianFlags[grid.row][grid.col] == 0);
			return isLand;
		}

		public bool isOnLand(Grid grid){ 
			if(grid.row < 0 || grid.row >= this.model.rows || grid.col < 0 || grid.col >= this.model.cols){
				// out of bounds
				return false;
			}
			
			bool isLand = !(this.model.terrianFlags[grid.row][grid.col] == 0);
			return isLand;
		}
		protected string getTheme(){
			return _model.theme.name;
		}


		// 地图工厂
		public static MapLogic BuildMap(MapModel model){
			CCDebug.Log("MapLogic:BuildMap:{0}", model.file);
			MapLogic map = null;
			if(model.theme.Equals(Theme.Forest)){
				map = new MapForest(model);
			}else if(model.theme.Equals(Theme.Desert)){
				map = new MapDesert(model);
			}else if(model.theme.Equals(Theme.Ice)){
				map = new MapIce(model);
			}else if(model.theme.Equals(Theme.Fire)){
				map = new MapFire(model);
			}else if(model.theme.Equals(Theme.Sky)){
				map = new MapSky(model);
			}else if(model.theme.Equals(Theme.Cave)){
				map = new MapCave(model);
			}
			return map;
		}
		#endregion
	}
}
