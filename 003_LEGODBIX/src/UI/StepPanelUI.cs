/*
 * Runs the step-by-step building screen: it hooks the player's step events, the slider
 * controller's buttons, touch gestures from the InputManager and two app messages, and turns them
 * into UI changes. Setup must run before Init, because Init writes the reset button's CanvasGroup,
 * which only Setup caches. Init then wires one path. Every step goes through
 * PreprocessStepCallback, which either shows a brick bag or goes to the EOP view.
 * FinalizedStepCallback then shows augmentations and the path-complete celebration. ExitPath and
 * ExitPlayerCallback undo this. The hidden-UI flag, ShowingBag, the pending sub-build step and two
 * coroutine handles are shared by these paths.
 */
using System.Collections;
using System.Collections.Generic;
using LEGO.DBIX.PayAttention;
using LEGO.DBILib;
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Receives MSG_TOGGLE_UI and MSG_TOGGLE_ANIM_INPUT_LOCK once Init has called
    /// RegisterForMessages; OnDestroy unregisters them.
    /// </summary>
    public class StepPanelUI : MonoBehaviour, IDbixMessageReceiver
    {
        /// <summary>
        /// Awake stores this panel in the link and OnDestroy clears it, so other objects reach the
        /// panel only while it exists.
        /// </summary>
        [SerializeField] private StepPanelUILink stepPanelUILink = null;
        [SerializeField] PlayerUIController playerUIController = null;
        [SerializeField] IconsPanel iconsPanel = null;
        [SerializeField] Button resetPositionButton = null;
        /// <summary>
        /// Its Image is fetched lazily through AlwaysOnEOPAnimatorImage and faded by SetEopAlpha.
        /// </summary>
        [SerializeField] private GameObjectLink alwaysOnEOPAnimator = null;
        [SerializeField] private Button exitBiButton = null;
        /// <summary>
        /// Its child button is wired to ExitPath in Init. It is shown while the path-complete
        /// celebration runs and hidden when the celebration ends or is skipped.
        /// </summary>
        [SerializeField] private GameObject fakeTopRightPanel = null;
        [SerializeField] private Button moreSettingsButton = null;
        [SerializeField] private GameObject bottomAreaPanel = null;
        /// <summary>
        /// Holding this button opens the info panel. FinalizedStepCallback hides it on steps with
        /// an augmentation.
        /// </summary>
        [SerializeField] private HoldButton settingsButton = null;
        [SerializeField] private ToggleButton ghostViewButton = null;
        [SerializeField] private ToggleButton soundButton = null;
        /// <summary>
        /// Its on/off state feeds the EOP manager's auto full-screen flag. ToggleAutoEopButton
        /// hides its parent when auto mode is forced.
        /// </summary>
        [SerializeField] public ToggleButton alwaysShowEOPButton = null;
        /// <summary>
        /// Active only between ShowBag and OpenBagFinishedCallback.
        /// </summary>
        [SerializeField] private GameObject bagNextButton = null;
        [SerializeField] GameObject infoPanel = null;
        [SerializeField] GameObject stepInfoPanel = null;
        /// <summary>
        /// ToggleInfoPanel enables the scaler when the info panel opens and disables it when the
        /// panel closes.
        /// </summary>
        [SerializeField] public CanvasScaler canvasScaler = null;

        [SerializeField] RectTransform bottomPanel = null;
        [SerializeField] public Animator animator = null;

        /// <summary>
        /// Plays the path video clip when streaming is off; with streaming on, the AVPro instance
        /// created under videoPlayerAVProParent is used instead.
        /// </summary>
        [SerializeField] private StepVideoPlayer stepVideoPlayer = null;
        [SerializeField] private GameObjectLink payAttentionControllerLink = null;
        [SerializeField] private FXController fxController = null;
        [SerializeField] private Transform videoPlayerAVProParent = null;
        [SerializeField] private Canvas parentCanvas = null;

        /// <summary>
        /// A sub-build is celebrated only when its combined brick count is strictly greater than
        /// this. With 10, a 10-brick sub-build gets no confetti and an 11-brick one does.
        /// </summary>
        [SerializeField, Range(1, 100)]
        int minimumSmallConfettiBricks = 10;

        /// <summary>
        /// Sub-builds above this count get large confetti, others medium. With 20, 15 bricks give
        /// medium and 25 give large.
        /// </summary>
        [SerializeField, Range(1, 100)]
        int minimumMediumConfettiBricks = 20;

        [SerializeField]
        private RightVsWrong rightVsWrong = null;
        [SerializeField]
        private ChooseCustomize customization = null;

        /// <summary>
        /// Non-null while sub-build confetti plays. PreStepCallback and ShowSubbuildComplete stop
        /// it and finalize the confetti.
        /// </summary>
        private UnityEngine.Coroutine _confettiCoroutine = null;
        /// <summary>
        /// Non-null only while PlayPathCompleteAnimation runs. CheckSkipPathCompleteAnimation uses
        /// it as the sign that there is a celebration to cut short.
        /// </summary>
        private UnityEngine.Coroutine _pathCompleteCoroutine = null;
        private PayAttentionWidgetController _payAttentionController = null;
        /// <summary>
        /// EOP brick count of the target step, set in PreprocessStepCallback. Zero keeps
        /// ShowFullScreenEOP from opening the full-screen view.
        /// </summary>
        private int _sceneBrickCount = 0;
        /// <summary>
        /// Current show/hide state, so AnimateShowHideUI pulses no trigger for a state the UI is
        /// already in.
        /// </summary>
        private bool _stateUIHidden = false;
        /// <summary>
        /// PlayPathCompleteConfetti waits frame by frame while this is true;
        /// CustomCelebrationAnimationEnded clears it.
        /// </summary>
        private bool _playingCustomConfettiAnimation = false;
        /// <summary>
        /// Awake and OnEnable both register gestures, so this flag keeps the handlers from being
        /// subscribed twice.
        /// </summary>
        private bool _gesturesRegistered = false;
        /// <summary>
        /// True when Init sees an uncompleted path. ShowPathComplete clears it after the first
        /// last-step visit, so the celebration plays once unless the config asks for it always.
        /// </summary>
        private bool _firstTimeCompleting = true;
        /// <summary>
        /// Makes the path-complete button work in two presses: the first press plays the path video
        /// if there is one and sets this; the next press exits and clears it.
        /// </summary>
        private bool _firstTimePlayVideo = false;
        private Coroutine _fadeResetCoroutine = null;
        private CanvasGroup _resetButtonCanvasGroup = null;
        private bool _allowShowHide = true;
        /// <summary>
        /// Set when a touch begins in the EOP zone and cleared on any touch exit. While set, pan,
        /// swipe and pinch do not hide the UI.
        /// </summary>
        private bool _ignoreTouchGestures = false;
        /// <summary>
        /// Target of the last forward transition that mounts a sub-build. The next Next click
        /// celebrates it, then clears it.
        /// </summary>
        private StepInfo _lastMountingStep = null;
        /// <summary>
        /// Extra action handed to ShowBag, run at the end of OpenBagFinishedCallback.
        /// </summary>
        private System.Action _finishOpenBagAction = null;
        private Image _alwaysOnEOPAnimatorImage = null;
        /// <summary>
        /// The implicit Unity bool test also treats a destroyed Image as missing, so the getter
        /// fetches it again.
        /// </summary>
        private Image AlwaysOnEOPAnimatorImage
        {
            get
            {
                if (!_alwaysOnEOPAnimatorImage)
                {
                    _alwaysOnEOPAnimatorImage =
                        alwaysOnEOPAnimator.gameObject.GetComponent<Image>();
                }
                return _alwaysOnEOPAnimatorImage;
            }
        }
        private VideoPlayerBase _stepVideoPlayerAVPro = null;

        /// <summary>
        /// Screen-space height derived in Init from the slider's top edge; it is passed to the
        /// right-vs-wrong and customization widgets.
        /// </summary>
        public float SliderHeight { get; private set; }
        public RectTransform SliderRectTransform => playerUIController.RectTransform;
        public RectTransform BottomPanel => bottomPanel;
        /// <summary>
        /// True between ShowBag and OpenBagFinishedCallback, and reset by step preprocessing and
        /// exits. While true, gestures cannot show or hide the UI.
        /// </summary>
        public bool ShowingBag { get; private set; }
        /// <summary>
        /// Set by a bookmark click and cleared by the next FinalizedStepCallback.
        /// </summary>
        public bool BookmarkClicked { get; private set; }
        /// <summary>
        /// Modular paths skip all bag logic and go straight to the EOP view. Their slider is also
        /// not toggled on augmented steps.
        /// </summary>
        private bool _isModularPath = false;

        public delegate void InitDoneHandler();
        /// <summary>
        /// Raised at the end of Init, after all wiring for the path is done.
        /// </summary>
        public event InitDoneHandler InitDoneEvent = null;

        public delegate void FinishedBagHandler();
        /// <summary>
        /// Raised each time a step ends in the EOP view, either directly or after a bag has been
        /// opened.
        /// </summary>
        public event FinishedBagHandler FinishedBagEvent = null;

        public delegate void RotateGestureStartedHandler();
        /// <summary>
        /// Raised when a pan or swipe in the main zone hides the UI.
        /// </summary>
        public event RotateGestureStartedHandler RotateGestureStartedEvent = null;

        public delegate void AnyTouchEndedHandler();
        /// <summary>
        /// Raised when a touch that ends in the main zone re-shows the UI.
        /// </summary>
        public event AnyTouchEndedHandler AnyTouchEndedEvent = null;

        public delegate void PinchGestureStartedHandler();
        /// <summary>
        /// Raised when a pinch in the main zone hides the UI.
        /// </summary>
        public event PinchGestureStartedHandler PinchGestureStartedEvent = null;

        public PayAttentionWidgetController PayAttentionController => _payAttentionController;

        [SerializeField] private GameObject brickBagSelectorPrefab = null;
        /// <summary>
        /// Created in Awake from brickBagSelectorPrefab. _brickBag is its bag and receives every
        /// ShowBag, HideBag and camera reset.
        /// </summary>
        private BrickBagSelector _brickBagSelector = null;
        private BrickBag _brickBag = null;

        /// <summary>
        /// One-time wiring. Register the link, close the info panel on its exit event, start
        /// listening to gestures, create the optional AVPro player and create the brick bag
        /// selector as a child of this panel.
        /// </summary>
        private void Awake()
        {
            stepPanelUILink.stepPanelUI = this;

            // Closing goes through ToggleInfoPanel(false), which also restores input zones,
            // gestures and canvas interactivity.
            infoPanel.GetComponent<InformationPanel>().OnExitEvent += () => ToggleInfoPanel(false);
            RegisterGestures();
            _ignoreTouchGestures = false;

            _payAttentionController = payAttentionControllerLink.gameObject
                .GetComponent<PayAttentionWidgetController>();

            // Without a configured prefab, _stepVideoPlayerAVPro stays null.
            // PathCompleteButtonPressed in streaming mode then exits on the first press.
            if (DbixApplication.Instance.DbixAppConfig.stepsPanelAVProPrefab)
            {
                _stepVideoPlayerAVPro = Instantiate(DbixApplication.Instance.DbixAppConfig.stepsPanelAVProPrefab,
                        videoPlayerAVProParent).GetComponent<VideoPlayerBase>();
            }

            _brickBagSelector = Instantiate(brickBagSelectorPrefab, transform).GetComponent<BrickBagSelector>();
            _brickBag = _brickBagSelector.BrickBag;
        }

        /// <summary>
        /// Gesture registration is a no-op if Awake already did it. The back-button action added
        /// here is removed in OnDisable, so the two stay paired.
        /// </summary>
        private void OnEnable()
        {
            RegisterGestures();

            if (DbixApplication.Instance.DbixUI != null)
            {
                DbixApplication.Instance.DbixUI
                    .AddBackButtonAction(ExitPath);
            }
        }

        /// <summary>
        /// Unregisters unconditionally, so gestures are off while the panel is inactive, whatever
        /// happened before.
        /// </summary>
        private void OnDisable()
        {
            RegisterGestures(false);

            if (DbixApplication.Instance.DbixUI != null)
            {
                DbixApplication.Instance.DbixUI
                    .RemoveBackButtonAction(ExitPath);
            }
        }

        /// <summary>
        /// Undoes the link and the message registration made by Init.
        /// </summary>
        private void OnDestroy()
        {
            stepPanelUILink.stepPanelUI = null;
            RegisterForMessages(false);
        }

        private void RegisterForMessages(bool on)
        {
            if (on)
            {
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_TOGGLE_UI);
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_TOGGLE_ANIM_INPUT_LOCK);
            }
            else
            {
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_TOGGLE_UI);
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_TOGGLE_ANIM_INPUT_LOCK);
            }
        }

        /// <summary>
        /// Prepares the panel for one path. Each handler is removed before it is added, so calling
        /// Init again for another path leaves a single subscription.
        /// </summary>
        public void Init(PathInfo pathInfo)
        {
            // Clears any input locks left by a previous path before new step events arrive.
            InputManager.Instance.UnlockZones(InputManager.Zone.ALL);

            _isModularPath = pathInfo.IsModular;
            _stateUIHidden = false;

            iconsPanel.Init();
            DbixApplication.Instance.Player.PreStepEvent -= PreStepCallback;
            DbixApplication.Instance.Player.PreprocessStepEvent -= PreprocessStepCallback;
            DbixApplication.Instance.Player.PostStepEvent -= PostStepCallback;
            DbixApplication.Instance.Player.FinalizedStepEvent -= FinalizedStepCallback;
            DbixApplication.Instance.Player.SlidingEndedEvent -= SlidingEndedCallback;
            DbixApplication.Instance.Player.PreStepEvent += PreStepCallback;
            DbixApplication.Instance.Player.PreprocessStepEvent += PreprocessStepCallback;
            DbixApplication.Instance.Player.PostStepEvent += PostStepCallback;
            DbixApplication.Instance.Player.FinalizedStepEvent += FinalizedStepCallback;
            DbixApplication.Instance.Player.SlidingEndedEvent += SlidingEndedCallback;

            RegisterForMessages(true);

            exitBiButton.onClick.RemoveAllListeners();
            exitBiButton.onClick.AddListener(ExitPath);
            
            // The first Button under the fake panel, inactive ones included, gets the same exit
            // behaviour as the real exit button.
            Button b = fakeTopRightPanel.GetComponentInChildren<Button>(true);
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(ExitPath);

            playerUIController.pathCompleteButton.onClick.RemoveAllListeners();
            // The closure captures this pathInfo, so the button uses this path's video data.
            playerUIController.pathCompleteButton.onClick.AddListener(() => PathCompleteButtonPressed(pathInfo));
            playerUIController.TogglePathCompleteButton(false, false);

            playerUIController.BookmarkClickedEvent -= BookmarkClickedCallback;
            playerUIController.BookmarkClickedEvent += BookmarkClickedCallback;

            playerUIController.PrevStepClickedEvent -= PrevStepClickedCallback;
            playerUIController.PrevStepClickedEvent += PrevStepClickedCallback;

            playerUIController.NextStepClickedEvent -= NextStepClickedCallback;
            playerUIController.NextStepClickedEvent += NextStepClickedCallback;

            // Top of the slider in screen space minus 5% of the screen height, clamped to [0,
            // Screen.height]. On a 2000-pixel screen, yMax 300 gives 300 - 100 = 200, and yMax 80
            // gives -20, clamped to 0.
            SliderHeight = Mathf.Clamp(RectTransformToScreenSpace(SliderRectTransform).yMax -
                                       (Screen.height * 0.05f), 0, Screen.height);

            rightVsWrong.Init(SliderHeight);
            customization.Init(SliderHeight);

            // The reset button starts invisible and appears only after the UI is re-shown. This
            // line fails if Setup has not cached the CanvasGroup.
            _resetButtonCanvasGroup.alpha = 0;
            resetPositionButton.onClick.RemoveAllListeners();
            resetPositionButton.onClick.AddListener(ResetButtonPressed);
            
            bagNextButton.SetActive(false);

            soundButton.onClick.RemoveListener(ToggleSound);
            soundButton.onClick.AddListener(ToggleSound);
            soundButton.SetUserSetting(new SoundSetting());

            alwaysShowEOPButton.onClick.RemoveListener(ToggleAlwaysShowEOPMode);
            alwaysShowEOPButton.onClick.AddListener(ToggleAlwaysShowEOPMode);
            // The default comes from the app config and is assigned before the stored user setting
            // is attached.
            alwaysShowEOPButton.defaultOn = DbixApplication.Instance.DbixAppConfig.FullscreenEopDefaultOn;
            alwaysShowEOPButton.SetUserSetting(new EOPSetting());
            // On a four-plus SKU, auto full-screen EOP is forced on and its toggle hidden.
            ToggleAutoEopButton(DbixApplication.Instance.IsFourPlusSku());

            // Removed before it is added, so the hold opens the info panel once however many paths
            // were entered.
            settingsButton.HoldEvent -= OpenInfoPanel;
            settingsButton.HoldEvent += OpenInfoPanel;

            // ExitPlayerCallback removes this subscription again, so it lasts one visit to a path.
            _brickBag.OpenBagFinishedEvent += OpenBagFinishedCallback;
            // A path already completed on entry does not get the first-time celebration.
            _firstTimeCompleting = !pathInfo.PathProgress.completed;
            _firstTimePlayVideo = false;

            DbixApplication.Instance.StepCamera.RenderingCamera?.ToggleVisible(true);
            _brickBag.SetupPathInfo(pathInfo);
            fxController.gameObject.SetActive(true);

            // Christmas-franchise paths start the step music only on a fresh path, and turn snow
            // on.
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                if (!pathInfo.PathProgress.started)
                    DbixApplication.Instance.AudioManager.PlayStepMusic(pathInfo.IsModular && DbixApplication.Instance.IsOcelot());
                SnowController.Instance.ToggleSnow(true);
            }

            InitDoneEvent?.Invoke();
        }

        /// <summary>
        /// With on, the toggle's parent is hidden and auto full-screen EOP is forced. Otherwise
        /// both the EOP manager flag and the animator follow the toggle's current state.
        /// </summary>
        public void ToggleAutoEopButton(bool on)
        {
            alwaysShowEOPButton.transform.parent.gameObject.SetActive(!on);
            if (on)
            {
                DbixApplication.Instance.DbixUI.EopManager.SetAutoFullScreenFlag(true);
                animator.SetBool(UIAnimationController.ANIM_AUTO_EOP, true);
            }
            else
            {
                DbixApplication.Instance.DbixUI.EopManager.SetAutoFullScreenFlag(alwaysShowEOPButton.IsOn());
                animator.SetBool(UIAnimationController.ANIM_AUTO_EOP, alwaysShowEOPButton.IsOn());
            }
        }

        /// <summary>
        /// Clears all augmentation widgets before stepping back, then lets the player continue.
        /// </summary>
        private void PrevStepClickedCallback(System.Action onComplete)
        {
            HideStepAugmentation();
            HideRightVsWrong();
            HideCustomize();

            if (onComplete != null)
                onComplete();
        }

        /// <summary>
        /// With auto full-screen EOP on, augmentations are left for ShowFullScreenEOP to handle. If
        /// a sub-build was just mounted, the camera animation stops, the pay-attention widget
        /// closes, the sub-build is celebrated, and only then is the step allowed to continue.
        /// </summary>
        private void NextStepClickedCallback(System.Action onComplete)
        {
            if (!DbixApplication.Instance.DbixUI.EopManager.AutoFullScreenOn)
            {
                HideStepAugmentation();
                HideRightVsWrong();
                HideCustomize();
            }

            if (_lastMountingStep != null)
            {
                DbixApplication.Instance.StepCamera.StopCameraAnimation();
                MinimizePayAttention(() =>
                    ShowSubbuildComplete(_lastMountingStep, () =>
                    {
                        // Cleared only after the celebration ends, so a second click during it
                        // still sees the mount.
                        _lastMountingStep = null;
                        onComplete?.Invoke();
                    })
                );
            }
            else
            {
                MinimizePayAttention(() => onComplete?.Invoke());
            }
        }

        /// <summary>
        /// Runs action after the pay-attention widget closes, or right away when there is no
        /// controller.
        /// </summary>
        private void MinimizePayAttention(System.Action action)
        {
            if (PayAttentionController != null)
                PayAttentionController.CloseWidget(() => action?.Invoke());
            else
                action?.Invoke();
        }

        private void BookmarkClickedCallback()
        {
            BookmarkClicked = true;
        }

        /// <summary>
        /// Builds a world-space rect from the RectTransform. Size is rect size times lossyScale;
        /// the origin is position minus size times pivot. A 1000x200 rect at scale 1 with pivot
        /// (0.5, 0) at (540, 0) gives x 40, y 0 and yMax 200.
        /// </summary>
        private Rect RectTransformToScreenSpace(RectTransform rectTransform)
        {
            var size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
            return new Rect((Vector2)rectTransform.position - (size * rectTransform.pivot), size);
        }

        /// <summary>
        /// Called before Init. It hooks the exit-player callback, and a lambda on
        /// ExitToParentAppEvent unhooks it. It caches the reset button's CanvasGroup and leaves the
        /// panel inactive.
        /// </summary>
        public void Setup()
        {
            DbixApplication.Instance.ExitPlayerEvent -= ExitPlayerCallback;
            DbixApplication.Instance.ExitPlayerEvent += ExitPlayerCallback;
            DbixApplication.Instance.ExitToParentAppEvent += () =>
            {
                DbixApplication.Instance.ExitPlayerEvent -= ExitPlayerCallback;
            };

            if (_resetButtonCanvasGroup == null)
                _resetButtonCanvasGroup = resetPositionButton.GetComponentInParent<CanvasGroup>();

            gameObject.SetActive(false);
            
            if (customization)
            {
                customization.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows or hides the model's bricks, the rendering camera and the panel buttons together,
        /// and reports the state to the application.
        /// </summary>
        public void Show(bool show)
        {
            DbixApplication.Instance.Player.ShowBricks(show);
            DbixApplication.Instance.StepCamera.RenderingCamera?.ToggleVisible(show);

            DbixApplication.Instance.UiStateChanged(show);
            
            ShowButtons(show);
        }

        /// <summary>
        /// Acts only while the path-complete coroutine runs. It stops the coroutine and restores
        /// what the coroutine's end would restore (input, animator lock flag, fake panel). It also
        /// finalizes confetti, stops the sound, hides the complete button and re-enables raycasts
        /// on the Next button.
        /// </summary>
        private void CheckSkipPathCompleteAnimation()
        {
            if (_pathCompleteCoroutine != null)
            {
                playerUIController.SetPathCompleteButtonInteractable(false);
                playerUIController.TogglePathCompleteButton(false, false);
                playerUIController.nextStepButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
                StopCoroutine(_pathCompleteCoroutine);
                fxController.FinalizeConfetti();
                _pathCompleteCoroutine = null;
                DbixApplication.Instance.AudioManager.StopOnModelCompleteSound();
                fakeTopRightPanel.SetActive(false);
                InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
                animator.SetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT, false);
            }
        }

        /// <summary>
        /// Ignored while the slider moves. The first press plays the path video when one exists
        /// (AVPro stream or clip); a press with _firstTimePlayVideo set, or one with no video,
        /// exits. For a path with a clip: press 1 plays it and sets the flag, press 2 clears it and
        /// calls ExitPath.
        /// </summary>
        private void PathCompleteButtonPressed(PathInfo pathInfo)
        {
            if (IsSliding())
                return;

            CheckSkipPathCompleteAnimation();
            playerUIController.nextStepButton.interactable = true;

            if (VideoPlayerBase.PLAY_STREAM)
            {
                if (_stepVideoPlayerAVPro && pathInfo.PathDraft.PathVideoData.HasVideoData() && !_firstTimePlayVideo)
                {
                    _firstTimePlayVideo = true;
                    _stepVideoPlayerAVPro.LoadVideo(pathInfo.PathDraft.PathVideoData);
                }
                else
                {
                    _firstTimePlayVideo = false;
                    ExitPath();
                }
            }
            else
            {
                if (pathInfo.PathDraft.PathVideoAsset?.Clip != null && !_firstTimePlayVideo)
                {
                    _firstTimePlayVideo = true;
                    stepVideoPlayer.PlayVideoClip(pathInfo.PathDraft.PathVideoAsset.Clip);
                }
                else
                {
                    _firstTimePlayVideo = false;
                    ExitPath();
                }
            }
        }

        /// <summary>
        /// Leaves the path from any state. It cuts the celebration short, hides bag and
        /// augmentations, and tracks an early exit only when the path is neither completed nor on
        /// its last step. Then it clears icons, stops Christmas effects and hands over to
        /// ExitPlayer.
        /// </summary>
        private void ExitPath()
        {
            CheckSkipPathCompleteAnimation();
            playerUIController.nextStepButton.interactable = true;
            DbixApplication.Instance.AudioManager.PlayGenericClickSound(true);
            ShowingBag = false;
            _brickBag.ResetCameraSettings();
            HideStepAugmentation();
            HideRightVsWrong();
            HideCustomize();

            if (!DbixApplication.Instance.Player.PathProgress.completed &&
                !DbixApplication.Instance.Player.IsLastStep)
            {
                TrackingDBIX.Instance.TrackCustomExitStep();
            }

            iconsPanel.ToggleShooterIcon(false);
            iconsPanel.ToggleStickerIcon(false);
            iconsPanel.ToggleRotateIcon(false);

            if (DbixApplication.Instance.IsXmasFranchise())
            {
                DbixApplication.Instance.AudioManager.StopStepMusic();
                SnowController.Instance.ToggleSnow(false);
            }

            DbixApplication.Instance.ExitPlayer();
            fxController.Cleanup();
            fxController.gameObject.SetActive(false);
            HapticFeedback.VibrateWeak();

            // Force unlockAll
            InputManager.Instance.ResetAllLocks();
        }

        /// <summary>
        /// Leaves the bag view and exits the player; only the bag flag and bag camera are reset
        /// here.
        /// </summary>
        private void BrickBagBackButtonPressed()
        {
            ShowingBag = false;
            _brickBag.ResetCameraSettings();
            DbixApplication.Instance.ExitPlayer();
        }

        private void ResetButtonPressed()
        {
            ResetCamera();
        }

        /// <summary>
        /// Returns the main-zone camera to its start view and fades the reset button out, since
        /// there is nothing left to reset.
        /// </summary>
        public void ResetCamera(bool animated = true)
        {
            DbixApplication.Instance.StepCamera.ResetCamera(InputManager.Zone.MAIN, animated);
            FadeResetButton(false);
        }

        /// <summary>
        /// Handler for the application's exit-player event. It drops the pending sub-build,
        /// restores buttons, hides the reset button at once, unloads the path, removes the bag
        /// subscription made in Init, destroys the step info children and returns to the path list.
        /// </summary>
        private void ExitPlayerCallback()
        {
            _lastMountingStep = null;

            ShowButtons();
            FadeResetButton(false, 0f);

            DbixApplication.Instance.Player.UnloadPath();
            _brickBag.OpenBagFinishedEvent -= OpenBagFinishedCallback;
            _brickBag.HideBag();

            foreach (Transform child in stepInfoPanel.transform)
            {
                Destroy(child.gameObject);
            }

            DbixApplication.Instance.DbixUI.ReturnToPaths();
        }

        /// <summary>
        /// Hiding also snaps the reset button to invisible, with zero duration.
        /// </summary>
        public void ShowButtons(bool show = true)
        {
            moreSettingsButton.gameObject.SetActive(show);
            exitBiButton.gameObject.SetActive(show);
            iconsPanel.gameObject.SetActive(show);
            bottomAreaPanel.gameObject.SetActive(show);
            
            if (!show)
                FadeResetButton(false, 0f);
        }

        /// <summary>
        /// Runs before each step change. A move to the last step locks all input; PostStepCallback
        /// unlocks it again.
        /// </summary>
        private void PreStepCallback(StepTransition stepTransition)
        {
            if (stepTransition.to.IsLast)
                InputManager.Instance.LockZones(InputManager.Zone.ALL);

            FadeResetButton(false);
            playerUIController.TogglePathCompleteButton(false, true);

            // Running sub-build confetti is cut off so it cannot overlap the next step.
            if (_confettiCoroutine != null)
            {
                StopCoroutine(_confettiCoroutine);
                fxController.FinalizeConfetti();
                _confettiCoroutine = null;
            }

            // Only a forward move that mounts a sub-build sets the pending step; any other move
            // clears it.
            if (stepTransition.IsForward && stepTransition.IsMountingSubBuild)
                _lastMountingStep = stepTransition.to;
            else
                _lastMountingStep = null;
        }

        /// <summary>
        /// If confetti is already running, a repeat request finishes it and continues at once.
        /// Otherwise sub-build and multi-build bricks are counted together. With the threshold at
        /// 10, 12 bricks on a step that is not next-to-last play medium confetti (12 is not above
        /// 20) at the center of their bounds; smaller builds continue right away.
        /// </summary>
        private void ShowSubbuildComplete(StepInfo stepInfo, System.Action onComplete)
        {
            if (_confettiCoroutine != null)
            {
                StopCoroutine(_confettiCoroutine);
                fxController.FinalizeConfetti();
                _confettiCoroutine = null;
                onComplete?.Invoke();
                return;
            }

            List<SceneBrick> brickList = new List<SceneBrick>(stepInfo.BricksInSubBuilds);
            brickList.AddRange(stepInfo.BricksInMultiBuilds);

            if (brickList.Count > minimumSmallConfettiBricks && !stepInfo.IsNextToLast)
            {
                // The list is non-empty here, because its count exceeds a threshold of at least 1.
                Bounds brickSubbuildBounds = brickList[0].GetBrickBounds();
                for (int i = 1; i < brickList.Count; i++)
                {
                    brickSubbuildBounds.Encapsulate(brickList[i].GetBrickBounds());
                }

                _confettiCoroutine = StartCoroutine(PlaySubbuildCompletedAnimation(
                        brickList.Count, brickSubbuildBounds.center, onComplete));
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// On the last step, marks the path completed once and tracks path and, when due, model
        /// completion. Then it plays the full celebration the first time, or every time if the
        /// config asks. Later visits only show the complete button.
        /// </summary>
        private void ShowPathComplete(StepInfo stepInfo)
        {
            if (stepInfo.IsLast)
            {
                if (!DbixApplication.Instance.Player.PathProgress.completed)
                {
                    var progresTracker = DbixApplication.Instance.BiProgressTracker;
                    DbixApplication.Instance.Player.PathProgress.completed = true;
                    TrackingDBIX.Instance.TrackCustomBuildCompletePath();
                    var submodelProg = progresTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel);

                    DbixApplication.Instance.Player.PathProgress.playedCompletedAnimation = false;

                    if (submodelProg.IsSubmodelCompleted() && !submodelProg.playedCompletedAnimation)
                    {
                        TrackingDBIX.Instance.TrackCustomBuildCompleteModel();
                    }
                }

                if (DbixApplication.Instance.DbixAppConfig.PathCompleteCelebrationAlways || _firstTimeCompleting)
                {
                    // Next-step taps are blocked during the celebration;
                    // CheckSkipPathCompleteAnimation unblocks them when it is cut short.
                    playerUIController.nextStepButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
                    playerUIController.TogglePathCompleteButton(true);
                    playerUIController.SetPathCompleteButtonInteractable(true);
                    _pathCompleteCoroutine = StartCoroutine(PlayPathCompleteAnimation());
                    fakeTopRightPanel.SetActive(true);
                }
                else
                    playerUIController.TogglePathCompleteButton(true);

                // With custom celebrations on and a first completion, the button is animated by
                // CustomCelebrationAnimationEnded instead.
                if (!DbixApplication.Instance.DbixAppConfig.UseCustomCelebrationEvents ||
                        DbixApplication.Instance.DbixAppConfig.UseCustomCelebrationEvents && !_firstTimeCompleting)
                    playerUIController.AnimateCompleteButton(true);

                _firstTimeCompleting = false;

                if (!DebugConfiguration.SkipShowShadows)
                    DbixApplication.Instance.StepCamera.GetComponent<DbixRenderingCamera>().ActivateShadows();
            }
            else
            {
                playerUIController.TogglePathCompleteButton(false);
            }

        }

        /// <summary>
        /// The subbuild sound plays first, then a 0.1 s wait, then confetti aimed at the bricks'
        /// center projected to screen pixels. onComplete runs once the confetti coroutine finishes.
        /// </summary>
        private IEnumerator PlaySubbuildCompletedAnimation(int subBuildSize, Vector3 target, System.Action onComplete)
        {
            DbixApplication.Instance.AudioManager.PlaySubbuildCompleteSound();

            // Wait to sync with sound effect
            yield return Utils.WaitCO(0.1f);

            fxController.SetTarget(DbixApplication.Instance.StepCamera.Camera.WorldToScreenPoint(target));
            yield return fxController.ShowConfetti(subBuildSize > minimumMediumConfettiBricks
                ? ConfettiType.Large : ConfettiType.Medium);

            onComplete?.Invoke();
        }

        /// <summary>
        /// With custom events, waits until CustomCelebrationAnimationEnded is called. Otherwise
        /// plays the model-complete sound, waits 1 s and plays large confetti at the default
        /// target.
        /// </summary>
        private IEnumerator PlayPathCompleteConfetti()
        {

            if (DbixApplication.Instance.DbixAppConfig.UseCustomCelebrationEvents)
            {
                _playingCustomConfettiAnimation = true;
                DbixApplication.Instance.StartPlayingCustomCelebrationAnimation();
                while (_playingCustomConfettiAnimation)
                {
                    yield return null;
                }
            }
            else
            {
                DbixApplication.Instance.AudioManager.PlayOnModelCompleteSound(false);
                // Wait to sync with sound effect
                yield return Utils.WaitCO(1f);

                fxController.ResetTarget();
                yield return fxController.ShowConfetti(ConfettiType.Large);
            }
        }

        /// <summary>
        /// Locks all input and sets the animator lock flag. On-demand rendering is started with
        /// false during the confetti and with true after it. The complete button is shown, then 0.4
        /// s pass before input is unlocked and the coroutine handle is cleared.
        /// </summary>
        private IEnumerator PlayPathCompleteAnimation()
        {
            animator.SetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT, true);
            InputManager.Instance.LockZones(InputManager.Zone.ALL);

            OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
            yield return PlayPathCompleteConfetti();

            DbixApplication.Instance.AudioManager.PlayCheckmark();
            if (!DbixApplication.Instance.DbixAppConfig.UseCustomCelebrationEvents ||
                    DbixApplication.Instance.DbixAppConfig.UseCustomCelebrationEvents && !_firstTimeCompleting)
                playerUIController.TogglePathCompleteButton(true, true);
            yield return new WaitForSeconds(0.4f);

            InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
            if (OnDemandRenderingController.Instance != null)
            {
                OnDemandRenderingController.Instance.StartOnDemandRendering(true);
            }
            animator.SetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT, false);

            _pathCompleteCoroutine = null;
            fakeTopRightPanel.SetActive(false);
        }

        /// <summary>
        /// Called from outside when the custom celebration ends. It releases the wait loop in
        /// PlayPathCompleteConfetti and animates the complete button.
        /// </summary>
        public void CustomCelebrationAnimationEnded()
        {
            _playingCustomConfettiAnimation = false;
            playerUIController.AnimateCompleteButton(true);
        }

        public bool IsSliding()
        {
            return playerUIController.Sliding;
        }

        /// <summary>
        /// Releases the lock that PreStepCallback placed on the move to the last step.
        /// </summary>
        private void PostStepCallback(StepTransition stepTransition)
        {
            if (stepTransition.to.IsLast)
            {
                InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
            }
        }

        /// <summary>
        /// ANIM_ANTI_FULL_EOP is set for any move that is not exactly one step forward, or while
        /// sliding. From 4 to 5 it is false; from 4 to 3 or 4 to 7 it is true.
        /// </summary>
        private void PreprocessStepCallback(StepTransition stepTransition)
        {
            animator.SetBool(UIAnimationController.ANIM_ANTI_FULL_EOP, stepTransition.to.Index - stepTransition.from.Index != 1 || playerUIController.Sliding);
            iconsPanel.ToggleRotateIcon(stepTransition.IsFlippedOver);
            iconsPanel.ToggleShooterIcon(false);
            iconsPanel.ToggleStickerIcon(false);

            // A step change always leaves any open bag state before bags are checked again.
            ShowingBag = false;
            _sceneBrickCount = stepTransition.to.EopBricks.Count;

            if (_isModularPath)
            {
                ShowFullScreenEOP();
                FinishedBagEvent?.Invoke();
            }
            else
            {
                CheckShowBag(stepTransition);
            }
        }

        /// <summary>
        /// Runs after a step has settled. Warning icons appear only on steps that are not last and
        /// have no augmentation. Augmented steps hide the exit and settings buttons and the
        /// non-modular slider. Then augmentations and the path-complete state are shown.
        /// </summary>
        private void FinalizedStepCallback(StepTransition stepTransition)
        {
            if (BookmarkClicked)
            {
                BookmarkClicked = false;
            }

            StepInfo toStep = stepTransition.to;
            iconsPanel.ToggleShooterIcon(!toStep.IsLast && toStep.HasDontShootInEye && !toStep.HasAugmentation);
            iconsPanel.ToggleStickerIcon(!toStep.IsLast && toStep.HasSticker && !toStep.HasAugmentation);

            exitBiButton.gameObject.SetActive(!toStep.HasAugmentation);
            settingsButton.gameObject.SetActive(!toStep.HasAugmentation);

            if (!_isModularPath)
                playerUIController.ShowSlider(!toStep.HasAugmentation);

            ShowStepAugmentation(toStep);
            ShowPathComplete(toStep);
        }

        /// <summary>
        /// The alignment background's callback unlocks the PREVNEXT zone, which
        /// SlidingEndedCallback locks for augmented steps. A step can open several widgets at once.
        /// </summary>
        public void ShowStepAugmentation(StepInfo stepInfo)
        {
            if (stepInfo.HasAlignmentValidation)
            {
                DbixApplication.Instance.StepCamera.alignmentBackground.Show(stepInfo,
                    () => InputManager.Instance.UnlockZones(InputManager.Zone.PREVNEXT));
            }
            if (stepInfo.HasRightVsWrong)
            {
                rightVsWrong.Show(stepInfo);
            }
            if (stepInfo.HasCustomization)
            {
                customization.Show(stepInfo);
            }
        }

        public void HideStepAugmentation()
        {
            DbixApplication.Instance.StepCamera.alignmentBackground.Hide();
        }

        public void HideRightVsWrong()
        {
            rightVsWrong.Hide();
        }

        public void HideCustomize()
        {
            customization.Hide();
        }

        /// <summary>
        /// Augmented steps lock MAIN and PREVNEXT before the player continues. Stepping off the
        /// last step stops the complete button animation.
        /// </summary>
        private void SlidingEndedCallback(StepInfo stepInfo, System.Action slideEndedProcessed)
        {
            if (stepInfo.HasAugmentation)
            {
                InputManager.Instance.LockZones(InputManager.Zone.MAIN);
                InputManager.Instance.LockZones(InputManager.Zone.PREVNEXT);
            }

            if (slideEndedProcessed != null)
                slideEndedProcessed();

            if (!stepInfo.IsLast && playerUIController.PathCompleteButtonActive)
                playerUIController.AnimateCompleteButton(false);
        }

        /// <summary>
        /// Decides between the brick bag and the EOP view, in this order: sliding, last or
        /// next-to-last after index 2, steps that never show bags, then the bag lookup. With a
        /// non-null extraAction, the first two early returns do nothing at all.
        /// </summary>
        private void CheckShowBag(StepTransition stepTransition, System.Action extraAction = null)
        {
            StepInfo toStep = stepTransition.to;

            if (playerUIController.Sliding)
            {
                if (extraAction == null)
                {
                    ShowFullScreenEOP();
                    FinishedBagEvent?.Invoke();
                }
                return;
            }

            // Index > 2 keeps very short paths in the bag checks. A last step at index 2 still
            // goes through them.
            if ((stepTransition.to.IsLast || stepTransition.to.IsNextToLast) && stepTransition.to.Index > 2)
            {
                if (extraAction == null)
                {
                    ShowFullScreenEOP();
                    FinishedBagEvent?.Invoke();
                }
                return;
            }

            int bagNumber = toStep.Bag;

            // Mini builds, steps without EOP and bag-less configs mark their bag as opened, so it
            // is not offered later.
            if (toStep.IsMiniBuild || toStep.DontShowEop || DbixApplication.Instance.DbixAppConfig.DisableBags)
            {
                if (bagNumber != -1 && !DbixApplication.Instance.BiProgressTracker.IsBagOpened(bagNumber))
                    DbixApplication.Instance.BiProgressTracker.BagOpened(bagNumber);

                extraAction?.Invoke();
                ShowFullScreenEOP();
                FinishedBagEvent?.Invoke();

                return;
            }

            bool hasLooseBricks = _brickBag.PathHasLooseBricks;
            // A first step with no bag but loose bricks searches ahead for a bag. It walks
            // chronological steps from this one up to, but not including, the parent's last step,
            // and stops at the first brick that belongs to a bag.
            if (bagNumber == -1 && toStep.Index == 0 && hasLooseBricks)
            {
                List<Step> steps = DbixApplication.Instance.BuildingInstruction.ChronologicalSteps;
                int i = toStep.ChronologicalIndex;
                while (i < toStep.Parent.LastStep.ChronologicalIndex && bagNumber == -1)
                {
                    List<Brick> bricks = steps[i].GetBricksFromInBricks();
                    bricks.AddRange(steps[i].GetBricksFromMultibuilds());
                    for (int j = 0; j < bricks.Count && bagNumber == -1; ++j)
                    {
                        Bag bag = DbixApplication.Instance.BuildingInstruction.GetBagForBrick(bricks[j]);
                        bagNumber = bag != null ? (int)bag.Number : -1;
                    }
                    ++i;
                }
            }

            // A bag is shown when it is unopened, or when moving forward into step 0 of a path
            // with loose bricks, even if that bag was opened before.
            if (bagNumber != -1 && (stepTransition.IsForward && toStep.Index == 0 && hasLooseBricks
                || !DbixApplication.Instance.BiProgressTracker.IsBagOpened(bagNumber)))
            {
                if (DbixApplication.Instance.DbixUI.EopManager.AutoFullScreenOn)
                    animator.SetBool(UIAnimationController.ANIM_OPEN_BAG, true);

                ShowBag(toStep, bagNumber, extraAction);
                return;
            }

            extraAction?.Invoke();
            ShowFullScreenEOP();
            FinishedBagEvent?.Invoke();
        }

        /// <summary>
        /// Hands the screen to the bag. Snow and camera gestures are off, the EOP is inactive and
        /// scene UI is hidden except the exit button. OpenBagFinishedCallback reverses each of
        /// these.
        /// </summary>
        private void ShowBag(StepInfo stepInfo, int bagNumber, System.Action extraAction = null)
        {
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                SnowController.Instance.ToggleSnow(false);
            }

            _finishOpenBagAction = extraAction;

            ShowingBag = true;

            DbixApplication.Instance.StepCamera.RegisterGestures(false);
            DbixApplication.Instance.DbixUI.EopManager.SetActive(false);

            Show(false);

            exitBiButton.gameObject.SetActive(true);

            _brickBag.ShowBag(stepInfo, bagNumber);
            bagNextButton.SetActive(true);
        }

        /// <summary>
        /// Restores what ShowBag turned off, then continues exactly as for a step without a bag.
        /// The stored extra action runs last.
        /// </summary>
        private void OpenBagFinishedCallback()
        {
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                SnowController.Instance.ToggleSnow(true);
            }

            bagNextButton.SetActive(false);
            ShowingBag = false;

            Show(true);
            DbixApplication.Instance.StepCamera.RegisterGestures();
            DbixApplication.Instance.DbixUI.EopManager.SetActive(true);
            ShowFullScreenEOP();
            FinishedBagEvent?.Invoke();
            animator.SetBool(UIAnimationController.ANIM_OPEN_BAG, false);

            _finishOpenBagAction?.Invoke();
        }

        /// <summary>
        /// Opens full-screen EOP only in auto mode, when the target step has EOP bricks, the slider
        /// is still, the player is moving forward and the view is not already full screen.
        /// Otherwise it hides every augmentation and leaves the EOP as it is.
        /// </summary>
        private void ShowFullScreenEOP()
        {
            if (DbixApplication.Instance.DbixUI.EopManager.AutoFullScreenOn &&
                _sceneBrickCount > 0 &&
                !playerUIController.Sliding &&
                DbixApplication.Instance.Player.TargetStep > DbixApplication.Instance.Player.CurrentStep &&
                DbixApplication.Instance.DbixUI.EopManager.State != LEGO.DBIX.UI.EOP.EopManager.EopState.FULLSCREEN)
            {
                HideRightVsWrong();
                HideCustomize();
                DbixApplication.Instance.DbixUI.EopManager.ClickFullScreenEop(false);
            }
            else
            {
                HideStepAugmentation();
                HideRightVsWrong();
                HideCustomize();
                DbixApplication.Instance.DbixUI.EopManager.LetEopUnchanged();
            }
        }

        /// <summary>
        /// Drives three animator flags, the hidden audio buttons, tracking and the EOP manager from
        /// the toggle's new state.
        /// </summary>
        private void ToggleAlwaysShowEOPMode()
        {
            bool show = alwaysShowEOPButton.IsOn();

            animator.SetBool(UIAnimationController.ANIM_FULL_EOP, show);
            animator.SetBool(UIAnimationController.ANIM_AUTO_EOP, show);
            animator.SetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP, show);

            DbixApplication.Instance.AudioManager.ToggleHiddenButtons(show);

            TrackingDBIX.Instance.TrackCustomBigScreenEOP(show);

            DbixApplication.Instance.DbixUI.EopManager.SetAutoFullScreenFlag(show);
        }

        public void SetEopAlpha(float alpha)
        {
            AlwaysOnEOPAnimatorImage.UpdateAlpha(alpha);
        }

        /// <summary>
        /// Sets a global shader float, so every material reading SHADER_FADE changes, not just the
        /// EOP.
        /// </summary>
        public void SetEopFade(float alpha)
        {
            Shader.SetGlobalFloat(LEGO.ModelSDK.Constants.SHADER_FADE, alpha);
        }

        /// <summary>
        /// The toggle's state switches both the hidden audio buttons and the audio itself, and is
        /// tracked.
        /// </summary>
        private void ToggleSound()
        {
            var on = soundButton.IsOn();
            DbixApplication.Instance.AudioManager.ToggleHiddenButtons(on);
            DbixApplication.Instance.AudioManager.ToggleAudio(on);
            TrackingDBIX.Instance.TrackCustomSoundEffect(on);
        }

        private void OpenInfoPanel()
        {
            ToggleInfoPanel(true);
        }

        /// <summary>
        /// Opening locks the EOP input zone, shows the panel, turns gestures off for this panel and
        /// the camera, and makes the canvas non-interactive. Closing reverses all of these; hiding
        /// the panel object is left to the panel itself.
        /// </summary>
        private void ToggleInfoPanel(bool enable)
        {
            canvasScaler.enabled = enable;

            if (enable)
            {
                InputManager.Instance.LockZones(InputManager.Zone.EOP);
                infoPanel.gameObject.SetActive(true);
                TrackingDBIX.Instance.TrackStateInfoScreen();
            }
            else
            {
                InputManager.Instance.UnlockZones(InputManager.Zone.EOP);
            }

            RegisterGestures(!enable);
            DbixApplication.Instance.StepCamera.RegisterGestures(!enable);
            GetComponent<CanvasGroup>().interactable = !enable;
        }

        /// <summary>
        /// Registering is guarded by _gesturesRegistered, so repeated calls add handlers once.
        /// Unregistering always removes them, which is harmless when they are absent. The compiler
        /// picks each AnimateShowHideUI overload by matching the event's delegate type.
        /// </summary>
        public void RegisterGestures(bool register = true)
        {
            if (register)
            {
                if (!_gesturesRegistered)
                {
                    InputManager.Instance.AnyTouchEnterRecognized += AnyTouchEnterRecognized;
                    InputManager.Instance.PanGestureRecognized += AnimateShowHideUI;
                    InputManager.Instance.SwipeGestureRecognized += AnimateShowHideUI;
                    InputManager.Instance.PinchGestureRecognized += AnimateShowUI;
                    InputManager.Instance.AnyTouchExitRecognized += AnyTouchExitRecognized;
                }

                _gesturesRegistered = true;
            }
            else
            {
                InputManager.Instance.AnyTouchEnterRecognized -= AnyTouchEnterRecognized;
                InputManager.Instance.PanGestureRecognized -= AnimateShowHideUI;
                InputManager.Instance.SwipeGestureRecognized -= AnimateShowHideUI;
                InputManager.Instance.PinchGestureRecognized -= AnimateShowUI;
                InputManager.Instance.AnyTouchExitRecognized -= AnyTouchExitRecognized;

                _gesturesRegistered = false;
            }
        }

        /// <summary>
        /// A touch that starts in the EOP zone suppresses hide-on-gesture until it ends.
        /// </summary>
        private void AnyTouchEnterRecognized(InputManager.Zone zone, Vector2 position)
        {
            if (zone.HasFlag(InputManager.Zone.EOP))
            {
                _ignoreTouchGestures = true;
                return;
            }
        }

        /// <summary>
        /// Every touch end clears the suppression. Only touches in the main zone re-show the UI,
        /// using the unhide-from-pinch-rotate animation state.
        /// </summary>
        private void AnyTouchExitRecognized(InputManager.Zone zone, Vector2 position)
        {
            _ignoreTouchGestures = false;

            if (!zone.HasFlag(InputManager.Zone.MAIN))
                return;

            AnyTouchEndedEvent?.Invoke();
            AnimateShowHideUI(true, true, UIAnimationController.ANIM_UNHIDE_FROM_PINCH_ROTATE);
        }

        /// <summary>
        /// A main-zone gesture that is not suppressed hides the UI and reports that a rotate
        /// gesture started.
        /// </summary>
        private void AnimateShowHideUI(InputManager.Zone zone, Vector2 delta)
        {
            if (!zone.HasFlag(InputManager.Zone.MAIN))
                return;

            if (_ignoreTouchGestures)
                return;

            RotateGestureStartedEvent?.Invoke();
            AnimateShowHideUI(false);
        }

        /// <summary>
        /// Same rule as the Vector2 overload, for events that report a Vector3 delta.
        /// </summary>
        private void AnimateShowHideUI(InputManager.Zone zone, Vector3 delta)
        {
            if (!zone.HasFlag(InputManager.Zone.MAIN))
                return;

            if (_ignoreTouchGestures)
                return;

            RotateGestureStartedEvent?.Invoke();
            AnimateShowHideUI(false);
        }

        /// <summary>
        /// A main-zone pinch hides the UI, like the other gestures, and raises the pinch event.
        /// </summary>
        private void AnimateShowUI(InputManager.Zone zone, float delta, Vector2 position)
        {
            if (!zone.HasFlag(InputManager.Zone.MAIN))
                return;

            if (_ignoreTouchGestures)
                return;

            PinchGestureStartedEvent?.Invoke();
            AnimateShowHideUI(false);
        }

        /// <summary>
        /// While disabled, AnimateShowHideUI ignores every request, messages included.
        /// </summary>
        public void DisableShowHideUI(bool disable = true)
        {
            _allowShowHide = !disable;
        }

        /// <summary>
        /// Does nothing while a bag is shown, when the UI is already in the requested state, or
        /// when show/hide is disabled. Showing pulses showAnimationState, or ANIM_SHOW_UI when it
        /// is -1, and can fade the reset button in.
        /// </summary>
        private void AnimateShowHideUI(bool show = true, bool fadeReset = true, int showAnimationState = -1)
        {
            if (ShowingBag)
                return;

            if (_stateUIHidden && !show || (!_stateUIHidden && show))
                return;

            if (!_allowShowHide)
                return;

            if (show)
            {
                _stateUIHidden = false;
                animator.PulseTrigger(showAnimationState != -1 ? showAnimationState : UIAnimationController.ANIM_SHOW_UI);

                if (fadeReset)
                    FadeResetButton();
            }
            else
            {
                _stateUIHidden = true;
                animator.PulseTrigger(UIAnimationController.ANIM_HIDE_UI);
            }

            DbixApplication.Instance.UiStateChanged(show);
        }

        /// <summary>
        /// A fade starts only from the opposite end state: fade-out only from full opacity, fade-in
        /// only from zero. For example, if a fade-in has reached alpha 0.6, a fade-out request
        /// returns here and the fade-in goes on. Interactivity is switched before the alpha
        /// animation begins.
        /// </summary>
        public void FadeResetButton(bool fadeIn = true, float duration = 0.5f)
        {
            if ((_resetButtonCanvasGroup.alpha < 1 - Mathf.Epsilon && !fadeIn) ||
                (_resetButtonCanvasGroup.alpha > Mathf.Epsilon && fadeIn))
            {
                return;
            }

            _resetButtonCanvasGroup.interactable = fadeIn;

            if (_fadeResetCoroutine != null)
            {
                StopCoroutine(_fadeResetCoroutine);
            }

            _fadeResetCoroutine = StartCoroutine(FadeResetButtonAlpha(fadeIn, duration));
        }

        /// <summary>
        /// Moves alpha linearly from the end state toward the target by frame time divided by
        /// duration, starting one frame later. At 0.5 s and 60 fps that is about 30 frames. With
        /// duration 0 and a nonzero frame time, progress becomes infinite, clamps to 1 and jumps in
        /// one frame.
        /// </summary>
        private IEnumerator FadeResetButtonAlpha(bool fadeIn, float duration)
        {
            float progress = 0;

            float startAlpha = fadeIn ? 0 : 1;
            float targetAlpha = fadeIn ? 1 : 0;

            if ((fadeIn && targetAlpha - Mathf.Epsilon < _resetButtonCanvasGroup.alpha) ||
                    (!fadeIn && targetAlpha + Mathf.Epsilon > _resetButtonCanvasGroup.alpha))
            {
                yield break;
            }

            while (progress < 1)
            {
                yield return null;

                progress += Time.deltaTime / duration;
                progress = Mathf.Clamp01(progress);

                _resetButtonCanvasGroup.alpha = startAlpha + (targetAlpha - startAlpha) * progress;
            }
        }

        /// <summary>
        /// Both messages carry a bool in args[0]. MSG_TOGGLE_UI calls AnimateShowHideUI with
        /// fadeReset = !show, so showing via a message leaves the reset button hidden.
        /// MSG_TOGGLE_ANIM_INPUT_LOCK sets the animator's input-lock flag.
        /// </summary>
        public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
        {
            switch (message)
            {
                case DbixMessages.MessageType.MSG_TOGGLE_UI:
                {
                    bool show = (bool) args[0];
                    AnimateShowHideUI(show, !show);
                }
                break;
                case DbixMessages.MessageType.MSG_TOGGLE_ANIM_INPUT_LOCK:
                {
                    bool on = (bool) args[0];
                    animator.SetBool(UIAnimationController.ANIM_DISABLE_LOCK_UNLOCK_INPUT, on);
                }
                break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Query messages get no answer from this panel; both overloads return null.
        /// </summary>
        public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message,
            params object[] args)
        {
            return null;
        }

        public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            return null;
        }
    }
}
