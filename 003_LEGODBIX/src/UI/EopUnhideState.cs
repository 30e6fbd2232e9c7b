/*
 * Plays the unhide animation over the state's lifetime using the animator's UIAnimationController.
 * It passes ignoreEop to the start, to each update and to the end, so all three phases agree.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopUnhideState : BaseAnimatorState
    {
        /// <summary>
        /// Per-frame speed handed to UpdateUnhideAnimation; ignoreEop is set per state in the
        /// inspector.
        /// </summary>
        [SerializeField] private float speed = 2.5f;
        [SerializeField] private bool ignoreEop;
        
        private UIAnimationController _animationController;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            _animationController.StartUnhideAnimation(ignoreEop);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animationController.UpdateUnhideAnimation(speed, ignoreEop);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            _animationController.EndUnhideAnimation(ignoreEop);
        }
    }
}
