/*
 * Runs the shrink animation, choosing the animator speed and whether the shrink fades from
 * animator parameters read once on entry.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopShrinkState : BaseAnimatorState
    {
        [SerializeField] private float autoEopAnimationSpeed = 1.75f;
        [SerializeField] private float normalAnimationSpeed = 1.0f;

        private UIAnimationController _animationController;
        private bool _useFade;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartShrinkAnimation();

            // Without the force-border parameter, the faster auto speed is used and the temporary
            // manual EOP flag is raised.
            if (!animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP))
            {
                animator.speed = autoEopAnimationSpeed;
                animator.SetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP, true);
            }
            else
            {
                animator.speed = normalAnimationSpeed;
            }

            // False only when auto EOP is on and both anti-mini and force-border are off; for
            // example, auto true, anti-mini false and force false gives no fade.
            _useFade = animator.GetBool(UIAnimationController.ANIM_ANTI_MINI_EOP) ||
                       (!animator.GetBool(UIAnimationController.ANIM_AUTO_EOP) || animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP));
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Uses the value fixed on entry, so parameter changes during the state do not switch
            // fading on or off.
            _animationController.UpdateShrinkAnimation(_useFade);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            _animationController.EndShrinkAnimation(_useFade);
        }
    }
}
