/*
 * Unhides at once on entry, starting and ending the unhide in one call, then sets the EOP fade
 * fully in.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopUnhideInstantState : BaseAnimatorState
    {
        private UIAnimationController _animationController;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartUnhideAnimation(false);
            _animationController.EndUnhideAnimation(false);
            // When collapsed, only the collapse button is faded in along with the view; otherwise
            // the zoom button and EOP background fade in too.
            if (animator.GetBool(UIAnimationController.ANIM_COLLAPSED))
            {
                _animationController.SetFadeEop(1, true, false, false);
            }
            else
            {
                _animationController.SetFadeEop(1, true, true, true);
            }
        }
    }
}
