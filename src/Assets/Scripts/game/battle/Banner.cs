using BBGamelib;
using game.model;

namespace game.battle
{
	public static class Banner
	{
		// the trees come from the theme's sprite sheet that the battle has loaded, as in the battle BlockLayer
		public static CCNode BottomBanner(Theme theme)
		{
			// Every call builds a new BlocksBanner, which the caller places.
			return new BlocksBanner();
		}
	}
}
