/*
 * Starts the transition to manual EOP on entry and ends it on exit, with no per-frame step. Two
 * inspector flags are passed through to the controller.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopTransitionManualEop : BaseAnimatorState
    {
        /// <summary>
        /// Given to EndTransitionToManual on exit, while fadeCollapseButton goes to
        /// StartTransitionToManual on entry.
        /// </summary>
        [SerializeField] private bool setEopFadeAtEnd = true;
        [SerializeField] private bool fadeCollapseButton = true;

        private UIAnimationController _animationController;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartTransitionToManual(fadeCollapseButton);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            _animationController.EndTransitionToManual(setEopFadeAtEnd);
        }
    }
}
