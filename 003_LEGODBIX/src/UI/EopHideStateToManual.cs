/*
 * Works like EopHideInstantState but calls StartHideAnimation with false; the hide is started and
 * ended in the same entry call, with no per-frame animation.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopHideStateToManual : BaseAnimatorState
    {
        private UIAnimationController _animationController;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartHideAnimation(false);
            _animationController.EndHideAnimation();
        }
    }
}
