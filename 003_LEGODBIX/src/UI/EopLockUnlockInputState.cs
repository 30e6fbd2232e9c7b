/*
 * Locks a configured set of InputManager zones when the state is entered. On exit it unlocks that
 * set and locks all zones. Both steps are skipped while the helper reports Disabled or the
 * animator's disable-lock parameter is true.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopLockUnlockInputState : BaseAnimatorState
    {
        [SerializeField]
        private InputManager.Zone lockedZoneOnEnter = InputManager.Zone.NONE;

        protected EopLockUnlockEventsHelper _eopLockUnlockHelper;
        /// <summary>
        /// Zones locked by the last entry; exit unlocks exactly these.
        /// </summary>
        protected InputManager.Zone _lockZones;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_eopLockUnlockHelper)
            {
                _eopLockUnlockHelper = animator.GetComponent<EopLockUnlockEventsHelper>();
            }

            if (_eopLockUnlockHelper.Disabled || animator.GetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT))
            {
                return;
            }

            _lockZones = lockedZoneOnEnter;

            if (lockedZoneOnEnter == InputManager.Zone.NONE)
            {
                // With no zone configured, all zones are unlocked, except in the first state (no
                // previous hash) or when arriving from ANIM_UNHIDE_FROM_PINCH_ROTATE; in those
                // cases the locks stay as they are.
                if (_lastStateHash != 0 && _lastStateHash != UIAnimationController.ANIM_UNHIDE_FROM_PINCH_ROTATE)
                {
                    InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
                }
            }
            else
            {
                InputManager.Instance.LockZones(lockedZoneOnEnter);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            // Because && binds tighter than ||, this reads as (helper present and Disabled) or the
            // parameter set.
            if (_eopLockUnlockHelper && _eopLockUnlockHelper.Disabled || 
                animator.GetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT))
            {
                return;
            }
            
            InputManager.Instance.UnlockZones(_lockZones);
            InputManager.Instance.LockZones(InputManager.Zone.ALL);
        }
    }
}
