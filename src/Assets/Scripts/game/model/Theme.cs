/*
 * Defines six fixed map themes, each naming a wave effect file and a boat effect file. No static
 * theme passes a boat file, so every boatFlashFile equals its waveFlashFile. GetTheme maps 1 to 5
 * to Forest, Ice, Desert, Sky and Fire, and any other number, including 0 and negatives, gives
 * Cave.
 */
using BBGamelib;

namespace game.model
{
	public class Theme
	{
		private string _name;
		private string _waveFlashFile;
		private string _boatFlashFile;

		public static Theme	Forest		    = new Theme("forest", Flash.WAVE_WATER	);
		public static Theme	Desert		    = new Theme("desert", Flash.WAVE_WATER	);
		public static Theme	Ice			    = new Theme("ice",    Flash.WAVE_WATER	);
		public static Theme	Fire		    = new Theme("fire",   Flash.WAVE_FIRE	);
		public static Theme	Sky			    = new Theme("sky",    "flashs/sfx_sky-swf.bytes");
		public static Theme	Cave		    = new Theme("cave",   Flash.WAVE_CAVE);

		private Theme(string name, string waveFlashFile, string boatFlashFile = null)
		{
			this._name 					= name;
			this._waveFlashFile 		= waveFlashFile;
			this._boatFlashFile 		= boatFlashFile == null ? waveFlashFile : boatFlashFile;
		}

		public string name
		{
			get { return _name; }
		}

		public string waveFlashFile
		{
			get { return _waveFlashFile; }
		}

		public string boatFlashFile
		{
			get { return _boatFlashFile; }
		}

		public static Theme GetTheme(int theme)
		{
			Theme rlt = null;
			switch(theme)
			{
				case 1:
					rlt = Forest;
					break;
				case 2:
					rlt = Ice;
					break;
				case 3:
					rlt = Desert;
					break;
				case 4:
					rlt = Sky;
					break;
				case 5:
					rlt = Fire;
					break;
				default:
					rlt = Cave;
					break;
			}
			return rlt;
		}
	}
}
