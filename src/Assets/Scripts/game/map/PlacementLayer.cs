/*
 * Holds every map object (enemies, buildings, items, boats, chests and others) built from the map
 * model, and keeps only the nearby ones realised as views. The constructor wraps each model entry
 * in a placement and gives chests seeded levels. showView runs per window change. It adds visible
 * views with a depth taken from their y position, hides those outside the window, and destroys
 * views far beyond it. It also refreshes the hero slot's depth when a visible placement overlaps
 * the hero. The boat methods keep _placements, the children and the model's boat list in step.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BBGamelib;

using game.model;

namespace game.map
{
	public class PlacementLayer : MapLayer
	{
		/// <summary>
		/// Added to the depth of enemies, and of the hero when its overlap is with an enemy, so
		/// they draw above the building range.
		/// </summary>
		private const int Z_ORDER_MONSTER =1000;
		private const int Z_ORDER_BUILDING = 500;
		
		private MapLogic _map;
		private CCNodeRGBA _heroSlot;
		private List<Placement> _placements;
		private bool _firstRun;
		
		public PlacementLayer (MapLogic mapLogic)
		{
			cascadeColorEnabled = true;
			_map = mapLogic;
			MapModel mapModel = mapLogic.model;

			nameInHierarchy = "Placements";
			_heroSlot = new CCNodeRGBA();
			_heroSlot.nameInHierarchy = "Hero";
			_heroSlot.cascadeColorEnabled = true;
			addChild(_heroSlot);

			_placements = new List<Placement>();
			
			foreach (EnemyModel em in mapModel.enemies) {
				Enemy e = new Enemy(em,mapModel);
				_placements.Add(e);
			}
			
			foreach (CampModel camp in mapModel.camps) {
				Camp c = new Camp(camp,mapModel.mapType);
				_placements.Add(c);
			}
			
			foreach (VillageModel v in mapModel.villages) {
				Village p = new Village(v,_map);
				_placements.Add(p);
			}
			
			foreach (CityModel c in mapModel.cities) {
				City p = new City(c,mapModel);
				_placements.Add(p);
			}

			foreach (GateModel g in mapModel.gates) {
				Gate p = new Gate(g,mapModel);
				_placements.Add(p);
			}

			foreach (ItemModel i in mapModel.items) {
				Item p = new Item(i);
				_placements.Add(p);
			}

			foreach (MagicTowerModel m in mapModel.magicTowers) {
				MagicTower p = new MagicTower(m);
				_placements.Add(p);
			}

			foreach (BoatModel b in mapModel.boats) {
				Boat p = new Boat(b,mapModel);
				_placements.Add(p);
			}

			foreach (ScrollModel s in mapModel.scrolls) {
				Scroll p = new Scroll(s);
				_placements.Add(p);
			}

			foreach (FortModel f in mapModel.forts) {
				Fort p = new Fort(f,mapModel);
				_placements.Add(p);
			}

			foreach (TrapModel t in mapModel.traps) {
				Trap p = new Trap(t,mapModel);
				_placements.Add(p);
			}
			
			foreach(ElfGateModel e in mapModel.elfGates){
				ElfGate p = new ElfGate(e,mapModel);
				_placements.Add(p);
			}

			// Chest levels come from chestLvs, the count allowed per level, where index i is level
			// i + 1. lvs lists the levels with counts left. Each chest picks one at random and
			// decrements its count, and a level leaves lvs at zero. Once all are used, the counts
			// are copied again from the model and the list is refilled, so levels repeat in the
			// same proportions. The seeded random makes the result the same for the same seed.
			System.Random random = new System.Random(DataManager.Instance.seed);
			byte[] chestLvs = new byte[mapModel.chestLvs.Length];
			Array.Copy(mapModel.chestLvs,chestLvs,chestLvs.Length);
			List<byte> lvs = new List<byte>(mapModel.chestLvs.Length);
			foreach(ChestModel c in mapModel.chests){
				int count = lvs.Count;
				if(count == 0){
					for (int i = 0; i < chestLvs.Length; i++) {
						byte n = chestLvs[i];
						if(n > 0){
							lvs.Add((byte)(i + 1));
							count++;
						}
					}
					
					if(count == 0){
						Array.Copy(mapModel.chestLvs,chestLvs,chestLvs.Length);
						for (int i = 0; i < chestLvs.Length; i++) {
							byte n = chestLvs[i];
							if(n > 0){
								lvs.Add((byte)(i + 1));
								count++;
							}
						}
					}
				}

				// For example, counts {2,0,1} give lvs [1,3]. Picking index 0 gives level 1 and
				// counts {1,0,1}. After three chests everything is zero and the fourth chest
				// triggers a refill.
				int index = random.Next(0,count);
				byte lv = lvs[index];
				Chest chest = new Chest(c,lv,mapModel);
				_placements.Add(chest);

				chestLvs[lv - 1]--;
				if(chestLvs[lv - 1] == 0) lvs.RemoveAt(index);
			}

			contentSize = MapUtils.GridToPixels((int)mapModel.rows,(int)mapModel.cols);
			_firstRun = true;
		}
		
		public CCNodeRGBA heroSlot { 
			get { return _heroSlot; }
		}
		
		public List<Placement> placements{
			get{ return _placements; }
		}
		
		public override void showView (Rect window)
		{
			// The hero's overlap box, positioned relative to the hero slot each pass.
			Rect inRect = new Rect(-60,-20,120,140);
			int tileRows = (int)_map.model.rows * 4;
			
			bool belowHero = false;
			bool belowMon = false;
			Vector2 screenSize = CCDirector.sharedDirector.winSize;
			foreach (Placement p in _placements) {
				Rect bounds = p.viewBounds;
				bounds.position += p.position;
				//can see
				if(FloatUtils.Big(bounds.xMax,window.xMin) && FloatUtils.Small(bounds.xMin,window.xMax) && FloatUtils.Big(bounds.yMax,window.yMin) && FloatUtils.Small(bounds.yMin,window.yMax)){
					CCNode view = p.takeView(true);
					if(view != null){
						view.position = p.position;
						if(view.parent == null){
							// Depth falls as y rises, in eighths of a tile. For example, with 10
							// rows tileRows is 40, and a placement 1.5 tiles up has st = 12 and z
							// = (40 - 12) * 2 = 56. Placement depths are always even, and only
							// views not yet parented get a depth.
							int st = Mathf.FloorToInt(p.position.y / MapUtils.TileSize.y * 8f);
							int z = (tileRows - st) * 2;
							if(p is Enemy) z += Z_ORDER_MONSTER;
							addChild(view,z);
						}
					}

					// Only the first visible placement whose collider meets the hero box is
					// checked. It decides whether the hero depth is refreshed and whether the
					// enemy offset applies.
					if(!belowHero){
						Rect heroRect = inRect;
						heroRect.position += _heroSlot.position;
						Rect bRect = p.colliderBounds;
						bRect.position += p.position;
						if(ccUtils.RectIntersectsRect(heroRect,bRect)){
							belowHero = true;
							if(p is Enemy){
								belowMon = true;
							}
						}	
					}
				}else{
					CCNode view = p.takeView(false);
					if(view != null){
						// A view outside the window is hidden but kept. A placement without a view
						// is destroyed only beyond two screen sizes from the window.
						if(bounds.xMax < window.xMin || bounds.xMin > window.xMax || bounds.yMax < window.yMin || bounds.yMin > window.yMax){
							p.hideView();
						}
					}else if(bounds.xMax < (window.xMin - screenSize.x * 2f) || bounds.xMin > (window.xMax + screenSize.x * 2f) || 
							 bounds.yMax < (window.yMin - screenSize.y * 2f) || bounds.yMin > (window.yMax + screenSize.y * 2f)){
						p.destroyView();
					}
				}
			}

			if(belowHero || _firstRun){
				int st = Mathf.FloorToInt(_heroSlot.position.y / MapUtils.TileSize.y * 8f);
				// The +1 makes the hero's depth odd, so it never ties with a placement's even
				// depth and sits just in front of placements on the same row.
				int z = (tileRows - st) * 2 + 1;
				if(belowMon){
					z += Z_ORDER_MONSTER;
				}
				if(z != _heroSlot.zOrder) _heroSlot.zOrder = z;
			}
			_firstRun = false;
		}
		
		public Boat getBoat(Vector2 pos){
			// Returns the first boat in list order within 0.8 of a tile width of pos, or null.
			float maxDistance = MapUtils.TileSize.x * 0.8f; 
			foreach (Placement placement in _placements) {
				if(placement is Boat){
					Boat boat = (Boat)placement;
					float distance = Vector2.Distance(boat.position,pos);
					if(FloatUtils.ES(distance,maxDistance)){
						return boat;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Uses the same depth formula as showView, and also records the boat's model in the map
		/// model.
		/// </summary>
		public void addBoat(Boat boat){
			_placements.Add(boat);
			int st = Mathf.FloorToInt(boat.position.y / MapUtils.TileSize.y * 8f);
			int z = (_map.model.rows * 4 - st) * 2;
			addChild(boat.takeView(true),z);
			_map.model.boats.Add(boat.model);
		}
		
		/// <summary>
		/// Undoes addBoat: removes the boat from the list, its view from the scene, and its model
		/// from the map model.
		/// </summary>
		public void removeBoat(Boat boat){
			_placements.Remove(boat);
			CCNode view = boat.takeView(false);
			if(view != null) view.removeFromParent();
			_map.model.boats.Remove(boat.model);
		}
	}
}
