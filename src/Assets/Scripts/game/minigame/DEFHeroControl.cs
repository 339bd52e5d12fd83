/*
 * Turns touches into hero commands: swipes up or down change line, a short tap attacks, and
 * holding in place charges a shot that fires on release or on a later swipe. Its update runs two
 * timers: 0.2 s of holding while the hero waits starts the charge, and 0.4 s in the prepared state
 * completes it. Every touch end resets both timers and clears the hero's readiness.
 */
using BBGamelib;

namespace game.minigame
{
    public class DEFHeroControl : SwipeLayer
    {
        /// <summary>
        /// Hold time before the charge starts, counted only while the hero is in wait; checked with
        /// FloatUtils.EB.
        /// </summary>
        private const float SAVEING_ATK_TRIGGER_TIME = 0.2f;
        private const float SAVEING_ATK_PREPARE_TIME = 0.4f;

        private DEFHero _hero;
        
        private bool _isSaveingAtkTriggerElapsedStart;
        private float _saveingAtkTriggerElapsed;
        private float _saveingAtkPrepareElapsed;
        
        public DEFHeroControl (DEFHero hero)
        {
            _hero = hero;
            
            _saveingAtkTriggerElapsed = 0;
            _saveingAtkPrepareElapsed = 0;
            
            touchPriority = 799;
            
            scheduleUpdateWithPriority(0);
        }

        public override void handleSwipe(SwipeDirection direction)
        {
            // Swipes are ignored during a move, so a line change always finishes its tween first.
            if (_hero.isMoving) {
                return;
            }
            
            if (direction == SwipeDirection.Up) {
                _hero.moveUp();
            } else if (direction == SwipeDirection.Down) {
                _hero.moveDown();
            }
        }

        public override bool ccTouchBegan (UITouch touch)
        {
            _isSaveingAtkTriggerElapsedStart = true;
            return base.ccTouchBegan(touch);
        }
        
        public override void ccTouchMoved (UITouch touch)
        {
            base.ccTouchMoved(touch);
            
            // Starting a swipe cancels a pending charge; if a charge is already ready, the swipe
            // releases it.
            if (_swiping) {
                
                if (_isSaveingAtkTriggerElapsedStart) {
                    _isSaveingAtkTriggerElapsedStart = false;
                }
                
                if (_hero.canSavingAttack) {
                    _hero.savingAttack();
                }
            }
        }

        /// <summary>
        /// The order matters: a ready charge fires, a charge still building is cut short, and only
        /// a touch that was neither charging nor swiped counts as a tap attack.
        /// </summary>
        public override void ccTouchEnded (UITouch touch)
        {
            if (_hero.canSavingAttack) {
                _hero.savingAttack();
            } else if (_hero.isSavingAttackPreparing || 
                       _hero.isSavingAttackPrepared) {
                _hero.unfinishedSaveingAttack();
            } else if (! _swiped) {
                _hero.attack();
            }
            
            _isSaveingAtkTriggerElapsedStart = false;
            _hero.canSavingAttack = false;
            _saveingAtkTriggerElapsed = 0;
            _saveingAtkPrepareElapsed = 0;
            
            base.ccTouchEnded(touch);
        }

        public override void update (float dt)
        {
            if (_isSaveingAtkTriggerElapsedStart &&
                _hero.mcStatus == DEFHero.MovieStatus.wait) {
                _saveingAtkTriggerElapsed += dt;
                if (FloatUtils.EB(_saveingAtkTriggerElapsed, SAVEING_ATK_TRIGGER_TIME)) {
                    _saveingAtkTriggerElapsed = 0;
                    _isSaveingAtkTriggerElapsedStart = false;
                    _hero.savingAttackPrepare();
                }
            }
            
            // canSavingAttack turns true 0.17 s after savingAttackCompleted, under the 0.4 s
            // threshold, so the restarted timer does not complete the charge a second time.
            if (_hero.isSavingAttackPrepared && ! _hero.canSavingAttack) {
                _saveingAtkPrepareElapsed += dt;
                if (FloatUtils.EB(_saveingAtkPrepareElapsed, SAVEING_ATK_PREPARE_TIME)) {
                    _saveingAtkPrepareElapsed = 0;
                    _hero.savingAttackCompleted();
                }
            }
        }
    }
}
