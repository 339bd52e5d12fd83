/*
 * Turns taps into hero attacks. It claims every touch at priority 900, one at a time, and calls
 * Hero.attack when a touch ends.
 */
using BBGamelib;

namespace game.battle
{
	public class HeroControl : CCLayer
	{
		public HeroControl(Hero hero)
		{
			_hero = hero;
		}
		
		public override void onEnter ()
		{
			base.onEnter ();
			isTouchEnabled = true;
			touchPriority = 900;
			touchMode = kCCTouchesMode.OneByOne;
		}
		public override bool ccTouchBegan (UITouch touch)
		{
			return true;
		}
		public override void ccTouchMoved (UITouch touch)
		{
		}
		public override void ccTouchEnded (UITouch touch)
		{
			_hero.attack();
		}
		public override void ccTouchCancelled (UITouch touch)
		{
		}
		
		
		
		private Hero _hero;
	};
}
