/*
 * Starts the shrink animation on entry, with no per-frame step. On exit it clears the collapsed
 * flag before calling EndTransitionAnimation.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopTransitionAutoEop : BaseAnimatorState
    {
        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartShrinkAnimation();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            // Leaves the animator marked as not collapsed once the transition ends.
            animator.SetBool(UIAnimationController.ANIM_COLLAPSED, false);
            _animationController.EndTransitionAnimation();
        }
    }
}
