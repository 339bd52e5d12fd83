/*
 * Scene node bound to one hero: when it leaves the scene it may post MapMain.EVENT_TURN_ON, then
 * resets the hero's visiting status to NoVisiting, calls wait on the hero and finishes with the
 * base exit.
 */
using BBGamelib;

namespace game.map
{
    // ------------------------------------------------------------------------
    public class HeroVisitingDialog : CCNode 	
    {
        // ------------------------------------------------------------------------
        public HeroVisitingDialog(HeroLogic hero, bool hasTurnOnEvent = false) 
        {
            _hero = hero;
            _hasTurnOnEvent = hasTurnOnEvent;
        }

        // ------------------------------------------------------------------------
        public override void onExit() 
        {
            if(_hasTurnOnEvent)
            {
                // Only a dialog built with hasTurnOnEvent set posts this, and it sends the dialog
                // itself as the notification's object.
                NSNotificationCenter.defaultCenter.postNotification(MapMain.EVENT_TURN_ON, this);
            }
            _hero.visitingStatus = HeroLogic.kVisitingStatus.NoVisiting;
            _hero.wait();
            base.onExit();
        }
        // ------------------------------------------------------------------------
        private HeroLogic _hero;
        private bool _hasTurnOnEvent;
    } // end of class HeroVisitingDialog
} // end of namespace game.map
