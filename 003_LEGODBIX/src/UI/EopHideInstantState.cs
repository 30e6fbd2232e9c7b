/*
 * Performs the hide at once on entry by calling StartHideAnimation(true) and then
 * EndHideAnimation, so no animation frames play between the two calls.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopHideInstantState : BaseAnimatorState
    {
        private UIAnimationController _animationController;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartHideAnimation(true);
            _animationController.EndHideAnimation();
        }
    }
}
