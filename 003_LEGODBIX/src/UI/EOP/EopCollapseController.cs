/*
 * Lets a button collapse or expand the EOP panel by driving the step panel's animator, and saves
 * the choice in PlayerPrefs under EOP_EXPANDED_SETTING_KEY. Awake wires the button click to
 * CollapseEOP and, unless auto full screen is on, subscribes CheckEOPCollapse to the step panel's
 * FinishedBagEvent; exiting the player subscribes it again. CheckEOPCollapse removes its own
 * subscription, loads the saved setting and, if that says collapsed, reapplies the collapse
 * through the animator. HideShowEOP flips ShowEop and writes the new value, so clicks are what
 * update the stored setting that later restores read.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI.EOP {
    public class EopCollapseController : MonoBehaviour {
        /// <summary>
        /// The zoom button's image is rotated back when a collapse leaves fullscreen while the
        /// camera is in the CollapsedPartial state.
        /// </summary>
        [SerializeField]
        private EopButtonSizeController zoomButtonController;

        /// <summary>
        /// Wrapper saved through PlayerPrefsSerializer; a null load means no saved choice, and then
        /// nothing is restored.
        /// </summary>
        [System.Serializable]
        public class EopExpandedSetting {
            public bool expanded;
        }

        /// <summary>
        /// Starts true, is flipped by HideShowEOP and is overwritten from the saved setting in
        /// CheckEOPCollapse.
        /// </summary>
        public bool ShowEop { get; private set; } = true;

        public const string EOP_EXPANDED_SETTING_KEY = "DBIX_EOP_EXPANDED";

        private EopManager _eopManager;
        private EopRenderingCamera _eopRenderingCamera;
        private StepPanelUI _stepPanelUI;
        private EopButtonSizeController _collapseButtonController;

        private void Awake() {
            // This component needs an EopButtonSizeController and a Button on the same GameObject,
            // and a CanvasGroup as well on the 4+ SKU.
            _collapseButtonController = GetComponent<EopButtonSizeController>();
            GetComponent<Button>().onClick.AddListener(CollapseEOP);
            _eopManager = DbixApplication.Instance.DbixUI.EopManager;
            _stepPanelUI = DbixApplication.Instance.DbixUI.StepPanelUI;

            // With auto full screen on, the first subscription is skipped and only the
            // ExitPlayerEvent handler below adds it.
            if (!_eopManager.AutoFullScreenOn) {
                _stepPanelUI.FinishedBagEvent += CheckEOPCollapse;
            }
            // CheckEOPCollapse removes one subscription each time it runs, so each subscription
            // added here reacts to a single finished bag.
            DbixApplication.Instance.ExitPlayerEvent += delegate {
                _stepPanelUI.FinishedBagEvent += CheckEOPCollapse;
            };
            //Remove raycast blocker
            if (DbixApplication.Instance.IsFourPlusSku()) {
                GetComponent<CanvasGroup>().blocksRaycasts = false;
            }
        }

        private void CheckEOPCollapse() {
            if (_stepPanelUI) {
                // Unsubscribing first makes the restore one-shot, so later finished bags do not
                // collapse the panel again.
                _stepPanelUI.FinishedBagEvent -= CheckEOPCollapse;
            }
            // On the 4+ SKU the stored setting is ignored, so ShowEop keeps its value and no
            // collapse is applied.
            var eopExpandedSetting = DbixApplication.Instance.IsFourPlusSku() ? null : PlayerPrefsSerializer.Load<EopExpandedSetting>(EOP_EXPANDED_SETTING_KEY);
            
            if (eopExpandedSetting != null) {
                ShowEop = eopExpandedSetting.expanded;

                if (!eopExpandedSetting.expanded) {
                    // With auto EOP on and no forced big border, the border and EOP share one
                    // view, so the collapse is shown through the anti-mini bool and not the
                    // collapse trigger.
                    if (_stepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP) && !_stepPanelUI.animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP)) {
                        _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_ANTI_MINI_EOP, true);
                    } else {
                        // Unity cannot start a coroutine on an inactive GameObject, so an inactive
                        // panel gets the collapse trigger and button rotation at once, without the
                        // delay.
                        if (gameObject.activeInHierarchy) {
                            StartCoroutine(CollapseEOPCoroutine());
                        } else {
                            _stepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_COLLAPSE);
                            _collapseButtonController.RotateImage(true, true);
                        }
                    }
                }
            }
        }

        private System.Collections.IEnumerator CollapseEOPCoroutine() {
            // The disable-lock/unlock-input bool stays set for the one-second wait and is cleared
            // only after the collapse trigger and rotation.
            _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT, true);

            yield return new WaitForSeconds(1f);

            _stepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_COLLAPSE);
            _collapseButtonController.RotateImage(true, true);

            _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT, false);
        }

        /// <summary>
        /// Reports collapsed only when a saved setting exists and says not expanded; no saved
        /// setting, or the 4+ SKU, gives false.
        /// </summary>
        public bool IsEopCollapsed() {
            var eopExpandedSetting = DbixApplication.Instance.IsFourPlusSku() ? null : PlayerPrefsSerializer.Load<EopExpandedSetting>(EOP_EXPANDED_SETTING_KEY);
            return eopExpandedSetting != null && !eopExpandedSetting.expanded;
        }

        /// <summary>
        /// Click handler; for example, with ShowEop true, auto EOP on and no forced border,
        /// HideShowEOP makes ShowEop false and saves it, then the anti-mini bool is set to true.
        /// </summary>
        private void CollapseEOP() {
            // reset all the bricks rotation
            _eopManager.ResetBricksRotation(0.4f);

            if (_stepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP) && !_stepPanelUI.animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP)) {
                // hide or show the eop because border and eop are mixed
                HideShowEOP();
                // trigger because border need animation and eop no
                _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_ANTI_MINI_EOP, !ShowEop);
            } else {
                // In fullscreen the panel first leaves it: the collapsed bool is set, the enlarge
                // trigger is pulsed and the camera is moved back before the toggle.
                if (_eopManager.State == EopManager.EopState.FULLSCREEN) {
                    _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_COLLAPSED, true);
                    _stepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_ENLARGE);
                    _eopManager.EopCamera.StartMoveCamera(false, true);
                    
                    if (_eopManager.EopCamera.CameraState == EopCamera.CameraStates.CollapsedPartial) {
                        zoomButtonController.RotateImage(false, true);
                    }
                }

                HideShowEOP();

                if (!_stepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP) || _stepPanelUI.animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP)) {
                    // The anti-mini bool is cleared here because this branch shows the collapse
                    // through the collapse trigger pulsed in HideShowEOP.
                    _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_ANTI_MINI_EOP, false);
                    if (_stepPanelUI.animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP)) {
                        // this will set the anti mini bool to the same as the mini bool thanks to the state machine behaviour animation function logic
                        _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_SET_ANTI_MINI_EOP_AT_END, true);
                    }
                } else {
                    _stepPanelUI.animator.SetBool(UIAnimationController.ANIM_ANTI_MINI_EOP, !ShowEop);
                }
            }
        }

        /// <summary>
        /// Every call flips the state, so two calls return to the start; for example, true becomes
        /// false, the collapse trigger pulses and expanded=false is saved, which IsEopCollapsed
        /// then reports as collapsed.
        /// </summary>
        public void HideShowEOP() {
            ShowEop = !ShowEop;
            _stepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_COLLAPSE);
            var eopExpandedSetting = new EopExpandedSetting {
                expanded = ShowEop
            };
            PlayerPrefsSerializer.Save(EOP_EXPANDED_SETTING_KEY, eopExpandedSetting);
        }
    }
}
