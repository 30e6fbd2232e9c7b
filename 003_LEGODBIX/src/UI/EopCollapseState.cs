/*
 * Drives the collapse animation on the UIAnimationController of the animator's GameObject: it
 * starts the animation on entry, advances it each frame and ends it on exit. On exit it also sets
 * the collapsed flag, which EopRestoreState clears and EopUnhideInstantState reads.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopCollapseState : BaseAnimatorState
    {
        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                // Cached on first entry; the update and exit callbacks use it without looking it
                // up again.
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartCollapseAnimation();
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animationController.UpdateCollapseAnimation();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            animator.SetBool(UIAnimationController.ANIM_COLLAPSED, true);
            _animationController.EndCollapseAnimation();
        }
    }
}
