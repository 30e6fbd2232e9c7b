/*
 * Plays the hide animation over the state's lifetime: StartHideAnimation(true) on entry,
 * UpdateHideAnimation each frame and EndHideAnimation on exit, all on the animator's
 * UIAnimationController.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopHideState : BaseAnimatorState
    {
        /// <summary>
        /// Passed to UpdateHideAnimation on every frame; as a public field, it is serialized and
        /// can be set per state in the inspector.
        /// </summary>
        public float speed = 2.5f;

        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartHideAnimation(true);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animationController.UpdateHideAnimation(speed);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            _animationController.EndHideAnimation();
        }
    }
}
