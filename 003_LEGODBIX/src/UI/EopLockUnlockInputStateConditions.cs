/*
 * A variant of the lock state that picks the zone to lock from a list of animator bool conditions
 * instead of one fixed zone. The exit behavior is inherited unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopLockUnlockInputStateConditions : EopLockUnlockInputState
    {
        [Serializable]
        private class AnimParameterZone
        {
            /// <summary>
            /// Expected value of the named animator bool for this entry to match.
            /// </summary>
            [SerializeField] public bool enabled = false;
            [SerializeField] public InputManager.Zone lockedZoneOnEnter = InputManager.Zone.NONE;
            [SerializeField] public string animationParamater = string.Empty;
        }

        [Header("Overrides")]
        [SerializeField] private List<AnimParameterZone> conditionsList = new List<AnimParameterZone>();
        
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

            // Unlocks all zones first, unless this is the first state or the previous state was
            // ANIM_STATE_UNHIDE.
            if (_lastStateHash != 0 && _lastStateHash != UIAnimationController.ANIM_STATE_UNHIDE)
            {
                InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
            }

            _lockZones = InputManager.Zone.NONE;
            // The first match wins, so list order sets priority; with no match, NONE is locked.
            // For example, with entries (A false → X) and (B false → Y), and with A true and B
            // false, Y is locked.
            for (int i = 0; i < conditionsList.Count; i++)
            {
                if (animator.GetBool(conditionsList[i].animationParamater) == conditionsList[i].enabled)
                {
                    _lockZones = conditionsList[i].lockedZoneOnEnter;
                    break;
                }
            }
            
            InputManager.Instance.LockZones(_lockZones);
        }
    }
}
