/*
 * Runs the new-step animation on the UIAnimationController of the animator's GameObject across the
 * state's lifetime: it is started on entry, updated every frame and ended on exit.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopNewStepState : BaseAnimatorState
    {
        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                // Cached on first entry, which Unity calls before update and exit for this state.
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartNewStepAnimation();
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animationController.UpdateNewStepAnimation();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            _animationController.EndNewStepAnimation();
        }
    }
}
