/*
 * Builds the runtime state of one map from its Tiled TMX text asset and, when present, from that
 * map's save node. The constructor derives a terrain flag grid from two tile layers. It turns each
 * object of an object group into a typed placement model chosen by image file name, loads boats
 * only from the save, reads chest levels from a map property and restores a coarse visited-tile
 * grid. Accessors hand out the live lists and arrays, so changes made through them are what toSave
 * later writes. toSave produces one JSON object keyed by category, with placement models keyed by
 * saveId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BBGamelib;
using SimpleJSON;
using UnityEngine;

namespace game.model
{
    // ------------------------------------------------------------------------
    public class MapModel
    {
        /// <summary>
        /// Side length, in tiles, of one visited-tile cell: a 5 by 5 block of map tiles shares one
        /// byte in visitedTileTags.
        /// </summary>
        public const int MINI_MAP_TILE_SCALE = 5;
        /// <summary>
        /// Numbers match the integer stored in the TMX mapType property; a map without that
        /// property is treated as ground.
        /// </summary>
        public enum kType { any = 0, ground = 1, underground = 2 };
        // ------------------------------------------------------------------------
        public MapModel(string mapfile, Theme theme, JSONNode mapSave)
        {
            _file = mapfile;
            // The short name is kept in _file before the parameter becomes the asset path, so "a"
            // is stored as the file name but loaded from "maps/a-tmx.txt".
            mapfile = "maps/" + mapfile + "-tmx.txt";
            CCTMXMap maprecord = null;
            try
            {
                maprecord = CCTMXParser.Parse(mapfile, null);
            }
            catch (Exception e)
            {
                throw e;
            }
            // Row and column counts are stored as bytes, so they hold values from 0 to 255.
            this._rows = (byte)maprecord.rows;
            this._cols = (byte)maprecord.cols;

            _mapType = kType.ground;
            string mapType = maprecord.getProperty("mapType");
            if(mapType != null)
            {
                // The property must be an integer, since int.Parse throws on anything else, and
                // the number is cast to kType as is.
                _mapType = (kType)int.Parse(mapType);
            }
            // Underground maps always use the cave theme, whatever theme is passed in.
            if(_mapType == kType.underground)
            {
                _theme = Theme.Cave;
            } 
            else
            {
                _theme = theme;
            }
            
            
            this._enemies = new List<EnemyModel>();
            this._camps = new List<CampModel>();
            this._villages = new List<VillageModel>();
            this._cities = new List<CityModel>();
            this._chests = new List<ChestModel>();
            this._gates = new List<GateModel>();
            _items = new List<ItemModel>();
            _magicTowers = new List<MagicTowerModel>();
            _scrolls = new List<ScrollModel>();
            _forts = new List<FortModel>();
            _traps = new List<TrapModel>();
            _elfGates = new List<ElfGateModel>();
            

            _terrianFlags = new byte[this._rows][];
            CCTMXTile[][] t1 = maprecord.getTiledLayer("g1").tiles;
            CCTMXTile[][] t2 = maprecord.getTiledLayer("g2").tiles;
            for (int r = this._rows - 1; r >= 0; --r)
            {
                // Terrain rows count from the bottom while TMX tile rows count from the top, and
                // tr1 maps one to the other: with 10 rows, r = 9 reads tile row 0.
                int tr1 = this._rows - r - 1;
                this._terrianFlags[r] = new byte[this._cols];
                for (int col = this._cols - 1; col >= 0; --col)
                {
                    CCTMXTile tile2 = t2[tr1][col];
                    CCTMXTile tile1 = t1[tr1][col];
                    // Layer g2 takes precedence: a cell is 2 when g2 has a tile there, 1 when only
                    // g1 has one, and 0 when neither does.
                    if(tile2 != null)
                    {
                        _terrianFlags[r][col] = 2;
                    } 
                    else if(tile1 != null)
                    {
                        _terrianFlags[r][col] = 1;
                    }
                    else
                    {
                        _terrianFlags[r][col] = 0;
                    }
                }
            }
            // Objects in group g3 are sorted into placement models by image file name; the first
            // matching branch wins and an object matching none is ignored.
            CCTMXObjectGroup group = maprecord.getObjectGroup("g3");
            foreach (CCTMXTile tile in group.objects)
            {
                // Object rows are flipped the same way as terrain rows, so point uses the
                // bottom-up row numbering of terrianFlags.
                Grid point = new Grid(rows - tile.row - 1, tile.col);
                if (tile != null)
                {
                    if (tile.file == "small-201.png")
                    {
                        // The hero start is stored in pixels; if several objects use this image,
                        // the last one read wins.
                        this._heroPoint = MapUtils.GridToPixels(point);
                    }
                    else if (tile.file == "big-111.png")
                    {
                        // Most models are given the whole map record, the object and mapSave,
                        // which is null for a map without a save.
                        VillageModel villageModel = new VillageModel(maprecord, tile, mapSave);
                        this._villages.Add(villageModel);
                    }
                   
                    else if (tile.file == "small-202.png" || tile.file =="small-203.png")
                    {
                        CityModel cityModel = new CityModel(maprecord, tile, mapSave);

                        _cities.Add(cityModel);
                    }
                    #region CAMPS
                    else if (tile.file.StartsWith("big-0"))
                    {
                        CampModel campModel = new CampModel(maprecord, tile, mapSave);
                        this._camps.Add(campModel);
                    }
                    #endregion
                    #region ENEMIES
                    else if (tile.file.StartsWith("small-1"))
                    {
                        EnemyModel enemyModel = new EnemyModel(maprecord, tile, mapSave);
                        this._enemies.Add(enemyModel);
                    }
                    #endregion
                    else if (tile.file == "small-206.png")
                    {
                        ChestModel chestModel = new ChestModel(maprecord, tile, mapSave);
                        _chests.Add(chestModel);
                    }
                    else if (tile.file == "small-204.png")
                    {
                        // Gates are built from the map record and object alone, with no save
                        // state.
                        GateModel gateModel = new GateModel(maprecord, tile);
                        _gates.Add(gateModel);
                    }
                  
                    else if (tile.file == "small-208.png")
                    {
                        ItemModel itemModel = new ItemModel(maprecord, tile, mapSave);
                        _items.Add(itemModel);
                    }
                    else if (tile.file == "big-112.png")
                    {
                        MagicTowerModel towerModel = new MagicTowerModel(maprecord, tile, mapSave);
                        _magicTowers.Add(towerModel);
                    }
                    else if(tile.file == "small-207.png")
                    {
                        ScrollModel scrollModel = new ScrollModel(maprecord, tile, mapSave);
                        _scrolls.Add(scrollModel);
                    }
                    else if(tile.file == "big-113.png")
                    {
                        FortModel fortModel = new FortModel(maprecord, tile, mapSave);
                        _forts.Add(fortModel);
                    }
                    else if(tile.file == "small-205.png")
                    {
                        TrapModel trapModel = new TrapModel(maprecord, tile, mapSave);
                        _traps.Add(trapModel);
                    }
                    else if (tile.file == "small-209.png")
                    {
                        ElfGateModel gateModel = new ElfGateModel(maprecord, tile, mapSave);
                        _elfGates.Add(gateModel);
                    }
                }
            }

            // Boats come only from the save, never from the map file, so a map loaded without a
            // save has none; each child of the saved boats node becomes one BoatModel.
            _boats = new List<BoatModel>(8);
            // load boats
            if(mapSave != null)
            {
                JSONNode boatsSave = mapSave["boats"];
                if(boatsSave != null)
                {
                    foreach (JSONNode boatSave in boatsSave.Children)
                    {
                        BoatModel boat = new BoatModel(boatSave);
                        _boats.Add(boat);
                    }
                }
                
            }

            //LEVS

            this._chestLvs = new byte[10];
            // chestLVs is a comma-separated list of roll=value pairs with 1-based rolls. For
            // example, "1=3,4=6" sets _chestLvs[0] to 3 and _chestLvs[3] to 6 and leaves the other
            // entries 0. Each roll must be 1 to 10 and both parts must parse as bytes, or the
            // constructor throws.
            string lv = maprecord.getProperty("chestLVs");
            if (lv != null)
            {
                foreach (string tag in lv.Split(','))
                {
                    string[] parts = tag.Split('=');
                    byte roll = byte.Parse(parts[0]);
                    byte v = byte.Parse(parts[1]);
                    this._chestLvs[roll - 1] = v;
                }
            }

            // One byte per block of MINI_MAP_TILE_SCALE tiles in each direction, rounded up: 23
            // rows by 12 cols gives 5 by 3 cells.
            this._visitedTileTags = new byte[Mathf.CeilToInt(1.0f * _rows / MapModel.MINI_MAP_TILE_SCALE)][];
            for (int i = 0; i < _visitedTileTags.Length; i++)
            {
                _visitedTileTags[i] = new byte[Mathf.CeilToInt(1.0f * _cols / MapModel.MINI_MAP_TILE_SCALE)];
            }
            if(mapSave != null)
            {
                // The save holds the grid as one comma-separated string in row-major order, so
                // cell [i][j] is entry i * width + j; with width 3, cell [2][1] is entry 7. The
                // string must have at least as many entries as there are cells, and the empty
                // entry after toSave's final comma is never read.
                string visitedSave = mapSave["visitedTileTags"];
                if(!string.IsNullOrEmpty(visitedSave))
                {
                    string[] tags = visitedSave.Split(',');

                    for (int i = 0; i < _visitedTileTags.Length; i++)
                    {
                        for (int j = 0; j < _visitedTileTags[i].Length; j++)
                        {
                            string tag = tags[i * _visitedTileTags[0].Length + j];
                            try
                            {
                                // An entry that does not parse as a byte is logged and stored as 0
                                // instead of stopping the load.
                                _visitedTileTags[i][j] = byte.Parse(tag);
                            }
                            catch(Exception e)
                            {
                                _visitedTileTags[i][j] = 0;
                                CCDebug.Error("Error={0}", e);
                            }
                        }
                    }

                }
            }

        }



        // ------------------------------------------------------------------------
        public string file
        {
            get { return this._file; }
        }

        // ------------------------------------------------------------------------
        public byte rows
        {
            get { return this._rows; }
        }
        // ------------------------------------------------------------------------
        public byte cols
        {
            get { return this._cols; }
        }

        // ------------------------------------------------------------------------
        public byte[][] terrianFlags
        {
            // Accessors return the model's own arrays and lists, not copies, so writing to them
            // changes the map state and what toSave records.
            get { return this._terrianFlags; }
        }

        public kType mapType
        {
            get { return _mapType; }
        }

        // ------------------------------------------------------------------------
        public Theme theme
        {
            get {
                return this._theme;
            }
        }

        // ------------------------------------------------------------------------
        public List<EnemyModel> enemies
        {
            get {
                return this._enemies;
            }
        }


        // ------------------------------------------------------------------------
        public List<CampModel> camps
        {
            get {
                return this._camps;
            }
        }

        // ------------------------------------------------------------------------
        public List<VillageModel> villages {
            get {
                return this._villages;
            }
        }


        // ------------------------------------------------------------------------
        public List<CityModel> cities {
            get {
                return this._cities;
            }
        }


        // ------------------------------------------------------------------------
        public List<BoatModel> boats {
             get {
                 return this._boats;
             }
         }


        // ------------------------------------------------------------------------
        public List<ChestModel> chests {
            get {
                return this._chests;
            }
        }


        // ------------------------------------------------------------------------
        public List<GateModel> gates {
            get {
                return this._gates;
            }
        }

        public List<ItemModel> items
        {
            get {
                return this._items;
            }
        }

        public List<MagicTowerModel> magicTowers
        {
            get { 
                return this._magicTowers;
           }
        }

        public List<ScrollModel> scrolls
        {
            get
            {
                return this._scrolls;
            }
        }

        public List<FortModel> forts
        {
            get {
                return this._forts;
            }
        }

        public List<TrapModel> traps
        {
            get {
                return this._traps;
            }
        }

        public List<ElfGateModel> elfGates
        {
            get {
                return this._elfGates;
            }
        }
       
        

        // ------------------------------------------------------------------------
        public Vector2 heroPoint {
            // Pixel position taken from the hero start object; it stays the zero vector if the map
            // has none.
            get {
                return this._heroPoint;
            }
        }

        // ------------------------------------------------------------------------
        public byte[] chestLvs {
            // Index n holds the level for roll n + 1, and rolls not listed in chestLVs stay 0.
            get {
                return this._chestLvs;
            }
        }

        /// <summary>
        /// This is the grid toSave serialises; its size is fixed at construction from rows, cols
        /// and MINI_MAP_TILE_SCALE.
        /// </summary>
        public byte[][] visitedTileTags
        {
            get { 
                return this._visitedTileTags; 
            }
        }

        // ------------------------------------------------------------------------
        public JSONNode toSave() {
               
            // Boats and visitedTileTags are the keys the constructor reads back itself; the
            // category objects go into the mapSave that the constructor passes to the placement
            // models.
            JSONClass dictData = new JSONClass();
			JSONNode villagesSave = modelsToJSON<VillageModel>(_villages);
			dictData.Add("villages", villagesSave);

			JSONNode citiesSave = modelsToJSON<CityModel>(_cities);
			dictData.Add("cities", citiesSave);

			JSONNode campsSave = modelsToJSON<CampModel>(_camps);
			dictData.Add("camps", campsSave);

			JSONNode enemiesSave = modelsToJSON<EnemyModel>(_enemies);
			dictData.Add("enemies", enemiesSave);

			JSONNode chestsSave = modelsToJSON<ChestModel>(_chests);
			dictData.Add("chests", chestsSave);


            JSONNode gatesSave = modelsToJSON<GateModel>(_gates);
            dictData.Add("gates", gatesSave);

            JSONNode itemsSave = modelsToJSON<ItemModel>(_items);
            dictData.Add("items", itemsSave);

            JSONNode magicTowersSave = modelsToJSON<MagicTowerModel>(_magicTowers);
            dictData.Add("magicTowers", magicTowersSave);

            JSONNode trapsSave = modelsToJSON<TrapModel>(_traps);
            dictData.Add("traps", trapsSave);

            JSONNode elfGatesSave = modelsToJSON<ElfGateModel>(_elfGates);
            dictData.Add("elfGates", elfGatesSave);

            JSONNode scrollsSave = modelsToJSON<ScrollModel>(_scrolls); 
            dictData.Add("scrolls", scrollsSave);



			JSONArray boatsSave = new JSONArray();
			// A boat whose toSave returns null is left out of the array.
			foreach (BoatModel boat in _boats)
			{
				JSONNode save = boat.toSave();
				if(save != null)
				{
					boatsSave.Add(save);
				}
			}
			dictData.Add("boats",boatsSave);





            // A comma follows every cell, including the last, so a 2 by 2 grid of zeros is written
            // as "0,0,0,0,".
            StringBuilder tileTagsStr = new StringBuilder();
            for (int i = 0; i < _visitedTileTags.Length; i++)
            {
                for (int j = 0; j < _visitedTileTags[i].Length; j++)
                {
                    tileTagsStr.Append(_visitedTileTags[i][j]);
                    tileTagsStr.Append(",");

                }
            }
            dictData.Add("visitedTileTags", new JSONData(tileTagsStr.ToString()));
            return dictData;
        }

        /// <summary>
        /// Models with no saveId are skipped, as are those whose toSave returns null. When two
        /// models share a saveId, the later one's data replaces the earlier entry, and an empty
        /// list gives an empty object.
        /// </summary>
        JSONNode modelsToJSON<T>(List<T> models) where T : PlacementModel
        {
            JSONClass dict = new JSONClass();
            foreach (T model in models)
            {
                if(model.saveId == null)
                {
                    continue;
                }
                JSONNode save = model.toSave();
                if (save != null)
                {
                    dict[model.saveId] = save;
                }
            }
            return dict;
        }

        // ------------------------------------------------------------------------
        private string _file;
        private byte _rows, _cols;
        private byte[][] _terrianFlags; //the first field indicate the tile is wall or the second field indicate the space filled with.

        private kType _mapType;

        private Theme _theme;
        private List<EnemyModel> _enemies;
        private List<CampModel> _camps;
        private List<VillageModel> _villages;
        private List<CityModel> _cities;
        private List<BoatModel> _boats;
        private List<ChestModel> _chests;

        private List<GateModel> _gates;

        private List<ItemModel> _items;
        private List<MagicTowerModel> _magicTowers;
        private List<ScrollModel> _scrolls;
        private List<FortModel> _forts;
        private List<TrapModel> _traps;
        private List<ElfGateModel> _elfGates;

        private Vector2 _heroPoint;
        private byte[] _chestLvs;
        private byte[][] _visitedTileTags;

        // ------------------------------------------------------------------------
    } // end of class MapModel
} // end of namespace game.model
