/*
 * Runs the enlarge animation of the UIAnimationController on the same GameObject for as long as
 * the state lasts. It sets the animator playback speed from the auto EOP flag and first raises an
 * optional scriptable event on each entry.
 */
using LEGO.ModelSDK.ScriptableObjectEventSystem;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopEnlargingState : BaseAnimatorState
    {
        /// <summary>
        /// Animator speed used while the auto EOP parameter is true; otherwise normalAnimationSpeed
        /// applies.
        /// </summary>
        [SerializeField] private float autoEopAnimationSpeed = 1.75f;
        [SerializeField] private float normalAnimationSpeed = 1.0f;
        [SerializeField] private bool setEopFadeAtEnd = true;
        [SerializeField] private ScriptableObjectEventVoid startEnlargingEOPEvent;

        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            if (startEnlargingEOPEvent)
            {
                startEnlargingEOPEvent.Raise();
            }

            _animationController.StartEnlargeAnimation();
            // Clears the enlarge request flag once the animation has started, so the flag has to
            // be set again to request another enlarge.
            animator.SetBool(UIAnimationController.ANIM_MUST_ENLARGE, false);

            if (animator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
            {
                // Animator.speed scales the whole Animator and is not restored on exit; it holds
                // until another state, such as EopShrinkState, sets it.
                animator.speed = autoEopAnimationSpeed;
            }
            else
            {
                animator.speed = normalAnimationSpeed;
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animationController.UpdateEnlargeAnimation();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            _animationController.EndEnlargeAnimation(setEopFadeAtEnd);
        }
    }
}
