/*
 * A lazily created singleton that parses the JSON game config from resources. It also loads the
 * player's setting, hero and map saves from the persistent data path, and writes them back. The
 * first Instance access runs the constructor, then loadSetting, then loadHero. A missing hero save
 * marks a first run, draws a new seed and zeroes the static skill levels. A present save restores
 * the seed and the hero. reset deletes the hero and known map saves and loads a fresh hero.
 */
using System;
using UnityEngine;
using SimpleJSON;
using BBGamelib;

namespace game.model
{	
	public class DataManager
	{
		bool _isFirstRun;
		
		Setting _setting;
		HeroModel _hero;

		JSONNode _asset;
		JSONNode _monstersAsset;
		
		int _seed;
		
		static DataManager _Instance;
		
		public DataManager ()
		{
			var str = FileUtils.ReadTextFileFromResources("config/config.txt");
			NSUtils.Assert(str != null, "AssetManager: can't find config.txt.");
			_asset = JSON.Parse(str);
			
			_monstersAsset = _asset["monsters"];
			foreach (var key in _monstersAsset.Keys)
			{
				var node = _monstersAsset[key];
				// Stores each monster's key in its own node, so entries fetched by position still
				// carry their type id.
				node["type"] = key;
			}
		}
		
		#region Properties
		
		public bool isFirstRun
		{
			get { return _isFirstRun; }
			set { _isFirstRun = value;}
		}
		
		public Setting setting
		{
			get { return _setting; }
		}
		
		public HeroModel hero
		{
			get { return _hero; }
		}
		
		public JSONNode asset
		{
			get { return _asset; }
		}
		
		public JSONNode monstersAsset
		{
			get { return _monstersAsset; }
		}
		
		public int seed
		{
			get { return _seed; }
		}
		
		#endregion
		
		public static DataManager Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new DataManager();
					
					_Instance.loadSetting();
					_Instance.loadHero();
				}
				
				return _Instance;
			}
		}
		
		#region Internal
		
		void loadSetting()
		{
			_setting = new Setting();

			var text = readTextFromPersistentDataPath("setting.txt");
			// Without a save file, the default Setting values stay.
			if (text != null)
			{
				var json = JSON.Parse(text);
				_setting.loadSave(json);
			}
		}
		
		void loadHero()
		{
			_hero = new HeroModel();

			var text = readTextFromPersistentDataPath("hero.txt");
			if (text != null)
			{
				_isFirstRun = false;
				
				var json = JSON.Parse(text);
				_seed = json["seed"].AsInt;
				_hero.loadSave(json);
			}
			else
			{
				_isFirstRun = true;
				
				// The integer Range excludes its maximum, so the seed falls in 0..2047.
				_seed = UnityEngine.Random.Range(0, 2048);
				_hero.resetArmy();
				
				// These static skill levels are shared game-wide and zeroed only on a first run or
				// a reset.
				Skill.ATTACK_LV.level = 0;
				Skill.DEFENSE_LV.level = 0;
				Skill.SPELL_POWER_LV.level = 0;
				Skill.MANA_LV.level = 0;
				
				Skill.TACTIC_LV.level = 0;
				Skill.SALARY_LV.level = 0;
				Skill.DIPLOMACY_LV.level = 0;
			}
			
		}
		
		public MapModel loadMap(string mapfile, int stage, Theme theme = null)
		{
			var root = _asset["stages"];
			// Stage entries are keyed by the number as text, so stage 3 looks up "3".
			var stageNode = root[stage.ToString()];
			
			// The map file and theme fall back to the stage's config entry when not given.
			if (mapfile == null)
			{
				mapfile = stageNode["map"];
			}
			
			if (theme == null)
			{
				theme = Theme.GetTheme(stageNode["theme"].AsInt);
			}
			
			JSONNode json = null;

			// A missing save file passes a null json to MapModel.
			var text = readTextFromPersistentDataPath(mapfile + ".txt");
			if (text != null)
			{
				json = JSON.Parse(text);
			}

			var model = new MapModel(mapfile, theme, json);
			
			return model;
		}
		
		public void saveMap(MapModel map)
		{
			var node = map.toSave();

			string text = node.ToString();

			writeTextToPersistentDataPath(string.Format("{0}.txt", map.file), text);
		}
		
		public void saveHero(HeroModel hero = null)
		{
			if (hero == null) hero = _hero;
			
			var node = hero.toSave();
			// The seed is saved alongside the hero so loadHero can restore it.
			node["seed"] = new JSONData(_seed);
			
			string text = node.ToString();
			
			writeTextToPersistentDataPath("hero.txt", text);
		}
		
		public void saveSetting()
		{
			var node = _setting.toSave();
			string text = node.ToString();
			
			writeTextToPersistentDataPath("setting.txt", text);
		}
		
		void writeTextToPersistentDataPath(string file, string text)
		{
			file = Application.persistentDataPath + "/" + file;

			FileUtils.WriteToFile(file, text);
		}
		
		string readTextFromPersistentDataPath(string file)
		{
			file = Application.persistentDataPath + "/" + file;

			var text = FileUtils.ReadTextFileFromExternal(file);
			
			return text;
		}
		
		#endregion
		
		public void reset()
		{
			_hero = null;
			
			removeTextFromPersistentDataPath("hero.txt");
			clearMaps();
			
			loadHero();
		}
		
		public void clearMaps()
		{
			// Only these map file names are deleted. Any other saved map file stays on disk.
			string[] files = new string[] {
				"010", "020", "030", "040", "050",
				"011", "012", 
				"031", "032", "033", "034",
				"041",
				"101", "102", "103", "104", "105",
			};
			
			foreach (var file in files)
			{
				removeTextFromPersistentDataPath(file + ".txt");
			}			
		}
		
		void removeTextFromPersistentDataPath(string file)
		{
			file = Application.persistentDataPath + "/" + file;
			
			FileUtils.DeleteFile(file);
		}
	}
}
