/*
 * Builds a city from a map tile's properties: level, allowed monsters, boss, monster level cap and
 * boat price, plus whether it starts enemy-held. When the tile has an id property, it replaces the
 * row-col save id, and mapSave["cities"] under that key restores the enemy and diamond flags.
 * toSave returns null while an enemy holds the city, so a record is written only after the city
 * has been cleared.
 */
using UnityEngine;
using System;
using SimpleJSON;
using BBGamelib;

namespace game.model
{
    public class CityModel : PlacementModel
    {
        private byte _level;
        public int level
        {
            get { return _level; }
            set { _level = (byte)value; }
        }

        private string[] _monsterIds;
        public string[] mosnterIds
        {
            get { return _monsterIds; }
        }

        private bool _hasTip;

        private bool _isFriendCity;
        public bool isFriendCity
        {
            get { return _isFriendCity; }
        }

        private string _bossId;
        public string bossId
        {
            get { return _bossId; }
        }

        private int _maxMonLevel;
        public int maxMonLevel
        {
            get { return _maxMonLevel; }
        }

        private bool _hasEnemy;
        public bool hasEnemy
        {
            get { return _hasEnemy; }
            set { _hasEnemy = value; }
        }

        private int _boatPrice;
        public int boatPrice
        {
            get { return _boatPrice; }
        }

        private bool _diamondFetched;
        public bool diamondFetched
        {
            get { return _diamondFetched; }
            set { _diamondFetched = value; }
        }

        public CityModel(CCTMXMap map, CCTMXTile tile, JSONNode mapSave)
            : base(map, tile)
        {
            // When the tile has an id property, it becomes the save key in place of the row-col
            // string set by the base constructor.
            string id = tile.getProperty("id");
            if (!string.IsNullOrEmpty(id))
                _saveId = id;

            _level = 0;

            string lv = tile.getProperty("lv");
            // The level is the lv property plus nine per hero revolution, so lv 4 at revolution 1
            // gives 13. Without lv the level stays 0.
            if (!string.IsNullOrEmpty(lv))
                _level = (byte)(byte.Parse(lv) + DataManager.Instance.hero.revolution * 9);

            _monsterIds = null;
            string monStr = tile.getProperty("monIDs");
            if (!string.IsNullOrEmpty(monStr))
                _monsterIds = monStr.Split(',');

            _bossId = tile.getProperty("boss");

            // When monLevel is missing, the cap is int.MaxValue, so every int level is at or below
            // it.
            string maxMonLevel = tile.getProperty("monLevel");
            if(!string.IsNullOrEmpty(maxMonLevel))
                _maxMonLevel = int.Parse(maxMonLevel);
            else
                _maxMonLevel = int.MaxValue;

            // Only the image small-203.png makes a city enemy-held and not friendly. isFriendCity
            // is set only here, because it has no setter and the save does not restore it.
            if (tile.file == "small-203.png")
            {
                _hasEnemy = true;
                _isFriendCity = false;
            }
            else
            {
                _hasEnemy = false;
                _isFriendCity = true;
            }

            _boatPrice = 500;
            var boatStr = tile.getProperty("boat");
            if (!string.IsNullOrEmpty(boatStr))
                _boatPrice = int.Parse(boatStr);

            _diamondFetched = false;
            
            if (mapSave != null)
            {
                var cities = mapSave["cities"];
                var city = cities[_saveId];
                if (city != null)
                {
                    _hasEnemy = city["hasEnemy"].AsBool;
                    _diamondFetched = city["diamondFetched"].AsBool;
                }
            }
        }

        public override JSONNode toSave()
        {
            if (_hasEnemy)
                return null;

            var save = new JSONClass();
            save["hasEnemy"] = new JSONData(_hasEnemy);
            save["diamondFetched"] = new JSONData(_diamondFetched);
            return save;
        }
    }
}
