/*
 * Keeps the boat on the map as a placement whose position always follows its BoatModel. Nothing is
 * drawn until createViewCache builds the ship movie from the current theme's flash file, and
 * resetViewCahce keeps its mirroring in step with the model.
 */
using BBGamelib;
using game.model;
using SimpleJSON;
using UnityEngine;
using BBGamelib.Internal;

namespace game.map
{
	///<summary>
	/// the logical ship
	///</summary>
	public class Boat : MoviePlacement
	{
		/* fields */
		private MapModel _map;
		private BoatModel _model;

		public Boat (BoatModel model, MapModel map)
		{
			_map = map;
			_model = model;
			_movie = null; //no visible
			//viewbond size is double tiles row and col
			Vector2 gridSize = MapUtils.GridToPixels (2, 2);
			// Until the movie exists, the view bounds are a 2×2 grid box centred on the position.
			_viewBounds = new Rect (-gridSize.x / 2f, -gridSize.y / 2f, gridSize.x, gridSize.y);
			_touchBounds = new Rect (0, 0, 0, 0);
			_colliderBounds = new Rect (0, 0, 0, 0);
		}

		/* Properties */
		override public Vector2 position {
			get{ return _model.position;}
		}

		public BoatModel model {
			get { return _model;}
		}

		/* public methods */
		protected override CCNode createViewCache ()
		{
			var assetPath = _map.theme.boatFlashFile;
			_movie = Flash.GetMovie (assetPath, "SHIP");
		
			_movie.view.position = _model.position;
			_movie.loop = true;
			_movie.play ();
			_movie.view.scaleX = _model.flipX ? -1 : 1;

			// The sp part of the ship sits one level deeper, under tg, in themes other than Sky.
			if (_map.theme == Theme.Sky) {
				_movie.getChildByInstanceName ("sp").gotoAndStop (0);
			} else {
				_movie.getChildByInstanceName ("tg").getChildByInstanceName ("sp").gotoAndStop (0);
			}

			_viewBounds = _movie.bounds;
			_touchBounds = _viewBounds;
			_colliderBounds = _viewBounds;

			//do not prevent the hero enters the boat.
			var size = _colliderBounds.size;
			// The collider keeps the movie's width but is only a quarter tile tall.
			size.y = MapUtils.TileSize.y / 4f;
			_colliderBounds.size = size;
			return _movie.view;
		}

		protected override void resetViewCahce ()
		{
			base.resetViewCahce ();
			// Mirroring is applied again after the base reset, so a changed flipX shows.
			_movie.view.scaleX = _model.flipX ? -1 : 1;
		}
	}
}
