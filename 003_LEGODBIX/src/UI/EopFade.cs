/*
 * Fades the EOP view in or out over the state's lifetime, optionally with the collapse button,
 * zoom button and EOP background. When immediately is set, it writes the end value at once. The
 * EOP rendering camera is marked dirty on entry and cleared on exit, which brackets the fade.
 */
using UnityEngine;
using UnityEngine.Animations;

namespace LEGO.DBIX.UI
{
    public class EopFade : BaseAnimatorState
    {
        [SerializeField] private bool fadeIn = true;
        [SerializeField] private bool immediately = false;
        [SerializeField] private bool alsoCollapseButton = true;
        [SerializeField] private bool alsoZoomButton = true;
        [SerializeField] private bool alsoEopBackground = true;

        private UIAnimationController _animationController;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_animationController)
            {
                _animationController = animator.GetComponent<UIAnimationController>();
            }

            EopRenderingCamera eopRenderingCamera = DbixApplication.Instance.DbixUI.EopManager.EopCamera.EopRenderingCamera;
            if (!eopRenderingCamera.IsDirty())
            {
                eopRenderingCamera.SetDirty(true);
            }
            
            // Immediate mode writes the target value (1 when fading in, 0 when fading out) and
            // skips all per-frame work.
            if (immediately)
            {
                _animationController.SetFadeEop(fadeIn ? 1.0f : 0.0f, alsoCollapseButton, alsoZoomButton, alsoEopBackground);
            }
            else
            {
                // Animated mode starts from the opposite end: a fade in begins at 0, and
                // UpdateFadeEop moves it toward 1 each frame.
                _animationController.SetFadeEop(fadeIn ? 0.0f : 1.0f, alsoCollapseButton, alsoZoomButton, alsoEopBackground);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex,
            AnimatorControllerPlayable controller)
        {
            if (!immediately)
            {
                _animationController.UpdateFadeEop(fadeIn, alsoCollapseButton, alsoZoomButton, alsoEopBackground);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
        {
            base.OnStateExit(animator, stateInfo, layerIndex, controller);

            if (!immediately)
            {
                // Snaps to the target on exit, so the fade ends at exactly 1 or 0 however far the
                // per-frame updates got.
                _animationController.SetFadeEop(fadeIn ? 1.0f : 0.0f, alsoCollapseButton, alsoZoomButton, alsoEopBackground);
            }

            DbixApplication.Instance.DbixUI.EopManager.EopCamera.EopRenderingCamera.SetDirty(false);
        }
    }
}
