/*
 * On entering its animator state, finds the UIAnimationController on the animator's object,
 * caching it after the first lookup, and starts its default state.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class DefaultEopState : BaseAnimatorState
    {
        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartDefaultState();
        }
    }
}
