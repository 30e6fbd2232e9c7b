/*
 * Performs the scripted side of UI and EOP transitions. Each transition has Start, Update and End
 * methods that drive the EOP manager's camera, viewport, curvature, button sizes and fades,
 * choosing branches from bools on the serialized animator. Most Update methods read the public
 * progress field, which this class never writes, while hide and unhide advance proceduralProgress
 * themselves from Time.deltaTime. Start caches the EOP manager, so any method using it needs Start
 * to have run. Canvas groups to fade are resolved only after the player setup event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using LEGO.DBIX.UI.EOP;

namespace LEGO.DBIX.UI
{
    public class UIAnimationController : MonoBehaviour
    {
        /// <summary>
        /// One RectTransform property animated by UpdateLayout, lerped from startValue at
        /// proceduralProgress 0 to endValue at 1.
        /// </summary>
        [Serializable]
        public class ItemData {
            public RectTransform item;
            public AnimatedParameter animatedParameter;
            public Vector2 startValue;
            public Vector2 endValue;
        }

        /// <summary>
        /// Selects which RectTransform property is written: pivot sets pivot, position sets
        /// anchoredPosition, and size sets sizeDelta.
        /// </summary>
        public enum AnimatedParameter {
            pivot,
            position,
            size,
        }

        /// <summary>
        /// Hashed animator parameter and state names. ANIM_SHOW_UI and ANIM_STATE_UNHIDE hash the
        /// same name, so they hold the same value.
        /// </summary>
        public static readonly int ANIM_UNHIDDEN = Animator.StringToHash("Unhidden");
        public static readonly int ANIM_ANTI_MINI_EOP = Animator.StringToHash("AntiMiniEop");
        public static readonly int ANIM_SHOW_UI = Animator.StringToHash("Unhide");
        public static readonly int ANIM_HIDE_UI = Animator.StringToHash("Hide");
        public static readonly int ANIM_FULL_EOP = Animator.StringToHash("FullEop");
        public static readonly int ANIM_OPEN_BAG = Animator.StringToHash("OpenBag");
        public static readonly int ANIM_ANTI_FULL_EOP = Animator.StringToHash("AntiFullEop");
        public static readonly int ANIM_AUTO_EOP = Animator.StringToHash("AutoEop");
        public static readonly int ANIM_TEMPORARY_MANUAL_EOP = Animator.StringToHash("TemporaryManualEop");
        public static readonly int ANIM_ENLARGE = Animator.StringToHash("Enlarge");
        public static readonly int ANIM_MUST_ENLARGE = Animator.StringToHash("MustEnlarge");
        public static readonly int ANIM_COLLAPSED = Animator.StringToHash("Collapsed");
        public static readonly int ANIM_TRANSITION_AUTO_EOP = Animator.StringToHash("TransitionAutoEop");
        public static readonly int ANIM_TRANSITION_AUTO_EOP_SKIP_FADE = Animator.StringToHash("TransitioAutoEopSkipFade");
        public static readonly int ANIM_TEMPORARY_HIDE_EOP = Animator.StringToHash("TemporaryHideEop");
        public static readonly int ANIM_COLLAPSE = Animator.StringToHash("Collapse");
        public static readonly int ANIM_NEW_STEP = Animator.StringToHash("NewStep");
        public static readonly int ANIM_FORCE_BORDER_BIG_EOP = Animator.StringToHash("ForceBorderBigEop");
        public static readonly int ANIM_CONFLICTING_ELEMENTS = Animator.StringToHash("ConflictingElements");
        public static readonly int ANIM_DISABLE_LOCK_UNLOCK_INPUT = Animator.StringToHash("DisableLockUnlockInput");
        public static readonly int ANIM_SET_ANTI_MINI_EOP_AT_END = Animator.StringToHash("SetAntiMiniEopAtEnd");

        public static readonly int ANIM_STATE_UNHIDE = Animator.StringToHash("Unhide");
        public static readonly int ANIM_UNHIDE_FROM_PINCH_ROTATE = Animator.StringToHash("UnhideFromPinchRotate");

        public static readonly int ANIM_HIDE_INSTANT = Animator.StringToHash("HideInstant");
        public static readonly int ANIM_UNHIDE_INSTANT = Animator.StringToHash("UnhideInstant");

        [SerializeField] private List<ItemData> animatedItems;
        [SerializeField] private Animator animator;
        /// <summary>
        /// Step panel EOP alpha for the small EOP. Enlarge lerps from it toward eopEnlargedAlpha,
        /// while restore, the end of the transition to manual, and EndTransitionAnimation set the
        /// alpha back to it.
        /// </summary>
        [SerializeField] private float eopNormalAlpha = 0.941f;
        [SerializeField] private float eopEnlargedAlpha = 1f;
        /// <summary>
        /// Resolved into _canvasGroupsToFade by FindCanvasGroups. The search stops only when every
        /// link yields an entry, so the two lists then line up index by index.
        /// </summary>
        [SerializeField] private List<GameObjectLink> canvasGroupsLinksToFade = new List<GameObjectLink>();
        [SerializeField] private GameObjectLink collapseButtonCanvasGroup;

        private List<CanvasGroup> _canvasGroupsToFade = new List<CanvasGroup>();
        /// <summary>
        /// Read by the collapse, restore, enlarge, shrink, new step and UpdateFadeEop methods. This
        /// class never assigns it.
        /// </summary>
        public float progress;
        /// <summary>
        /// Hide drives this toward 1 and unhide toward 0, and every write in this class keeps it
        /// within 0..1.
        /// </summary>
        public float proceduralProgress;
        EopManager _eopManager;
        private CanvasGroup _collapseButtonCanvasGroup;
        private CanvasGroup _zoomButtonCanvasGroup;

        private void Start()
        {
            // Canvas groups are not searched for here but each time the player setup event fires.
            _eopManager = DbixApplication.Instance.DbixUI.EopManager;
            DbixApplication.Instance.PlayerSetupFinishedEvent += OnPlayerSetupFinishedEvent;

            // Only waits for the collapse controller to appear; nothing is set when the wait ends.
            StartCoroutine(FindOutsideEop());
        }

        private void OnDestroy()
        {
            // The truthiness check skips unsubscribing when the application instance is already
            // gone.
            if (DbixApplication.Instance)
            {
                DbixApplication.Instance.PlayerSetupFinishedEvent -= OnPlayerSetupFinishedEvent;
            }
        }

        /// <summary>
        /// Passing false keeps proceduralProgress as it is, so a hide begun at 0.4 continues from
        /// 0.4 instead of jumping back to the start of the layout.
        /// </summary>
        public void StartHideAnimation(bool resetProgress = true)
        {
            _eopManager.EopCamera.StartMoveCamera(false, false);

            if (resetProgress)
            {
                proceduralProgress = 0;
            }
        }

        public void UpdateHideAnimation(float speed)
        {
            // Advances by speed per second and clamps: at speed 2 and a 0.05 s frame, 0.5 becomes
            // 0.6, while 0.95 would become 1.05 and clamp to 1.
            proceduralProgress = Mathf.Clamp01(proceduralProgress + Time.deltaTime*speed);

            // While TemporaryHideEop is set, the layout is left as it is and only the camera
            // moves.
            if (!animator.GetBool(ANIM_TEMPORARY_HIDE_EOP))
            {
                UpdateLayout();
            }

            _eopManager.EopCamera.UpdateCameraMove(proceduralProgress);
        }

        public void EndHideAnimation()
        {
            proceduralProgress = 1;

            if (!animator.GetBool(ANIM_TEMPORARY_HIDE_EOP))
            {
                UpdateLayout();
            }

            _eopManager.EopCamera.UpdateCameraMove(proceduralProgress);
            _eopManager.EopCamera.EndCameraMove();
        }

        public void StartUnhideAnimation(bool ignoreEop)
        {
            if (!ignoreEop)
            {
                // This needs to be done when the size of Eop small is the same as the area of the 0 step info panel visible - the same as the one in the update layout
                // otherwise the camera rect will be set to 0, 0 and the eop will move to the bottom left corner, which is where the eop starts at for the sequence "program start -> lego pack detected -> scan -> 0-th step"
                // we need to check when state is not hidden, too, otherwise reinit will be triggered by press unlock button
                if (_eopManager.State == EopManager.EopState.SMALL)
                {
                    // CompareTo(0) == 0 matches only an x of exactly zero.
                    if (_eopManager.EopCamera.SmallEopRectPosX.CompareTo(0) == 0)
                    { 
                        _eopManager.RePrepareEop(true);
                    }
                }

                // The unhide update feeds this camera move 1 - proceduralProgress, because
                // proceduralProgress counts down during unhide.
                _eopManager.EopCamera.StartMoveCamera(true, false);
                if (_eopManager.ShouldEopBeFadedOut())
                {
                    // When the EOP should stay faded, its collapse button, zoom button and step
                    // panel background start fully transparent.
                    SetFadeEop(0, true, true, true);
                }
            }
        }

        public void UpdateUnhideAnimation(float speed, bool ignoreEop)
        {
            // Any frame that takes the value below zero fires Unhidden before the clamp. Because
            // the clamp pins it at 0, every later call with positive speed fires it again.
            proceduralProgress -= Time.deltaTime*speed;
            if (proceduralProgress < 0)
                animator.PulseTrigger(ANIM_UNHIDDEN);
            proceduralProgress = Mathf.Clamp01(proceduralProgress);
            // Unlike the hide update and EndUnhideAnimation, this updates the layout regardless of
            // TemporaryHideEop.
            UpdateLayout();

            if (!ignoreEop)
            {
                // For example, proceduralProgress 0.3 gives a camera move value of 0.7.
                _eopManager.EopCamera.UpdateCameraMove(1 - proceduralProgress);
            }
        }

        public void EndUnhideAnimation(bool ignoreEop)
        {
            proceduralProgress = 0;

            if (!animator.GetBool(ANIM_TEMPORARY_HIDE_EOP))
            {
                UpdateLayout();
            }

            if (!ignoreEop)
            {
                _eopManager.EopCamera.UpdateCameraMove(1 - proceduralProgress);
                _eopManager.EopCamera.EndCameraMove();
            }

            // Cleared only after the layout check above, so a temporarily hidden EOP finishes
            // without its layout being snapped.
            animator.SetBool(ANIM_TEMPORARY_HIDE_EOP, false);

            // A collapsed EOP gets only its collapse button made visible, and its EOP button
            // disabled. Otherwise the EOP button is enabled.
            bool isCollapsed = animator.GetBool(ANIM_COLLAPSED);
            if (isCollapsed)
            {
                SetFadeEop(1, true, false, false);
            }

            _eopManager.EnableEOPButton(!isCollapsed);
        }
        
        private void UpdateLayout()
        {
            // Each item is lerped by proceduralProgress. For example, a position going from (0, 0)
            // to (0, -200) is (0, -50) at 0.25.
            foreach (var item in animatedItems)
            {
                Vector2 value = Vector2.Lerp(item.startValue, item.endValue, proceduralProgress);
                switch (item.animatedParameter) {
                    case AnimatedParameter.pivot:
                        item.item.pivot = value;
                        break;
                    case AnimatedParameter.position:
                        item.item.anchoredPosition = value;
                        break;
                    case AnimatedParameter.size:
                        item.item.sizeDelta = value;
                        break;
                }
            }
        }

        private void UpdateFadeCanvasGroups(float alpha)
        {
            // Before FindCanvasGroups has filled the list, this loop does nothing and only the
            // step panel branch below can act.
            for (int i = 0; i < _canvasGroupsToFade.Count; i++)
            {
                _canvasGroupsToFade[i].alpha = alpha;
            }

            // Hide the step panel only if we aren't in auto mode or in auto mode but manually resized because of a bit of UI, in any other case we want to maintain the step panel as is
            if (!animator.GetBool(ANIM_AUTO_EOP) || animator.GetBool(ANIM_TEMPORARY_MANUAL_EOP))
            {
                DbixApplication.Instance.DbixUI.StepPanelUI.SetEopFade(alpha);
            }
        }

        private void UpdateFadeCollapseButton(float alpha)
        {
            // Both button groups stay null until FindCanvasGroups finds them, and their fades are
            // skipped until then.
            if (_collapseButtonCanvasGroup)
            {
                _collapseButtonCanvasGroup.alpha = alpha;
            }
        }

        private void UpdateFadeZoomButton(float alpha)
        {
            if (_zoomButtonCanvasGroup)
            {
                _zoomButtonCanvasGroup.alpha = alpha;
            }
        }

        #region Collapse/Restore animation

        public void StartCollapseAnimation()
        {
            // Curvature starts at 1 here, and UpdateCollapseAnimation lowers it toward 0.
            _eopManager.EopCamera.StartMoveCamera(false, true);
            _eopManager.UpdateCurvature(1f);
        }

        private void OnPlayerSetupFinishedEvent(PathInfo pathinfo)
        {
            // Each player setup starts a search, but FindCanvasGroups does nothing once the list
            // already holds entries.
            StartCoroutine(FindCanvasGroups());
        }

        IEnumerator FindCanvasGroups()
        {
            // Polls once per frame until every link, the collapse button group and the zoom button
            // group are found. A missing link empties the list, so the next frame starts over, and
            // a link that never resolves keeps the loop running.
            if (_canvasGroupsToFade.Count == 0)
            {
                for (;;)
                {
                    _canvasGroupsToFade.Clear();
                    for (int i = 0; i < canvasGroupsLinksToFade.Count; i++)
                    {
                        if (canvasGroupsLinksToFade[i].gameObject)
                        {
                            _canvasGroupsToFade.Add(canvasGroupsLinksToFade[i].gameObject.GetComponent<CanvasGroup>());
                        }
                        else
                        {
                            _canvasGroupsToFade.Clear();
                            break;
                        }
                    }

                    if (_collapseButtonCanvasGroup == null && collapseButtonCanvasGroup.gameObject != null)
                    {
                        _collapseButtonCanvasGroup = collapseButtonCanvasGroup.gameObject.GetComponent<CanvasGroup>();
                    }

                    if (_zoomButtonCanvasGroup == null
                        && _eopManager != null
                        && _eopManager.eopZoomButton != null)
                    {
                        _zoomButtonCanvasGroup = _eopManager.eopZoomButton.GetComponent<CanvasGroup>();
                    }

                    // The counts can only match when no link was missing, because one missing link
                    // clears the list.
                    if (_canvasGroupsToFade.Count == canvasGroupsLinksToFade.Count &&
                        _collapseButtonCanvasGroup && _zoomButtonCanvasGroup)
                    {
                        break;
                    }

                    yield return null;
                }
            }
        }

        IEnumerator FindOutsideEop()
        {
            // Yields every frame until the manager's collapse controller exists, then ends.
            while (!_eopManager.EopCollapseController)
            {
                yield return null;
            }
        }

        public void UpdateCollapseAnimation()
        {
            // At progress 0.25 the camera move is 0.25, the canvas groups are at alpha 0.75 and
            // the curvature is 0.75.
            _eopManager.EopCamera.UpdateCameraMove(progress);
            UpdateFadeCanvasGroups(1 - progress);
            _eopManager.UpdateCurvature(1 - progress);
        }

        public void EndCollapseAnimation()
        {
            _eopManager.EopCamera.UpdateCameraMove(1);
            _eopManager.EopCamera.EndCameraMove();
            UpdateFadeCanvasGroups(0);
            _eopManager.UpdateCurvature(0);
        }

        public void StartRestoreAnimation()
        {
            _eopManager.EopCamera.StartMoveCamera(true, true);
            _eopManager.UpdateCurvature(0);
        }

        public void UpdateRestoreAnimation()
        {
            _eopManager.EopCamera.UpdateCameraMove(progress);
            UpdateFadeCanvasGroups(progress);
            // Step panel EOP alpha rises from 0 to eopNormalAlpha. At progress 0.5 with the
            // default 0.941, it is 0.4705.
            var newAlpha = Mathf.Lerp(0, eopNormalAlpha, progress); 
            DbixApplication.Instance.DbixUI.StepPanelUI.SetEopAlpha(newAlpha);
            _eopManager.UpdateCurvature(progress);
        }

        public void EndRestoreAnimation()
        {
            _eopManager.EopCamera.UpdateCameraMove(1);
            _eopManager.EopCamera.EndCameraMove();
            UpdateFadeCanvasGroups(1);
            DbixApplication.Instance.DbixUI.StepPanelUI.SetEopAlpha(eopNormalAlpha);
            _eopManager.UpdateCurvature(1);
        }

        #endregion

        #region Enlarge animation

        public void StartEnlargeAnimation()
        {
            _eopManager.EopCamera.StartAnimateViewport(true);
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(true);
            _eopManager.StartFadeUI(false);
            // Without ForceBorderBigEop, the collapse button is hidden and disabled at once, and
            // the EOP buttons jump to size 1 unless TemporaryManualEop is set. With
            // ForceBorderBigEop, the update grows the button size with progress instead.
            if (!animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                UpdateFadeCollapseButton(0);
                if (!animator.GetBool(ANIM_TEMPORARY_MANUAL_EOP)) // if Manual, we don't resize the eop buttons
                {
                    _eopManager.UpdateEopButtonsSize(1f);
                }
                _eopManager.eopCollapseButton.interactable = false;
            }
            // Background starts from the small colour, and UpdateEnlargeAnimation lerps it toward
            // the large one.
            _eopManager.EopBackgroundCurrentColor = _eopManager.EopBackgroundColorSmall;
        }
        
        public void UpdateEnlargeAnimation()
        {
            _eopManager.EopCamera.UpdateAnimateViewport(progress);
            _eopManager.UpdateFadeUI(progress, false);
            if (animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                _eopManager.UpdateEopButtonsSize(progress);
            }
            else
            {
                UpdateFadeZoomButton(1 - progress);
            }

            // At progress 0.5 with the defaults 0.941 and 1, the alpha is 0.9705.
            var newAlpha = Mathf.Lerp(eopNormalAlpha, eopEnlargedAlpha, progress);
            DbixApplication.Instance.DbixUI.StepPanelUI.SetEopAlpha(newAlpha);

            _eopManager.EopBackgroundCurrentColor = Color.Lerp(_eopManager.EopBackgroundColorSmall, _eopManager.EopBackgroundColorLarge, progress);
        }

        public void EndEnlargeAnimation(bool setEopFade)
        {
            if (!animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                // if fully enlarged, set invisible
                UpdateFadeCollapseButton(0);
                UpdateFadeZoomButton(0);
                if (setEopFade)
                {
                    DbixApplication.Instance.DbixUI.StepPanelUI.SetEopFade(1);
                }
            }

            // This reads and clears bools on the step panel's own animator, not on this
            // controller's, and names TemporaryManualEop by string.
            if (!DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                DbixApplication.Instance.DbixUI.StepPanelUI.animator.SetBool("TemporaryManualEop", false);
            }

            _eopManager.EopCamera.UpdateAnimateViewport(1);
            _eopManager.UpdateFadeUI(1, false);
            // The enlarged state ends at alpha 1 here, independent of eopEnlargedAlpha.
            DbixApplication.Instance.DbixUI.StepPanelUI.SetEopAlpha(1);
            _eopManager.EopCamera.EndAnimateViewport(true);
            _eopManager.CameraAnimationEnded();
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(false);

            _eopManager.EopBackgroundCurrentColor = _eopManager.EopBackgroundColorLarge;
        }
        #endregion

        public void StartTransitionToManual(bool fadeCollapseButton)
        {
            // Outside TemporaryManualEop, the collapse controller's scale is reset to one. Inside
            // it, the fading canvas groups are hidden at once.
            if (!animator.GetBool(ANIM_TEMPORARY_MANUAL_EOP))
            {
                _eopManager.EopCollapseController.transform.localScale = Vector3.one;
            }
            else
            {
                UpdateFadeCanvasGroups(0);
            }

            // Camera position and rect are saved before RePrepareEop and written back after it, so
            // the viewport animation starts from where the EOP is shown now rather than from what
            // RePrepareEop set.
            var currentPosition = _eopManager.EopCamera.transform.position;
            var currentRect = _eopManager.EopCamera.Camera.rect;
            _eopManager.RePrepareEop(false);

            _eopManager.EopCamera.transform.position = currentPosition;
            _eopManager.EopCamera.Camera.rect = currentRect;
            _eopManager.EopCamera.StartAnimateViewport();
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(true);

            _eopManager.eopZoomButton.gameObject.SetActive(true);

            // The collapse button image is left unrotated while AntiMiniEop is set.
            if (!animator.GetBool(ANIM_ANTI_MINI_EOP))
            {
                _eopManager.eopCollapseButton.RotateImage(false, true);
            }

            _eopManager.UpdateCurvature(0);

            if (fadeCollapseButton)
            {
                UpdateFadeCollapseButton(0);
            }

            if (animator.GetBool(ANIM_TEMPORARY_MANUAL_EOP))
            {
                // this is so that the eop jumps immediately to the manual position
                animator.SetBool(ANIM_TEMPORARY_HIDE_EOP, true);
            }
        }

        public void EndTransitionToManual(bool setEopFade = true)
        {
            // Snaps the viewport to its end, shrinks the EOP buttons to 0, sets curvature to 1 and
            // returns the step panel alpha to eopNormalAlpha.
            _eopManager.EopCamera.UpdateAnimateViewport(1);
            _eopManager.UpdateEopButtonsSize(0);
            _eopManager.UpdateCurvature(1);
            DbixApplication.Instance.DbixUI.StepPanelUI.SetEopAlpha(eopNormalAlpha);

            _eopManager.EopCamera.EndAnimateViewport(false);
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(false);

            if (setEopFade)
            {
                UpdateFadeCanvasGroups(1);
            }
            // The collapse button reappears even when setEopFade is false.
            UpdateFadeCollapseButton(1);
            
            if (animator.GetBool(ANIM_TEMPORARY_MANUAL_EOP))
            {
                // Needed to be called only if we should stay in manual after the animation
                animator.SetBool(ANIM_AUTO_EOP, true);
            }
        }
        
        public void StartShrinkAnimation()
        {
            _eopManager.EopCamera.StartAnimateViewport(false);
            // The rendering camera is forced dirty only when it is not dirty already or is
            // lingering. The manager's clear-dirty coroutine is stopped before the flag is set.
            if (!_eopManager.EopCamera.EopRenderingCamera.IsDirty() || _eopManager.EopCamera.EopRenderingCamera.IsLingering())
            {
                _eopManager.StopClearDirtyCoroutine();
                _eopManager.EopCamera.EopRenderingCamera.SetDirty(true);
            }
            _eopManager.StartFadeUI(true);
            _eopManager.UpdateCurvature(1);
            // Without ForceBorderBigEop, the collapse button is hidden, its image rotated, and it
            // becomes interactable again, reversing what StartEnlargeAnimation disabled.
            if (!animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                UpdateFadeCollapseButton(0); 
                _eopManager.eopCollapseButton.RotateImage(true, true);
                _eopManager.eopCollapseButton.interactable = true;
            }
        }

        public void UpdateShrinkAnimation(bool useFade)
        {
            _eopManager.EopCamera.UpdateAnimateViewport(progress);
            _eopManager.UpdateFadeUI(progress, true);
            // Without ForceBorderBigEop, curvature falls as progress rises. With it, the EOP
            // buttons shrink from 1 toward 0 instead.
            if (!animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                _eopManager.UpdateCurvature(1 - progress);
            }
            else
            {
                _eopManager.UpdateEopButtonsSize(1 - progress);
            }

            if (useFade)
            {
                //Crossfade method, panel disappears and smaller panel appears
                //only transition while in Auto, for transition to manual we use a continuous effect
                if (animator.GetBool(ANIM_COLLAPSED) || !animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
                {
                    // At progress 0.3, the groups are at alpha 0.7 and the background is 30% of
                    // the way from the large colour to the small one.
                    UpdateFadeCanvasGroups(1 - progress);

                    if (animator.GetBool(ANIM_AUTO_EOP))
                    {
                        UpdateFadeZoomButton(0);
                    }

                    _eopManager.EopBackgroundCurrentColor = Color.Lerp(_eopManager.EopBackgroundColorLarge, _eopManager.EopBackgroundColorSmall, progress);
                }
            }
                
        }

        public void EndShrinkAnimation(bool useFade)
        {
            _eopManager.EopCamera.UpdateAnimateViewport(1);
            _eopManager.UpdateFadeUI(1, true);

            // Same condition as the crossfade in UpdateShrinkAnimation: the EOP is collapsed, or
            // no border is forced.
            if (animator.GetBool(ANIM_COLLAPSED) || !animator.GetBool(ANIM_FORCE_BORDER_BIG_EOP))
            {
                if (useFade)
                {
                    UpdateFadeCanvasGroups(0);
                }

                _eopManager.UpdateCurvature(0);
            }

            _eopManager.EopBackgroundCurrentColor = _eopManager.EopBackgroundColorSmall;
            _eopManager.EopCamera.EndAnimateViewport(false);
            _eopManager.CameraAnimationEnded();
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(false);

            // ForceBorderBigEop lasts for one shrink only and is cleared here.
            animator.SetBool(ANIM_FORCE_BORDER_BIG_EOP, false);

            // A deferred AntiMiniEop request is applied only once the shrink has finished.
            if (animator.GetBool(ANIM_SET_ANTI_MINI_EOP_AT_END))
            {
                animator.SetBool(ANIM_SET_ANTI_MINI_EOP_AT_END, false);
                animator.SetBool(ANIM_ANTI_MINI_EOP, true);
            }
        }

        public void EndTransitionAnimation()
        {
            _eopManager.EopCamera.UpdateAnimateViewport(1);
            _eopManager.UpdateFadeUI(1, true);

            // Lerp with t = 1 returns eopNormalAlpha, which is 0.941 by default.
            var newAlpha = Mathf.Lerp(eopEnlargedAlpha, eopNormalAlpha, 1);
            DbixApplication.Instance.DbixUI.StepPanelUI.SetEopAlpha(newAlpha);

            _eopManager.EopCamera.EndAnimateViewport(false);
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(false);
            _eopManager.UpdateCurvature(0);

            // Canvas groups end hidden when the EOP is collapsed or in auto mode, and shown
            // otherwise.
            float alpha = animator.GetBool(ANIM_COLLAPSED) || animator.GetBool(ANIM_AUTO_EOP) ? 0 : 1;
            UpdateFadeCanvasGroups(alpha);

            _eopManager.eopZoomButton.gameObject.SetActive(false);
            animator.SetBool(ANIM_TEMPORARY_HIDE_EOP, false);
        }

        #region Transition to new step animation

        public void StartNewStepAnimation()
        {
            // The rendering camera stays dirty from the start to the end of the step transition.
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(true);
            _eopManager.EopCamera.StartResizeAndRepositionCamera();
        }
        
        public void UpdateNewStepAnimation()
        {
            _eopManager.EopCamera.UpdateResizeAndRepositionCamera(progress);
        }

        public void EndNewStepAnimation()
        {
            _eopManager.EopCamera.UpdateResizeAndRepositionCamera(1);
            _eopManager.EopCamera.EndResizeAndRepositionCamera();
            _eopManager.EopCamera.EopRenderingCamera.SetDirty(false);
        }
        #endregion

        /// <summary>
        /// Subscribes StepUIInitHandler on each call, so the animator bools are synced whenever the
        /// step panel finishes its init.
        /// </summary>
        public void StartDefaultState()
        {
            DbixApplication.Instance.DbixUI.StepPanelUI.InitDoneEvent += StepUIInitHandler;

            if (animator.GetBool(ANIM_TEMPORARY_MANUAL_EOP) && _eopManager.gameObject.activeInHierarchy)
            {
                // this happens if the user scans a new pack, and on the transition to Start animates the eop back to normal and clears the bool to go back to auto
                // however when we start the new scan, unity has no way to know that it was supposed to be animated and it still does the jump (return to auto) but lets the bool for auto on scanning off
                // this is so that the eop state, that is on manual (as set by the previous state transition animation) is applied so the eop won't appear to backtrack (teleport back) from manual to auto and back to manual again
                _eopManager.SetActive(true);
            }

            // The collapse button is made visible unless the EOP should be faded out.
            if (!DbixApplication.Instance.DbixUI.EopManager.ShouldEopBeFadedOut())
            {
                UpdateFadeCollapseButton(1);
            }
        }

        public void StepUIInitHandler()
        {
            // Syncs animator bools with the current state: FullEop follows AutoFullScreenOn,
            // OpenBag is cleared, and Collapsed is true for both the Collapsed and
            // CollapsedPartial camera states.
            animator.SetBool(ANIM_FULL_EOP, _eopManager.AutoFullScreenOn);
            animator.SetBool(ANIM_OPEN_BAG, false);

            LEGO.DBIX.UI.EOP.EopCamera.CameraStates state = _eopManager.EopCamera.CameraState;
            animator.SetBool(ANIM_COLLAPSED, state == LEGO.DBIX.UI.EOP.EopCamera.CameraStates.CollapsedPartial ||
                                             state == LEGO.DBIX.UI.EOP.EopCamera.CameraStates.Collapsed);
        }

        /// <summary>
        /// Fades from the progress field. With fadeIn false and progress 0.2, the chosen parts get
        /// alpha 0.8.
        /// </summary>
        public void UpdateFadeEop(bool fadeIn, bool collapseButton, bool zoomButton, bool eopBackground)
        {
            if (collapseButton)
            {
                UpdateFadeCollapseButton(fadeIn ? progress : 1 - progress);
            }

            if (zoomButton)
            {
                UpdateFadeZoomButton(fadeIn ? progress : 1 - progress);
            }

            if (eopBackground)
            {
                DbixApplication.Instance.DbixUI.StepPanelUI.SetEopFade(fadeIn ? progress : 1f - progress);
            }
        }

        /// <summary>
        /// Sets the chosen parts to a fixed alpha. The parameter named progress hides the field of
        /// the same name.
        /// </summary>
        public void SetFadeEop(float progress, bool collapseButton, bool zoomButton, bool eopBackground)
        {
            if (collapseButton)
            {
                UpdateFadeCollapseButton(progress);
            }

            if (zoomButton)
            {
                UpdateFadeZoomButton(progress);
            }

            if (eopBackground)
            {
                DbixApplication.Instance.DbixUI.StepPanelUI.SetEopFade(progress);
            }
        }

        public void PrepareEop()
        {
            // PrepareEopCoroutine waits one frame before calling the manager's PrepareEop(false).
            // Starting a coroutine needs this object to be active.
            StartCoroutine(PrepareEopCoroutine());
        }
        
        private IEnumerator PrepareEopCoroutine()
        {
            yield return null;
            _eopManager.PrepareEop(false);
        }
    }
}
