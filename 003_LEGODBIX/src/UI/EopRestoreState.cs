/*
 * Runs the restore animation over the state's lifetime and clears the collapsed flag that
 * EopCollapseState sets.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopRestoreState : BaseAnimatorState
    {
        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            // Cleared on entry rather than on exit, so the animator already reads as not collapsed
            // while the restore is still playing.
            animator.SetBool(UIAnimationController.ANIM_COLLAPSED, false);
            _animationController.StartRestoreAnimation();
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animationController.UpdateRestoreAnimation();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            _animationController.EndRestoreAnimation();
        }
    }
}
