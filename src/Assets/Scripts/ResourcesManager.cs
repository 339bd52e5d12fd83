using BBGamelib;
using game.model;

public static class ResourcesManager {
	private const string MAP_IMAGE = "images/map";
	// the frames the battle draws besides the theme's ground ("hp-banner.png", "battle-fight.png")
	private const string BATTLE_IMAGE = "images/battle";

	private static readonly string[] MAP_FLASHS = { Flash.BUILDING, Flash.ITEMS, Flash.UI_MAIN };
	private static readonly string[] BATTLE_FLASHS = { Flash.BATTLE, Flash.SPELLS, Flash.UI_BATTLE, Flash.UI_SAMPLE };

	/// <summary>
	/// A theme's ground sheet is "images/" followed by the theme's name.
	/// </summary>
	static string themeImage(Theme theme) {
		return "images/" + theme.name;
	}

	static void addImage(string file) {
		CCSpriteFrameCache.sharedSpriteFrameCache.addSpriteFramesWithFile(file);
	}

	static void removeImage(string file) {
		CCSpriteFrameCache.sharedSpriteFrameCache.removeSpriteFramesFromFile(file);
	}

	static void loadFlashs(params string[] files) {
		foreach (string file in files) {
			Flash.PreLoadFlash(file);
		}
	}

	static void removeFlashs(params string[] files) {
		foreach (string file in files) {
			Flash.RemoveFlashCache(file);
		}
	}

	/// <summary>
	/// When the wave and boat fields name the same file, it is removed only once.
	/// </summary>
	static void removeThemeFlashs(Theme theme) {
		removeFlashs(theme.waveFlashFile);
		if (theme.boatFlashFile != theme.waveFlashFile) {
			removeFlashs(theme.boatFlashFile);
		}
	}

	// the map: its sheet, the theme's ground, the placements, the HUD, the monsters and the theme's waves
	public static void LoadMapResources(Theme theme) {
		addImage(MAP_IMAGE);
		addImage(themeImage(theme));
		loadFlashs(MAP_FLASHS);
		// The monsters are loaded on the map as well, and the battle keeps them.
		loadFlashs(Flash.MONSTERS, theme.waveFlashFile, theme.boatFlashFile);
	}

	// the battle keeps the theme's ground and the monsters
	public static void UnloadMapResourcesToBattle() {
		removeImage(MAP_IMAGE);
		removeFlashs(MAP_FLASHS);
	}

	// the theme's ground stays for the city's mini-game
	public static void UnloadMapResourcesToCity(Theme theme) {
		removeImage(MAP_IMAGE);
		removeFlashs(MAP_FLASHS);
		removeFlashs(Flash.MONSTERS);
		removeThemeFlashs(theme);
	}

	/// <summary>
	/// Drops everything LoadMapResources loaded.
	/// </summary>
	public static void UnloadMapResourcesToHome(Theme theme) {
		removeImage(MAP_IMAGE);
		removeImage(themeImage(theme));
		removeFlashs(MAP_FLASHS);
		removeFlashs(Flash.MONSTERS);
		removeThemeFlashs(theme);
	}

	// the next map may have another theme; what all maps share stays
	public static void UnloadMapResourcesToPortal(Theme theme) {
		// MAP_IMAGE, MAP_FLASHS and the monsters stay loaded.
		removeImage(themeImage(theme));
		removeThemeFlashs(theme);
	}

	// the minimap draws its sea with the theme's tiles
	public static void UnloadMapResourcesToMinimap() {
		// The theme's image and its wave and boat flashes stay loaded.
		removeImage(MAP_IMAGE);
		removeFlashs(MAP_FLASHS);
		removeFlashs(Flash.MONSTERS);
	}

	public static void LoadBattleResources() {
		addImage(BATTLE_IMAGE);
		loadFlashs(BATTLE_FLASHS);
		loadFlashs(Flash.MONSTERS);
	}

	/// <summary>
	/// Adds ATTCITY on top of LoadBattleResources. UnloadBattleResourcesFromCityWar is its pair.
	/// </summary>
	public static void LoadBattleResourcesToCityWar() {
		loadFlashs(Flash.ATTCITY);
	}

	public static void LoadBattleResourcesToSeaWar() {
		loadFlashs(Flash.SEAWAR);
	}

	// the sea war has no unload of its own, so its flash goes here
	public static void UnloadBattleResources() {
		removeImage(BATTLE_IMAGE);
		removeFlashs(BATTLE_FLASHS);
		removeFlashs(Flash.MONSTERS, Flash.SEAWAR);
	}

	public static void UnloadBattleResourcesFromCityWar() {
		removeFlashs(Flash.ATTCITY);
	}

	// after the last boss the game goes to the story and home, not back to the map
	public static void UnloadBattleResourcesFromBossWar(Theme theme) {
		// Also drops the theme's ground and flashes, which were kept from the map through the
		// battle.
		removeImage(themeImage(theme));
		removeThemeFlashs(theme);
	}
}
