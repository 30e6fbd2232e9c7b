/*
 * Shows a "pay attention" widget for build steps whose StepInfo carries pay-attention data. Start
 * subscribes to application events only when PayAttentionEnabled is set. Player setup then
 * subscribes to step events: a pre-step, player exit, animated transition or edit-mode entry
 * closes the widget, and a post-step or edit-mode exit opens it. Opening renders a snapshot from
 * the step's configured camera pose into a RenderTexture with ghosting forced on, restores the
 * camera, places focus circles for the main view, waits, then animates the button and window in.
 * Update hides the window while the step camera is far from the step pose, and Close/Cleanup
 * release the texture, stop coroutines and destroy everything that was created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using LEGO.Base;
using LEGO.DBIX.MiscStepsData;
using LEGO.ModelSDK;
using LEGO.DBIX.UI;
using LEGO.ModelSDK.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug =  UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;

namespace LEGO.DBIX.PayAttention
{
    /// <summary>
    /// Also receives transition, edit-mode and settings-menu messages through IDbixMessageReceiver;
    /// both get-message handlers return null.
    /// </summary>
    public class PayAttentionWidgetController : MonoBehaviour, IDbixMessageReceiver
    {
        /// <summary>
        /// Parent of the created button, window and focus circles; its CanvasGroup alpha fades the
        /// whole widget, and it is hidden at Start and on Close.
        /// </summary>
        [SerializeField]
        private GameObject rootObject;
        [SerializeField]
        private Canvas canvas;
        /// <summary>
        /// Prefab tables, indexed by the step's buttonPrefabId, windowPrefabId and
        /// focusAreaPrefabId.
        /// </summary>
        [SerializeField]
        private PayAttentionSO payAttentionSo;
        /// <summary>
        /// Its canvas group serves as a temporary parent in SetFocusAreasParent, so that anchored
        /// positions are read relative to it.
        /// </summary>
        [SerializeField]
        private CanvasGroupSO stepsCanvasSO;
        [Header("Show animation parameters")]
        [SerializeField]
        private AnimationCurve showAnimationCurve;
        [SerializeField]
        private float showAnimationTime;

        [Header("Shrink/Restore button animation parameters")]
        [SerializeField, Range(0, 1)]
        private float scaleButton;
        [SerializeField]
        private AnimationCurve scaleButtonAnimationCurve;
        [SerializeField]
        private float scaleButtonAnimationTime;

        [Header("Hide/Show button animation parameters")]
        [SerializeField]
        private AnimationCurve hideButtonAnimationCurve;
        [SerializeField]
        private float hideButtonAnimationTime;

        [Header("Show/Hide hint image")]
        [SerializeField]
        private AnimationCurve showHintImageAnimationCurve;
        [SerializeField]
        private float showHintImageAnimationTime;

        /// <summary>
        /// Seconds between taking the snapshot and showing the widget.
        /// </summary>
        [SerializeField]
        private float waitBeforeShowing = 0.5f;

        // Variables to store necessary references
        private RenderTexture _renderTexture;
        /// <summary>
        /// Step camera position at the last movement check; Update compares against it to skip
        /// frames in which the camera is still.
        /// </summary>
        private Vector3 _lastStepCameraPosition = Vector3.zero;
        /// <summary>
        /// Root screen position taken when the widget is shown; Update hides the window once the
        /// root is more than 100 units away from it.
        /// </summary>
        private Vector3 _widgetInitialScreenPosition = Vector3.zero;
        /// <summary>
        /// Camera pose of the current step, used as the baseline for the distance check; while it
        /// is null, Update does nothing.
        /// </summary>
        private StepCameraData _stepCameraData;
        private GameObject _frameContainer;
        private GameObject _buttonContainer;
        private Toggle _importantPartButton;
        private bool _widgetActive;
        private StepInfo _step;
        /// <summary>
        /// Filled first with the snapshot's focus circles and then with those of the main view;
        /// DeleteFocusCircles empties it.
        /// </summary>
        private readonly List<GameObject> _focusCircles = new List<GameObject>();
        private LEGO.DBIX.MiscStepsData.PayAttentionStep _payAttentionStep;
        /// <summary>
        /// Starts true; ToggleWidgetWindow animates only when the requested value differs from this
        /// flag.
        /// </summary>
        private bool _widgetWindowVisible = true;
        private bool _hintImageVisible = true;
        /// <summary>
        /// Handles kept so that a new animation or open can stop the one already running.
        /// </summary>
        private Coroutine _coToggleHintImage;
        private Coroutine _coWidgetWindow;
        private Coroutine _coOpenWidget;
        /// <summary>
        /// Ghosting state of the rendering camera before the snapshot forced it on; Close puts this
        /// state back.
        /// </summary>
        private bool _isGhostFeatureActive;

        private void Start()
        {
            // The root stays hidden until OpenCoroutine has a snapshot ready.
            rootObject.SetActive(false);

            if (DbixApplication.Instance.DbixAppConfig.PayAttentionEnabled)
            {
                // Removing the handlers before adding them keeps them from being attached twice.
                UnregisterApplicationEvents();
                RegisterApplicationEvents();

                RegisterForMessages(true);
            }
            else
            {
                // With the feature off, the whole object is disabled, so Update and the message
                // handlers never run.
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Removes every subscription before the texture and the created objects are released.
            UnregisterApplicationEvents();
            UnregisterPlayerEvents();
            RegisterForMessages(false);

            Cleanup();
        }

        #region Events

        private void RegisterApplicationEvents()
        {
            DbixApplication.Instance.PlayerSetupFinishedEvent += EntryPlayerCallback;
            DbixApplication.Instance.ExitPlayerEvent += ExitPlayerCallback;
        }

        private void UnregisterApplicationEvents()
        {
            DbixApplication.Instance.PlayerSetupFinishedEvent -= EntryPlayerCallback;
            DbixApplication.Instance.ExitPlayerEvent -= ExitPlayerCallback;
        }

        private void RegisterPlayerEvents()
        {
            // Unsubscribing first stops the step handlers from stacking if player setup finishes
            // more than once.
            UnregisterPlayerEvents();
            DbixApplication.Instance.Player.PostStepEvent += PostStepCallback;
            DbixApplication.Instance.Player.PreStepEvent += PreStepCallback;
        }

        private void UnregisterPlayerEvents()
        {
            // Unity's implicit bool check skips this when no player exists, for example on
            // OnDestroy before any path was entered.
            if (DbixApplication.Instance.Player)
            {
                DbixApplication.Instance.Player.PostStepEvent -= PostStepCallback;
                DbixApplication.Instance.Player.PreStepEvent -= PreStepCallback;
            }
        }

        private void RegisterForMessages(bool register)
        {
            if (register)
            {
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_EDIT_MODE_ENTER);
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_EDIT_MODE_EXIT);
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_SETTINGS_MENU_CLOSED);
            }
            else
            {
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_EDIT_MODE_ENTER);
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_EDIT_MODE_EXIT);
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_SETTINGS_MENU_CLOSED);
            }
        }

        private void EntryPlayerCallback(PathInfo pathInfo)
        {
            // The path info is not used; setup only subscribes to the step events.
            RegisterPlayerEvents();
        }

        private void ExitPlayerCallback()
        {
            UnregisterPlayerEvents();
            Close();
        }

        private void PostStepCallback(StepTransition stepTransition)
        {
            // Post-step opens the target step, and PreStepCallback closes the previous one, so
            // each transition builds the widget anew.
            Open(stepTransition.to);
        }

        private void PreStepCallback(StepTransition stepTransition)
        {
            Close();
        }

        #endregion Events


        /// <summary>
        /// Releases what Open created and stops every coroutine, including an OpenCoroutine still
        /// waiting to show. It clears _stepCameraData so Update goes idle, but it leaves
        /// _widgetActive and the root's visibility to Close.
        /// </summary>
        private void Cleanup()
        {
            if (_renderTexture != null)
            {
                _renderTexture.Release();
                _renderTexture = null;
            }
            StopAllCoroutines();


            if (_importantPartButton != null)
            {
                _importantPartButton.onValueChanged.RemoveAllListeners();
                _importantPartButton = null;
            }
            if (_frameContainer != null)
            {
                Destroy(_frameContainer);
                _frameContainer = null;
            }
            if (_buttonContainer)
            {
                Destroy(_buttonContainer);
                _buttonContainer = null;
            }
            DeleteFocusCircles();

            _stepCameraData = null;
        }

        private void Update()
        {
            // Runs only while the widget is active and a step pose is known.
            if (DbixApplication.Instance.DbixAppConfig.PayAttentionEnabled && IsWidgetActive() && _stepCameraData != null)
            {
                // only update if the camera has moved
                var distanceToCameraStep = Vector3.Distance(_lastStepCameraPosition, DbixApplication.Instance.StepCamera.transform.position);
                // Skips the repositioning and visibility checks on frames where the step camera
                // stayed still.
                if (distanceToCameraStep > Mathf.Epsilon)
                {
                    UpdateWidgetPosition();
                    UpdateWidgetPivot();

                    var t = DbixApplication.Instance.StepCamera.transform;
                    var cameraPosition = t.position;

                    var dist = Vector3.Distance(_stepCameraData.position, cameraPosition);

                    //check if the camera has moved too far away from the initial position
                    if (dist > _stepCameraData.position.magnitude / 10f * 4f ||
                        Vector3.Distance(_widgetInitialScreenPosition, rootObject.GetComponent<RectTransform>().position) >
                        100f)
                    {
                        // Calling this on every moving frame is harmless, because
                        // ToggleWidgetWindow only animates when the value changes.
                        ToggleWidgetWindow(false);
                    }
                    else
                    {
                        ToggleWidgetWindow(true);
                    }

                    _lastStepCameraPosition = DbixApplication.Instance.StepCamera.transform.position;
                }
            }
        }

        private void Open(StepInfo step)
        {
            // The step is stored even without pay-attention data, so leaving edit mode reopens
            // whatever step was last entered.
            _step = step;
            if (step.HasPayAttention)
            {
                _widgetActive = true;

                // A previous open still in progress is stopped, so only one snapshot sequence runs
                // at a time.
                if (_coOpenWidget != null)
                {
                    StopCoroutine(_coOpenWidget);
                }

                _coOpenWidget = StartCoroutine(OpenCoroutine(step));
            }
        }

        //this method uses the reference aspect ratio of the canvas and the parameter to calculate the new aspect ratio to apply
        private float GetAspectRatio(WindowAspectRatio windowAspectRatio)
        {
            var canvasRect = canvas.GetComponent<RectTransform>().rect;
            var rectAspectRatio = 1f;
            // An enum value not listed here keeps the ratio at 1, the same as Ratio1ON1.
            switch (windowAspectRatio)
            {
                case WindowAspectRatio.Ratio3ON4:
                    rectAspectRatio = 3f / 4;
                    break;
                case WindowAspectRatio.Ratio4ON3:
                    rectAspectRatio = 4f / 3;
                    break;
                case WindowAspectRatio.Ratio9ON16:
                    rectAspectRatio = 9f / 16;
                    break;
                case WindowAspectRatio.Ratio16ON9:
                    rectAspectRatio = 16f / 9;
                    break;
                case WindowAspectRatio.Ratio1ON1:
                    rectAspectRatio = 1f;
                    break;
            }

            // The ratio is scaled by the canvas shape because the height is used as a fraction of
            // the canvas height. Example: Ratio1ON1 on a 1920x1080 canvas gives 1.778; a width of
            // 0.3 then gives a height of 0.533, or 576x576 units, a square.
            return rectAspectRatio * canvasRect.width / canvasRect.height;
        }

        private IEnumerator OpenCoroutine(StepInfo step)
        {
            // Kept as the baseline for Update's distance check.
            _stepCameraData = step.CameraData;

            // getting step info
            _lastStepCameraPosition = DbixApplication.Instance.StepCamera.transform.position;
            _payAttentionStep = step.PayAttention;
            // Window sizes are fractions of the screen, and a zero width falls back to 0.3.
            var width = Mathf.Approximately(_payAttentionStep.windowSize.x, 0) ? 0.3f : _payAttentionStep.windowSize.x;
            var height = 0.3f;
            // A zero height falls back to 0.3 even when useAspectRatio is set; the aspect ratio
            // only replaces a non-zero height.
            if (Mathf.Approximately(_payAttentionStep.windowSize.y, 0))
            {
                height = 0.3f;
            }
            else
            {
                height = _payAttentionStep.useAspectRatio ? width * GetAspectRatio(_payAttentionStep.aspectRatio) : _payAttentionStep.windowSize.y;
            }

            // Centres the snapshot viewport; a width of 0.3 gives x = 0.35.
            var mainX = (1f - width) / 2;
            var mainY = (1f - height) / 2;
            var mainViewportRect = new Rect(mainX, mainY, width, height);
            // A step with a non-empty id renders to the full viewport instead.
            if (!string.IsNullOrEmpty(_payAttentionStep.id))
            {
                mainViewportRect = new Rect(0, 0, 1, 1);
            }

            // creating the elements we need to display in the widget
            if (_payAttentionStep.buttonPrefabId >= 0)
            {
                // A negative buttonPrefabId creates no button, and UpdateWidgetPosition then moves
                // nothing.
                _buttonContainer = Instantiate(payAttentionSo.buttonPrefabs[_payAttentionStep.buttonPrefabId], rootObject.transform);
                _importantPartButton = _buttonContainer.GetComponent<Toggle>();
                _importantPartButton.onValueChanged.AddListener(ToggleCallback);
            }

            if (_payAttentionStep.windowPrefabId >= 0)
            {
                _frameContainer = Instantiate(payAttentionSo.windowPrefabs[_payAttentionStep.windowPrefabId], rootObject.transform);
                // Sibling index 0 puts the window behind the button within the root.
                _frameContainer.transform.SetSiblingIndex(0);
                var canvasRect = rootObject.GetComponent<RectTransform>().rect;
                // The window size is the size fraction times the root rect, so a 1920x1080 root at
                // 0.3 gives 576x324.
                _frameContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(canvasRect.width * width, canvasRect.height * height);
                // A window linked to the button is placed by UpdateWidgetPosition; otherwise it
                // keeps the fixed windowPosition set here.
                if (!_payAttentionStep.isWindowLinkedToButton)
                {
                    _frameContainer.GetComponent<RectTransform>().position = _payAttentionStep.windowPosition;
                }
            }

            //rendering scene for the widget
            var mainRenderingCamera = DbixApplication.Instance.StepCamera.RenderingCamera;
            // The pose is saved so the main view can be restored right after the snapshot.
            var originalPosition = mainRenderingCamera.transform.position;
            var originalRotation = mainRenderingCamera.transform.rotation;

            // enabling the ghosting feature for the widget screenshot
            _isGhostFeatureActive = mainRenderingCamera.HasFeature(Features.GhostingFeature);
            // The earlier state has already been stored in _isGhostFeatureActive, so Close can
            // restore it.
            mainRenderingCamera.ToggleFeature(Features.GhostingFeature, true);


            // Moves the camera to the pose stored for this pay-attention step, just for the
            // snapshot.
            mainRenderingCamera.transform.SetPositionAndRotation(_payAttentionStep.cameraPosition, Quaternion.Euler(_payAttentionStep.cameraRotation));

            // getting the "widget photo"
            _step.GetBricksVisibilityFromPayAttentionModel(false);
            // The order matters: every brick of the parent is first made transparent, then the
            // active bricks become visible and the ghostable ones unfocused, with the later calls
            // taking over from the broad one.
            var allBricks = step.Parent.GetSceneBricks(0, int.MaxValue);
            VisibilityManager.SetVisibility(allBricks, SceneBrickVisibility.IsTransparent);
            VisibilityManager.SetVisibility(step.ActiveBricks, SceneBrickVisibility.IsVisible);
            VisibilityManager.SetVisibility(step.GhostableBricks, SceneBrickVisibility.Unfocus);
            // The texture is sized from the same fractions of the screen in pixels (1920x1080 at
            // 0.3 gives 576x324) and has no depth buffer.
            _renderTexture = new RenderTexture((int)(Screen.width * width), (int)(Screen.height * height), 0, RenderTextureFormat.ARGB32);
            _renderTexture.Create();

            // These circles belong only to the snapshot; they are moved under the UI camera's
            // canvas so the render shows them, and are deleted just after it.
            AddFocusCircles(_payAttentionStep.widgetViewFocusAreas);
            var canvasUI = mainRenderingCamera.UICamera.GetComponentInChildren<Canvas>();

            // render snapshot for widget
            DbixApplication.Instance.StepCamera.RenderingCamera.IncludeUI = true;
            // IncludeUI is turned on just before, so the circles under this canvas appear in the
            // snapshot.
            SetFocusAreasParent(_focusCircles, canvasUI.transform);
            RenderingManager.RenderSnapshot(mainRenderingCamera, _renderTexture, mainViewportRect, 0, 0, false);
            // The camera pose and the UI setting are restored as soon as the snapshot is taken.
            mainRenderingCamera.transform.SetPositionAndRotation(originalPosition, originalRotation);
            mainRenderingCamera.IncludeUI = false;
            DeleteFocusCircles();
            // The same visibility pass is repeated, with the model call given true this time, to
            // set up the main view.
            _step.GetBricksVisibilityFromPayAttentionModel(true);
            VisibilityManager.SetVisibility(allBricks, SceneBrickVisibility.IsTransparent);
            VisibilityManager.SetVisibility(step.ActiveBricks, SceneBrickVisibility.IsVisible);
            VisibilityManager.SetVisibility(step.GhostableBricks, SceneBrickVisibility.Unfocus);
            // These main-view circles stay until Cleanup or Close.
            AddFocusCircles(_payAttentionStep.mainViewFocusAreas);

            // While this wait runs, a Close stops the coroutine through Cleanup's
            // StopAllCoroutines.
            yield return new WaitForSeconds(waitBeforeShowing);

            //show the widget window
            // The root is still hidden here, so the window's image is looked up among inactive
            // objects too.
            _frameContainer.GetComponentInChildren<RawImage>(true).texture = _renderTexture;
            // Positioning comes before the root position is read, so Update's baseline matches
            // where the widget first appears.
            UpdateWidgetPosition();
            UpdateWidgetPivot();
            _widgetInitialScreenPosition = rootObject.GetComponent<RectTransform>().position;
            rootObject.SetActive(true);
            // Full alpha is set again, because an earlier ToggleWidgetWindowAnim may have left the
            // root at 0.
            rootObject.GetComponent<CanvasGroup>().alpha = 1;

            // we need to reset the internal values of visible button animation once the widget is meant to be shown again, risk of ending in an incomplete animation
            if (_buttonContainer != null)
            {
                _buttonContainer.GetComponent<RectTransform>().localScale = Vector3.one;
                _buttonContainer.GetComponent<CanvasGroup>().alpha = 1;
            }

            // The rest of the sequence is the animated reveal.
            yield return ShowWidget();
        }

        private void SetFocusAreasParent(List<GameObject> focusAreaPoints, Transform newParent)
        {
            // With no target canvas, the circles stay where they are.
            if (newParent == null)
            {
                return;
            }
            // maintaining focus circles screen position - this dance is because of the virtual screen
            for (var index = 0; index < focusAreaPoints.Count; index++)
            {
                // Flattens z first, so world-space reparenting does not carry a depth offset.
                focusAreaPoints[index].transform.localPosition = new Vector3
                (
                    focusAreaPoints[index].transform.localPosition.x, focusAreaPoints[index].transform.localPosition.y, 0
                );
                var currentParent = stepsCanvasSO.canvasGroup;
                //reset parent
                focusAreaPoints[index].transform.SetParent(currentParent.transform, true);
                var anchoredPosition = focusAreaPoints[index].transform.GetComponent<RectTransform>().anchoredPosition;
                //set new parent
                focusAreaPoints[index].transform.SetParent(newParent);
                focusAreaPoints[index].transform.rotation = newParent.transform.rotation;
                focusAreaPoints[index].transform.localPosition = new Vector3
                (
                    anchoredPosition.x, anchoredPosition.y, 0
                );
                focusAreaPoints[index].transform.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
                focusAreaPoints[index].transform.localScale = Vector3.one;
            }
        }

        private void AddFocusCircles(PayAttentionFocusConfig payAttentionFocusConfig)
        {
            var camera = DbixApplication.Instance.StepCamera.Camera;
            // Indicators are square and twice the radius wide: a radius of 64 gives 128x128.
            var focusAreaSize = Vector2.one * payAttentionFocusConfig.focusAreaRadius * 2;
            //Instantiating focus circles
            for (int i = 0; i < payAttentionFocusConfig.focusArea.Count; i++)
            {
                // Uses _payAttentionStep.focusAreaPrefabId, so _payAttentionStep must be set
                // before this is called; an empty focus list creates nothing.
                var focusAreaIndicator = Instantiate(payAttentionSo.focusAreaPrefabs[_payAttentionStep.focusAreaPrefabId], rootObject.transform);
                focusAreaIndicator.transform.SetSiblingIndex(0);
                //we dont use the highlight image
                focusAreaIndicator.transform.Find("HighlightImage").gameObject.SetActive(false);
                focusAreaIndicator.GetComponent<RectTransform>().sizeDelta = focusAreaSize;
                // The component gets the world point and the step camera, so it can place the
                // indicator on screen.
                focusAreaIndicator.GetComponent<PayAttentionUIWorldPosition>().SetPositionAndCamera(payAttentionFocusConfig.focusArea[i], camera);
                _focusCircles.Add(focusAreaIndicator);
            }
        }
        private void DeleteFocusCircles()
        {
            foreach (var focusCircle in _focusCircles)
            {
                Destroy(focusCircle);
            }

            // Clearing the list after destroying the objects keeps later calls from touching
            // destroyed circles.
            _focusCircles.Clear();
        }

        private void Close()
        {
            // Only an active widget is hidden and has its ghosting state restored; the flag reset
            // and Cleanup always run.
            if (IsWidgetActive())
            {
                // Resetting this flag means the next open starts with the hint image shown.
                _hintImageVisible = true;
                rootObject.SetActive(false);

                // setting back the ghosting feature after the screenshot
                DbixApplication.Instance.StepCamera.RenderingCamera.ToggleFeature(Features.GhostingFeature, _isGhostFeatureActive);
            }

            _widgetActive = false;
            Cleanup();
        }

        private bool IsWidgetActive()
        {
            return _widgetActive;
        }

        private void ToggleCallback(bool on)
        {
            // The toggle's on state means the hint image is shown.
            ToggleHintImage(on);
        }
        private void ToggleHintImage(bool on)
        {
            // A request with the current value does nothing; otherwise any running hint animation
            // is stopped, so only one runs.
            if (_hintImageVisible != on)
            {
                _hintImageVisible = on;
                if (_coToggleHintImage != null)
                {
                    StopCoroutine(_coToggleHintImage);
                    _coToggleHintImage = null;
                }

                _coToggleHintImage = StartCoroutine(ToggleHintImageAnim(on));
            }
        }

        /// <summary>
        /// Runs the callback after the window has animated out, or at once if the widget is
        /// inactive or both parts are already hidden. If only the hint image is visible and the
        /// window flag is already false, ToggleWidgetWindow sees no change and runs the callback at
        /// once, without animating.
        /// </summary>
        public void CloseWidget(Action callback)
        {
            if (IsWidgetActive())
            {
                if (_widgetWindowVisible || _hintImageVisible)
                {
                    ToggleWidgetWindow(false, callback);
                }
                else
                {
                    callback?.Invoke();
                }
            }
            else
            {
                callback?.Invoke();
            }
        }
        private void ToggleWidgetWindow(bool on, Action callback = null)
        {
            // A repeated request with the same value only runs the callback.
            if (_widgetWindowVisible != on)
            {
                _widgetWindowVisible = on;
                if (_coWidgetWindow != null)
                {
                    // Stopping a running toggle also drops that coroutine's callback, which will
                    // then never run.
                    StopCoroutine(_coWidgetWindow);
                    _coWidgetWindow = null;
                }

                _coWidgetWindow = StartCoroutine(ToggleWidgetWindowAnim(on, callback));
            }
            else
            {
                callback?.Invoke();
            }
        }

        private void UpdateWidgetPosition()
        {
            // Without a button nothing is moved, not even a window linked to it.
            if (_buttonContainer)
            {
                var camera = DbixApplication.Instance.StepCamera.Camera;
                // World-space positions are projected through the step camera; any other value is
                // used as a screen position as it stands.
                var position = _payAttentionStep.widgetPositionInWorldSpace ? camera.WorldToScreenPoint(_payAttentionStep.widgetPosition) : _payAttentionStep.widgetPosition;
                _buttonContainer.GetComponent<RectTransform>().position = position;
                if (_payAttentionStep.isWindowLinkedToButton)
                {
                    _frameContainer.GetComponent<RectTransform>().position = position;
                }
            }
        }

        private void UpdateWidgetPivot()
        {
            Vector2 pivotPosition = Vector2.zero;

            pivotPosition.x = _payAttentionStep.widgetPivot.x;
            pivotPosition.y = _payAttentionStep.widgetPivot.y;


            // Only x and y are used; (0,0) puts the window's bottom-left corner at the widget
            // position, and (0.5,0.5) centres it there.
            _frameContainer.GetComponent<RectTransform>().pivot = pivotPosition;
        }

        private IEnumerator ShowWidget()
        {
            var canvasGroup = _frameContainer.GetComponent<CanvasGroup>();

            // The window starts transparent, so it does not show during the button's slide.
            canvasGroup.alpha = 0;

            if (_buttonContainer != null)
            {
                var buttonRectTransform = _buttonContainer.GetComponent<RectTransform>();
                // The button slides down into place from 20 units above its anchored position.
                var buttonStartPosition = buttonRectTransform.anchoredPosition + new Vector2(0, 20);
                var buttonEndPosition = buttonRectTransform.anchoredPosition;
                var elapsedTime = 0f;

                while (elapsedTime < showAnimationTime)
                {
                    // LerpUnclamped lets a curve that overshoots 1 carry the button past its end
                    // point.
                    buttonRectTransform.anchoredPosition = Vector2.LerpUnclamped(buttonStartPosition, buttonEndPosition, showAnimationCurve.Evaluate(elapsedTime / showAnimationTime));
                    elapsedTime += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                // Snaps to the exact end, since the last frame's elapsed time rarely matches the
                // duration.
                buttonRectTransform.anchoredPosition = buttonEndPosition;
            }

            // fade in widget image
            var frameRect = _frameContainer.GetComponent<RectTransform>();
            // The window then grows from zero scale while fading in.
            yield return AnimateScaleAndAlpha(frameRect, Vector2.zero, Vector2.one, canvasGroup, 0, 1, showHintImageAnimationCurve, showHintImageAnimationTime);

            // Set only after the reveal, so Update's toggles compare against the shown state.
            _widgetWindowVisible = true;
        }

        private IEnumerator ShrinkButtonAnim()
        {
            RectTransform rTransform = _buttonContainer.GetComponent<RectTransform>();
            Vector3 startScale = Vector3.one;
            Vector3 endScale = Vector3.one * scaleButton;

            yield return AnimateScale(rTransform, startScale, endScale, scaleButtonAnimationCurve, scaleButtonAnimationTime);
        }

        private IEnumerator ExpandButtonAnim()
        {
            RectTransform rTransform = _buttonContainer.GetComponent<RectTransform>();
            Vector3 endScale = Vector3.one;
            Vector3 startScale = Vector3.one * scaleButton;

            yield return AnimateScale(rTransform, startScale, endScale, scaleButtonAnimationCurve, scaleButtonAnimationTime);
        }

        private IEnumerator ToggleWidgetWindowAnim(bool on, Action toggleCallback = null)
        {
            var canvasGroup = rootObject.GetComponent<CanvasGroup>();
            // Starting from the current alpha lets an interrupted fade carry on without a jump.
            var endAlpha = on ? 1 : 0;

            // hint image is visible: animate it together with the window, otherwise just toggle the window
            if (_hintImageVisible)
            {
                // When hiding, the hint image shrinks before the root fades; when showing, the
                // root fades in before the hint image grows. This calls the animation directly, so
                // _hintImageVisible stays unchanged.
                if (!on)
                {
                    yield return ToggleHintImageAnim(on);
                }
                yield return AnimateAlpha(canvasGroup, canvasGroup.alpha, endAlpha, hideButtonAnimationCurve, hideButtonAnimationTime);
                if (on)
                {
                    yield return ToggleHintImageAnim(on);
                }
            }
            else
            {
                yield return AnimateAlpha(canvasGroup, canvasGroup.alpha, endAlpha, hideButtonAnimationCurve, hideButtonAnimationTime);
            }


            // Runs only if the coroutine ends without being stopped.
            toggleCallback?.Invoke();
}

        private IEnumerator ToggleHintImageAnim(bool on, Action callback = null)
        {
            var canvasGroup = _frameContainer.GetComponent<CanvasGroup>();
            var rectTransform = _frameContainer.GetComponent<RectTransform>();
            var endAlpha = on ? 1 : 0;
            var endScale = on ? Vector3.one : Vector3.zero;

            // When showing, the button grows before the window; when hiding, it shrinks after the
            // window, so the two never animate at once.
            if (on && _buttonContainer != null)
            {
                yield return ExpandButtonAnim();
            }

            // Starts from the current scale and alpha, so reversing halfway stays smooth.
            yield return AnimateScaleAndAlpha(rectTransform, rectTransform.localScale, endScale, canvasGroup, canvasGroup.alpha, endAlpha, showHintImageAnimationCurve, showHintImageAnimationTime);

            if (!on && _buttonContainer != null)
            {
                yield return ShrinkButtonAnim();
            }

            callback?.Invoke();
        }

        private IEnumerator AnimateAlpha(CanvasGroup canvasGroup, float startAlpha, float endAlpha, AnimationCurve animationCurve, float animationTime)
        {
            var elapsedTime = 0f;

            // A duration of zero or less skips the loop and sets the end value at once.
            while (elapsedTime < animationTime)
            {
                // Mathf.Lerp clamps the curve value, so alpha stays between the two ends even when
                // the curve overshoots.
                canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, animationCurve.Evaluate(elapsedTime / animationTime));

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Sets the exact end value, since the loop stops on the first frame past the duration.
            canvasGroup.alpha = endAlpha;
        }

        private IEnumerator AnimateScale(RectTransform rectTransform, Vector3 startScale, Vector3 endScale, AnimationCurve animationCurve, float animationTime)
        {
            var elapsedTime = 0f;

            while (elapsedTime < animationTime)
            {
                // Unlike alpha, scale uses LerpUnclamped, so overshooting curves give a bounce.
                rectTransform.localScale = Vector3.LerpUnclamped(startScale, endScale, animationCurve.Evaluate(elapsedTime / animationTime));

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            rectTransform.localScale = endScale;
        }

        private IEnumerator AnimateScaleAndAlpha(RectTransform rectTransform, Vector3 startScale, Vector3 endScale, CanvasGroup canvasGroup, float startAlpha, float endAlpha, AnimationCurve animationCurve, float animationTime)
        {
            var elapsedTime = 0f;

            while (elapsedTime < animationTime)
            {
                rectTransform.localScale = Vector3.LerpUnclamped(startScale, endScale, animationCurve.Evaluate(elapsedTime / animationTime));
                // The same curve value drives both scale and alpha, so the two stay in step.
                canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, animationCurve.Evaluate(elapsedTime / animationTime));

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            rectTransform.localScale = endScale;
            canvasGroup.alpha = endAlpha;
        }

        public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
        {
            switch (message)
            {
                case DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED:
                    Close();
                    break;
                case DbixMessages.MessageType.MSG_EDIT_MODE_ENTER:
                    // Entering edit mode closes the widget, and exiting reopens the stored step,
                    // which also takes a fresh snapshot.
                    Close();
                    break;
                case DbixMessages.MessageType.MSG_EDIT_MODE_EXIT:
                    Open(_step);
                    break;
                case DbixMessages.MessageType.MSG_SETTINGS_MENU_CLOSED:
                    // Only an active widget has ghosting forced back on; an inactive one is left
                    // alone.
                    if (IsWidgetActive())
                    {
                        // re-enabling the ghosting feature after the settings menu closes
                        DbixApplication.Instance.StepCamera.RenderingCamera.ToggleFeature(Features.GhostingFeature, true);
                    }

                    break;
            }
        }

        public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            return null;
        }

        public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            return null;
        }
    }
}
