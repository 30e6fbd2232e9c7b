/*
 * Calls PrepareEop on the animator's UIAnimationController once on each entry to this state; there
 * is no per-frame or exit work.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopPrepare : BaseAnimatorState
    {
        private UIAnimationController _animationController;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.PrepareEop();
        }
    }
}
