/*
 * Names the flash asset files the game loads and wraps BBFlashFactory calls. GetMovie loads a file
 * and creates a movie of the given class, and PreLoadFlash issues the same load ahead of time.
 * RemoveFlashCache passes the file name to BBFlashFactory.RemoveCacheData.
 */
using UnityEngine;
using BBGamelib;

public class Flash
{
	/// <summary>
	/// Asset paths under flashs/, each ending in -swf.bytes; pass them as the file name arguments
	/// below.
	/// </summary>
	public const string BUILDING = "flashs/building-swf.bytes";
	public const string MONSTERS = "flashs/monsters-swf.bytes";
	public const string ITEMS = "flashs/items-swf.bytes";
	
	public const string UI_MAIN = "flashs/UI_MAIN-swf.bytes";
	public const string UI_BLUE = "flashs/ui_blue-swf.bytes";
	public const string UI_ENTITY = "flashs/ui_entity-swf.bytes";
	public const string UI_SPELLS_BOOK = "flashs/ui_magic_book-swf.bytes";
	public const string UI_BATTLE = "flashs/ui_war-swf.bytes";
	public const string UI_SAMPLE = "flashs/ui_sample-swf.bytes";

	public const string SPELLS = "flashs/sfx_spell-swf.bytes";
	public const string BATTLE = "flashs/sfx_battle-swf.bytes";
	
	public const string WAVE_CAVE = "flashs/sfx_cave-swf.bytes";
	public const string WAVE_WATER = "flashs/sfx_water-swf.bytes";
	public const string WAVE_FIRE = "flashs/sfx_fire-swf.bytes";
	public const string WAVE_DESERT = "flashs/sfx_desert-swf.bytes";
	public const string SEAWAR = "flashs/ui_seawar-swf.bytes";

	public const string ATTCITY="flashs/ui_attcity-swf.bytes";
	public const string TOWN_AND_CITY = "flashs/ui_town_and_city-swf.bytes";
    
    public static void PreLoadFlash(string file)
    {
        BBFlashFactory.LoadFlash(file, true);
    }
    
	public static BBFlashMovie GetMovie(string fileName, string className)
	{
		return BBFlashFactory.LoadFlash(fileName, true).createMovie(className);
	}
    
    public static void RemoveFlashCache(string fileName)
    {
        BBFlashFactory.RemoveCacheData(fileName);
    }
}
