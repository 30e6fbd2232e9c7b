/*
 * Drives the edit-mode wizard that builds a pay-attention record for the player's current step.
 * Launch resets the UI and creates a fresh PayAttentionStep, then the Next and Previous buttons
 * walk a PayAttentionState machine through TransitTo, which runs ExitState on the old state before
 * EnterState on the new one. Each state left going forward is pushed onto a stack, so Previous can
 * pop back and destroy what the abandoned state created. Leaving the opening state saves the
 * camera and renders a snapshot into a RenderTexture that the widget window later shows; touches
 * place the widget button and drags place the window. Mounting steps also use the visibility and
 * focus managers for separate main and widget views, and SubmitData copies the record onto the
 * step before Close undoes what Launch set up.
 */
using System.Collections.Generic;
using LEGO.DBIX.MiscStepsData;
using LEGO.DBIX.PayAttention;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    /// <summary>
    /// Launch must run before any callback below, since _step and _payAttentionStep are only
    /// assigned there.
    /// </summary>
    public class PayAttentionContentCreator : ContentCreator
    {
        [Header("References in Step Panel UI")]
        [SerializeField]
        LEGO.DBIX.UI.StepPanelUI stepPanelUI;

        [Header("References to nested objects")]
        [SerializeField] GameObject rootUI;
        /// <summary>
        /// Per-state title and description pairs; SetTexts uses the first entry whose state
        /// matches, and a state without an entry leaves the step info panel hidden.
        /// </summary>
        [SerializeField] List<PayAttentionStepInfo> texts;
        [SerializeField] GameObject stepsUI;
        [SerializeField] GameObject widgetUI;
        [SerializeField] GameObject touchCapturePanel;
        [SerializeField] WidgetWindowManager widgetWindowManager;
        [SerializeField] CameraPredefinedPositions cameraPredefinedPositions;
        [SerializeField] GameObject visibilityRoot;
        [SerializeField] VisibilityManager visibilityManager;
        [SerializeField] FocusManager focusManager;
        [SerializeField] WidgetCameraTransform widgetCameraTransform;

        [SerializeField] GameObject stepInfo;
        [SerializeField] ToggleC previewButton;
        [SerializeField] GameObject exitButton;

        [Header("Widget Buttons")]
        [SerializeField] GameObject setWidgetButtonParametersPanel;
        [SerializeField] GameObject widgetButtonsContainer;

        [Header("Prefabs")]
        [SerializeField] GameObject framePrefab;

        [SerializeField] PayAttentionSO payAttentionSo;

        [Header("Navigation buttons")]
        [SerializeField] Button nextButton;
        [SerializeField] Button previousButton;
        [SerializeField] CanvasGroupSO stepsCanvasSO;

        /// <summary>
        /// Current wizard state; Na marks the wizard as inactive, which SubmitData restores.
        /// </summary>
        PayAttentionState _state;

        /// <summary>
        /// Used as a stack, not a queue: NextCallback pushes each state it leaves and
        /// PreviousCallback pops it, so going back retraces the exact path taken, including a
        /// skipped PositionWidgetButton.
        /// </summary>
        private readonly Stack<PayAttentionState> _queue = new Stack<PayAttentionState>();

        /// <summary>
        /// The record being built; created in Launch and set to null in Close, so anything that
        /// writes to it must fire between those two calls.
        /// </summary>
        PayAttentionStep _payAttentionStep;
        /// <summary>
        /// Prefab picked by a widget button click; null means none was picked, which makes
        /// NextCallback skip the positioning state.
        /// </summary>
        GameObject _widgetButtonPrefab;
        GameObject _widgetButton;

        GameObject _widgetWindowPrefab;
        GameObject _widgetWindow;
        /// <summary>
        /// Filled by TakeSnapshot when the opening state is left, shown by the widget window,
        /// destroyed in Close.
        /// </summary>
        RenderTexture _renderTexture;

        /// <summary>
        /// Red frame under stepsUI that marks the snapshot area; SetWidgetWindowSize scales it.
        /// </summary>
        GameObject _frameScreenshot;

        StepInfo _step;

        void Awake()
        {
            // Pages start hidden so none shows before a state asks for it.
            HideUIPages();
        }

        void Start()
        {
            nextButton.onClick.AddListener(NextCallback);
            previousButton.onClick.AddListener(PreviousCallback);
            previewButton.onValueChanged.AddListener(OnPreviewButton);
            previewButton.gameObject.SetActive(false);
            // The editor stays hidden until Launch turns rootUI on; the preview toggle only
            // appears when ShowCameraSettings enables it in the opening state.
            rootUI.SetActive(false);
        }

        void OnPreviewButton(bool on)
        {
            // Preview hides stepsUI, which also holds the snapshot frame, along with the
            // navigation and exit buttons; turning it off shows them again.
            stepsUI.SetActive(!on);
            nextButton.gameObject.SetActive(!on);
            previousButton.gameObject.SetActive(!on);
            exitButton.gameObject.SetActive(!on);
        }

        void OnDestroy()
        {
            nextButton.onClick.RemoveAllListeners();
            previousButton.onClick.RemoveAllListeners();
            previewButton.onValueChanged.RemoveAllListeners();
        }

        public override void Launch()
        {
            // Launch can run again after Close, so the per-session state below is rebuilt rather
            // than assumed fresh.
            rootUI.SetActive(true);
            _frameScreenshot = Instantiate(framePrefab, stepsUI.transform);
            _frameScreenshot.GetComponent<Image>().color = Color.red;

            // Init runs before the resize handler is attached; Close removes the handler again.
            widgetWindowManager.Init();
            widgetWindowManager.WindowResizedEvent += WidgetWindowResizedCallback;

            _step = DbixApplication.Instance.Player.CurrentStepInfo;
            DbixApplication.Instance.StepCamera.RenderingCamera.ToggleFeature(Features.UseCameraAlphaChannel, true);
            if (_step.IsMountingStep)
            {
                visibilityRoot.SetActive(true);

                widgetCameraTransform.Init(_step);

                visibilityManager.Init(_step);
                visibilityManager.SwitchMainViewEvent += SwitchMainViewCallback;
                visibilityManager.SwitchWidgetViewEvent += SwitchWidgetViewCallback;

                focusManager.Init(_step);

                // Bricks from index 0 up to the current step are handed to
                // ColliderController.AddColliders; Close reverses this with RemoveColliders.
                var currentBricks = _step.Parent.GetSceneBricks(0, _step.Index);
                GetComponent<ColliderController>().AddColliders(currentBricks);

                // Mounting steps begin with the widget-view tools off and rely on the view-switch
                // events to toggle them; other steps have no view switching and keep the tools on.
                ToggleWidgetViewTools(false);
            }
            else
            {
                ToggleWidgetViewTools(true);
            }
            // visibilityRoot only needed to be active while the managers initialised;
            // ShowCameraSettings turns it back on for mounting steps in the opening state.
            visibilityRoot.SetActive(false);

            // Stepping one value past Na gives the opening state, which EnterState enters at the
            // end of Launch.
            _state = PayAttentionState.Na;
            _state++;

            // States left over from an earlier session are discarded so Previous cannot return
            // into them.
            _queue.Clear();

            // The camera defaults to the step's own camera; SaveCameraTransform overwrites it when
            // the opening state is left.
            _payAttentionStep = new PayAttentionStep
            {
                info = ContentInfoModel.New(),
                cameraPosition = _step.CameraData.position,
                cameraRotation = _step.CameraData.rotation.eulerAngles,
            };
            if (_step.IsMountingStep)
            {
                _payAttentionStep.mainView = visibilityManager.MainViewConfig;
                _payAttentionStep.widgetView = visibilityManager.WidgetViewConfig;
                _payAttentionStep.mainViewFocusAreas = focusManager.MainViewConfig;
                _payAttentionStep.widgetViewFocusAreas = focusManager.WidgetViewConfig;
            }

            HideUIPages();

            var touchCapture = touchCapturePanel.GetComponent<TouchCapture>();
            // Removing before adding keeps a single subscription even if Launch runs twice without
            // Close.
            touchCapture.PayAttentionTouchUpEvent -= TouchUpCallback;
            touchCapture.PayAttentionTouchUpEvent += TouchUpCallback;

            // Destroy is deferred to the end of the frame, so buttons from an earlier launch stay
            // as children until then, beside the new ones.
            foreach (Transform child in widgetButtonsContainer.transform)
            {
                Destroy(child.gameObject);
            }

            // One copy of each configured button prefab is built inside its own frame container;
            // clicking it records the prefab and its index, then advances the wizard.
            for (var i = 0; i < payAttentionSo.buttonPrefabs.Count; i++)
            {
                var container = Instantiate(framePrefab, widgetButtonsContainer.transform);
                var buttonUIPrefab = Instantiate(payAttentionSo.buttonPrefabs[i], container.transform);

                var rectTransform = buttonUIPrefab.GetComponent<RectTransform>();
                // Anchors are centred in the container and localPosition is zeroed, so the button
                // sits on the container's pivot point.
                rectTransform.anchoredPosition = Vector2.one * 0.5f;
                rectTransform.anchorMin = Vector2.one * 0.5f;
                rectTransform.anchorMax = Vector2.one * 0.5f;
                rectTransform.localPosition = Vector3.zero;

                if (buttonUIPrefab.GetComponent<Toggle>())
                {
                    // DestroyImmediate rather than Destroy, so the old Toggle and Button are gone
                    // before AddComponent<Button> runs; the new Button carries only the selection
                    // listener below.
                    DestroyImmediate(buttonUIPrefab.GetComponent<Toggle>());
                }

                if (buttonUIPrefab.GetComponent<Button>())
                {
                    DestroyImmediate(buttonUIPrefab.GetComponent<Button>());
                }

                var buttonComponent = buttonUIPrefab.AddComponent<Button>();
                // Copying i into a local gives each closure its own index; capturing the loop
                // variable would make every button report the final value of i.
                var widgetButtonPrefabIndex = i;
                buttonComponent.onClick.AddListener(() =>
                {
                    _widgetButtonPrefab = payAttentionSo.buttonPrefabs[widgetButtonPrefabIndex];
                    _payAttentionStep.buttonPrefabId = widgetButtonPrefabIndex;
                    // With _widgetButtonPrefab set, leaving SetWidgetButtonParameters no longer
                    // takes the skip to WidgetWindowInfo.
                    NextCallback();
                });
            }

            EnterState(_state);
        }

        void SwitchWidgetViewCallback()
        {
            ToggleWidgetViewTools(true);
        }

        void SwitchMainViewCallback()
        {
            ToggleWidgetViewTools(false);
        }

        void ToggleWidgetViewTools(bool on)
        {
            // Frame, window sizing and camera presets belong to the widget view, which is the view
            // the snapshot captures.
            _frameScreenshot.SetActive(on);
            widgetWindowManager.SetInteractable(on);
            cameraPredefinedPositions.gameObject.SetActive(on);
        }

        void TouchUpCallback(Vector3 touchPosition)
        {
            // Touches are ignored in every other state; in this state the first touch creates the
            // button from the chosen prefab and later touches move it.
            if (_state == PayAttentionState.PositionWidgetButton)
            {
                if (_widgetButton == null)
                {
                    InstantiateWidgetButton();
                }

                // cam only lets the world-position component project the hit point; the ray itself
                // comes from StepCamera.Camera.
                var cam = DbixApplication.Instance.StepCamera.GetComponent<Camera>();

                // raycast
                if (Physics.Raycast(DbixApplication.Instance.StepCamera.Camera.ScreenPointToRay(touchPosition), out var hitInfo))
                {
                    // A hit anchors the button to the 3D point: the world-space position is stored
                    // and PayAttentionUIWorldPosition is enabled or added to follow that point
                    // through cam.
                    _payAttentionStep.widgetPositionInWorldSpace = true;
                    _payAttentionStep.widgetPosition = hitInfo.point;
                    if (_widgetButton.TryGetComponent<PayAttentionUIWorldPosition>(out var uiWorldPosition))
                    {
                        uiWorldPosition.enabled = true;
                    }
                    else
                    {
                        uiWorldPosition = _widgetButton.AddComponent<PayAttentionUIWorldPosition>();
                    }

                    uiWorldPosition.SetPositionAndCamera(hitInfo.point, cam);
                }
                else
                {
                    // A miss disables any world tracking left from an earlier hit, so it cannot
                    // pull the button back to the old point, and stores the raw screen position
                    // instead.
                    if (_widgetButton.TryGetComponent<PayAttentionUIWorldPosition>(out var uiWorldPosition))
                    {
                        uiWorldPosition.enabled = false;
                    }

                    _payAttentionStep.widgetPositionInWorldSpace = false;
                    var newPosition = touchPosition;
                    _widgetButton.transform.position = newPosition;
                    _payAttentionStep.widgetPosition = newPosition;
                }
            }
        }

        void InstantiateWidgetButton()
        {
            // The prefab must already be chosen; NextCallback only goes from
            // SetWidgetButtonParameters to PositionWidgetButton when _widgetButtonPrefab is set.
            _widgetButton = Instantiate(_widgetButtonPrefab, widgetUI.transform);
            // DestroyImmediate lets the Button check below see the Toggle's removal in the same
            // frame.
            DestroyImmediate(_widgetButton.GetComponent<Toggle>());

            // A Toggle coming from the prefab is removed; without a Button, one is added
            // that cycles the pivot of the widget window
            if (_widgetButton.GetComponent<Button>() == null)
            {
                var buttonComponent = _widgetButton.AddComponent<Button>();

                buttonComponent.onClick.RemoveAllListeners();
                buttonComponent.onClick.AddListener(() =>
                {
                    // The window only exists from PositionWidgetWindow onward, so clicks before
                    // that do nothing.
                    if (_widgetWindow == null)
                    {
                        return;
                    }

                    var windowRectTransform = _widgetWindow.GetComponent<RectTransform>();

                    // Example: a window created with pivot (0,1) goes to (1,1), then (1,0), then
                    // (0,0), then back to (0,1); any other pivot restarts at (0,0).
                    if (windowRectTransform.pivot == Vector2.zero)
                    {
                        windowRectTransform.pivot = Vector2.up;
                    }
                    else if (windowRectTransform.pivot == Vector2.up)
                    {
                        windowRectTransform.pivot = Vector2.one;
                    }
                    else if (windowRectTransform.pivot == Vector2.one)
                    {
                        windowRectTransform.pivot = Vector2.right;
                    }
                    else
                    {
                        windowRectTransform.pivot = Vector2.zero;
                    }
                });
            }
        }

        void InstantiateWidgetWindow()
        {
            _widgetWindow = Instantiate(_widgetWindowPrefab, widgetUI.transform);
            // Sibling index 0 draws the window behind the other widgetUI children, the widget
            // button included.
            _widgetWindow.transform.SetSiblingIndex(0);

            var tmp = touchCapturePanel.GetComponent<RectTransform>().rect;
            // Size is the manager's normalised width and height times the touch panel's rect, e.g.
            // 0.5 × 0.4 on a 1600×900 panel gives 800×360.
            _widgetWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(tmp.width * widgetWindowManager.Width, tmp.height * widgetWindowManager.Height);
            _widgetWindow.GetComponentInChildren<RawImage>().texture = _renderTexture;
            // Pivot (0,1) puts the window's top-left corner at its anchored position.
            _widgetWindow.GetComponent<RectTransform>().pivot = Vector2.up;
            _widgetWindow.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

            var draggableUi = _widgetWindow.AddComponent<DraggableUI>();
            // Drag handlers are attached only if a button exists when the window is created; a
            // window made without a button can be dragged but never links to one.
            if (_widgetButton != null)
            {
                draggableUi.BeginDragEvent += (PointerEventData data) =>
                {
                    // Starting a drag unlinks the window and moves it beside the button, keeping
                    // its world position, so it moves on its own.
                    _payAttentionStep.isWindowLinkedToButton = false;

                    if (_widgetButton != null)
                    {
                        _widgetWindow.transform.SetParent(_widgetButton.transform.parent);
                    }
                };
                draggableUi.EndDragEvent += (PointerEventData data) =>
                {
                    if (_widgetButton)
                    {
                        var buttonRectTransform = _widgetButton.GetComponent<RectTransform>();
                        // The button's offsetMin and offsetMax form the drop zone; if the window's
                        // anchoredPosition lands inside it, the window snaps onto the button and
                        // is parented under it again, otherwise it stays free and unlinked.
                        Rect buttonsRect = Rect.MinMaxRect(buttonRectTransform.offsetMin.x, buttonRectTransform.offsetMin.y, buttonRectTransform.offsetMax.x, buttonRectTransform.offsetMax.y);
                        _payAttentionStep.isWindowLinkedToButton = buttonsRect.Contains(_widgetWindow.GetComponent<RectTransform>().anchoredPosition);
                        if (_payAttentionStep.isWindowLinkedToButton)
                        {
                            _widgetWindow.GetComponent<RectTransform>().anchoredPosition =
                                _widgetButton.GetComponent<RectTransform>().anchoredPosition;
                            _widgetWindow.transform.SetParent(_widgetButton.transform);
                            _widgetWindow.transform.SetSiblingIndex(0);
                        }
                    }
                };
            }
        }

        void TakeSnapshot()
        {
            // normalized width & height
            float windowWidth = widgetWindowManager.Width;
            float windowHeight = widgetWindowManager.Height;
            // Centres the normalised rect: width 0.6 and height 0.5 give x 0.2 and y 0.25, so the
            // snapshot covers the middle 60% by 50% of the view.
            float xPos = (1 - windowWidth) / 2f;
            float yPos = (1 - windowHeight) / 2f;
            // The rect is a normalized rect
            var rect = new Rect(xPos, yPos, windowWidth, windowHeight);

            // Pixel size follows the screen, e.g. 1920×1080 at 0.6 × 0.5 gives 1152×540, with no
            // depth buffer.
            _renderTexture = new RenderTexture((int)(Screen.width * windowWidth), (int)(Screen.height * windowHeight), 0, RenderTextureFormat.Default);
            _renderTexture.Create();

            if (_step.IsMountingStep)
            {
                var renderingCamera = DbixApplication.Instance.StepCamera.RenderingCamera;
                // Mounting steps are captured with the widget-view visibility, then switched back
                // to the main view once rendered.
                visibilityManager.ApplyWidgetViewConfig();
                Transform originalParent = null;

                // get the focus area circles from the focus manager to save the original parent
                // this makes them visible in the widget view snapshot if parenting them to the snapshot canvas
                var focusAreaPoints = focusManager.GetWidgetFocusAreaCircles();
                if (focusAreaPoints.Count > 0)
                {
                    // Only the first circle's parent is kept, and every circle is restored to that
                    // one parent.
                    originalParent = focusAreaPoints[0].transform.parent;
                }

                // The manager hides the focus areas, but SetFocusAreasParent reactivates each
                // circle after moving it, so the widget circles still appear in the render.
                focusManager.ShowFocusAreas(false);

                // hack, uses the canvas of the UI camera directly
                var canvas = renderingCamera.UICamera.GetComponentInChildren<Canvas>();

                // IncludeUI is on only for the single RenderSnapshot call below.
                renderingCamera.IncludeUI = true;
                // we have to set the parents of the focus area circles
                // since only the canvas attached to the rendering camera will get rendered as UI
                SetFocusAreasParent(focusAreaPoints, canvas.transform, false);
                RenderingManager.RenderSnapshot(renderingCamera, _renderTexture, rect);
                renderingCamera.IncludeUI = false;
                // Restoring turns the circle script back on; with no circles the loop does not
                // run, so the null originalParent is never used.
                SetFocusAreasParent(focusAreaPoints, originalParent, true);

                visibilityManager.ApplyMainViewConfig();
                focusManager.ShowFocusAreas(true);
            }
            else
            {
                RenderingManager.RenderSnapshot(DbixApplication.Instance.StepCamera.RenderingCamera, _renderTexture, rect);
            }
        }

        // hack
        private void SetFocusAreasParent(List<GameObject> focusAreaPoints, Transform newParent, bool enableScript)
        {
            // Each circle is moved to newParent while keeping the anchored position it has on the
            // steps canvas: it is first parented to that canvas with its world position kept, its
            // anchoredPosition there is read, and after the move that value is written back, with
            // rotation taken from newParent and scale reset to 1.
            for (var i = 0; i < focusAreaPoints.Count; i++)
            {
                // necessary since circles may have different z position
                focusAreaPoints[i].transform.localPosition = new Vector3(
                    focusAreaPoints[i].transform.localPosition.x,
                    focusAreaPoints[i].transform.localPosition.y,
                    0);
                // The circle script is off while the circle sits on the snapshot canvas and back
                // on when it returns.
                focusAreaPoints[i].GetComponent<PayAttentionFocusAreaCircle>().enabled = enableScript;

                // hack to move the circles to this canvas and keep their position
                var currentCanvas = stepsCanvasSO.canvasGroup;
                focusAreaPoints[i].transform.SetParent(currentCanvas.transform, true);
                var focusCircleAnchorPosition = ((RectTransform)focusAreaPoints[i].transform).anchoredPosition;

                // parent them and set their rotation
                focusAreaPoints[i].transform.SetParent(newParent);
                focusAreaPoints[i].transform.rotation = newParent.transform.rotation;

                // now restore their position
                focusAreaPoints[i].transform.localPosition = new Vector3(focusCircleAnchorPosition.x, focusCircleAnchorPosition.y, 0);
                ((RectTransform)focusAreaPoints[i].transform).anchoredPosition = focusCircleAnchorPosition;
                focusAreaPoints[i].transform.localScale = Vector3.one;
                // Each circle ends active, whatever its state before the call.
                focusAreaPoints[i].SetActive(true);
            }
        }

        private bool IsWidgetWindowFullscreen()
        {
            return Mathf.Approximately(widgetWindowManager.Width, 100) && Mathf.Approximately(widgetWindowManager.Height, 100);
        }

        void PopulateWidgetWindowParameters()
        {
            _payAttentionStep.widgetPivot = _widgetWindow.GetComponent<RectTransform>().pivot;

            // When both manager dimensions are approximately 100 the window counts as fullscreen,
            // so its stored position is zero and it is never linked to the button.
            if (IsWidgetWindowFullscreen())
            {
                // position doesn't make sense if the size is out of screen, since default size is 100%
                _payAttentionStep.windowPosition = Vector2.zero;
                _payAttentionStep.isWindowLinkedToButton = false;
            }
            else
            {
                // Otherwise the world position of the window transform is stored as it stands
                // after any drag or linking.
                _payAttentionStep.windowPosition = _widgetWindow.transform.position;
            }
            _payAttentionStep.windowSize = widgetWindowManager.Size;
        }

        void PreviousCallback()
        {
            // Previous in the opening state abandons the edit without submitting anything.
            if (_state == PayAttentionState.First)
            {
                Close();
                ProcessClosed();
            }
            else
            {
                // The state to return to is the last one NextCallback pushed; the switch then
                // undoes what the current state created, so going forward again starts clean.
                var nextState = _queue.Pop();

                switch (_state)
                {
                    case PayAttentionState.PositionWidgetButton:
                        Destroy(_widgetButton);
                        _widgetButtonPrefab = null;
                        break;
                    case PayAttentionState.SetWidgetButtonParameters:
                        // Clearing the choice means going forward again without a click skips
                        // positioning.
                        _widgetButtonPrefab = null;
                        break;
                    case PayAttentionState.PositionWidgetWindow:
                        // With the window gone, EnterState creates a fresh one when this state is
                        // entered again, since it only instantiates when _widgetWindow is null.
                        Destroy(_widgetWindow);
                        _widgetWindowPrefab = null;
                        break;
                }

                TransitTo(nextState);
            }
        }

        void NextCallback()
        {
            // Next in the last state commits and closes; SubmitData runs the exit step itself, so
            // TransitTo is not used here.
            if (_state == PayAttentionState.SubmitConfirmation)
            {
                SubmitData();
                Close();
                ProcessClosed();
            }
            else
            {
                _queue.Push(_state);
                // Going forward follows the enum order: each state moves to the value after it.
                var nextState = _state + 1;

                // logic for skipping PositionWidgetButton
                if (_state == PayAttentionState.SetWidgetButtonParameters && _widgetButtonPrefab == null)
                {
                    nextState = PayAttentionState.WidgetWindowInfo;
                }

                TransitTo(nextState);
            }
        }

        void TransitTo(PayAttentionState state)
        {
            // ExitState must run while _state still holds the old value; Launch and SubmitData
            // call EnterState or ExitState directly instead.
            ExitState(_state);
            _state = state;
            EnterState(_state);
        }

        void EnterState(PayAttentionState state)
        {
            Debug.Log("Enter state " + state.ToString());
            // Step info is shown only when texts holds an entry for this state; ExitState hid it
            // beforehand.
            SetTexts(state);

            switch (state)
            {
                case PayAttentionState.First:
                    ShowCameraSettings(true);
                    // The frame is resized to the manager's current size and the camera is
                    // restored from the record, so returning through Previous shows the saved
                    // framing.
                    SetWidgetWindowSize(widgetWindowManager.Width, widgetWindowManager.Height);
                    LoadCameraTransform();
                    // Focus areas are shown only while the main view is active.
                    focusManager.ShowFocusAreas(visibilityManager.IsMainView);
                    _payAttentionStep.focusAreaPrefabId = 0;
                    break;
                case PayAttentionState.SetWidgetButtonParameters:
                    ShowWidgetButtonParametersPanel(true);
                    // Reset to -1 on each entry; a widget button click then records the chosen
                    // index.
                    _payAttentionStep.buttonPrefabId = -1;
                    break;
                case PayAttentionState.PositionWidgetButton:
                    ShowTouchCapturePanel(true);
                    break;
                case PayAttentionState.PositionWidgetWindow:
                {
                    // Index 0 is always used, so windowPrefabs needs at least one entry.
                    var windowPrefabId = 0;
                    _widgetWindowPrefab = payAttentionSo.windowPrefabs[windowPrefabId];
                    _payAttentionStep.windowPrefabId = windowPrefabId;

                    // An existing window is reused unchanged when a later state returns here;
                    // PreviousCallback destroys it only when this state is left backward.
                    if (_widgetWindow == null)
                    {
                        InstantiateWidgetWindow();

                        if (_widgetButton)
                        {
                            // try to put it over the button inside the same parent
                            _payAttentionStep.isWindowLinkedToButton = true;
                            _widgetWindow.GetComponent<RectTransform>().anchoredPosition =
                                _widgetButton.GetComponent<RectTransform>().anchoredPosition;
                            _widgetWindow.transform.SetParent(_widgetButton.transform);
                            _widgetWindow.transform.SetSiblingIndex(0);
                        }
                        else
                        {
                            _payAttentionStep.isWindowLinkedToButton = false;
                            _widgetWindow.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                        }
                    }
                }
                    // The touch panel is active here too, but TouchUpCallback ignores touches
                    // outside PositionWidgetButton.
                    ShowTouchCapturePanel(true);
                    break;
            }
        }

        void ExitState(PayAttentionState state)
        {
            Debug.Log("Exit state " + state.ToString());
            // Every exit hides all pages, and EnterState shows only what the new state needs.
            HideUIPages();
            switch (state)
            {
                case PayAttentionState.First:
                    ShowCameraSettings(false);
                    // The camera is saved before the snapshot and the reset, so the snapshot uses
                    // the saved pose, which is the widget camera's for a mounting step left in
                    // main view.
                    SaveCameraTransform();
                    TakeSnapshot();
                    stepPanelUI.ResetCamera(false);
                    break;
                case PayAttentionState.PositionWidgetWindow:
                    // all parameters set after this
                    PopulateWidgetWindowParameters();
                    break;
                case PayAttentionState.SubmitConfirmation:
                    Debug.Log(_payAttentionStep);
                    break;
            }
        }

        public override void SubmitData()
        {
            // MiscData is created on demand; the record is then stored both there and on
            // PayAttention.
            _step.MiscData ??= new MiscDataStep();

            if (_step.IsMountingStep)
            {
                // View configurations are read again here so the submitted record holds the
                // managers' values as they stand at submit time.
                _payAttentionStep.mainView = visibilityManager.MainViewConfig;
                _payAttentionStep.widgetView = visibilityManager.WidgetViewConfig;
                _payAttentionStep.mainViewFocusAreas = focusManager.MainViewConfig;
                _payAttentionStep.widgetViewFocusAreas = focusManager.WidgetViewConfig;
            }

            _step.MiscData.payAttention = _payAttentionStep;
            _step.PayAttention = _payAttentionStep;
            _step.GetBricksVisibilityFromPayAttentionModel(true);

            Debug.Log(_payAttentionStep);
            // Runs the exit step of the current state, which in SubmitConfirmation logs the
            // record, then marks the wizard inactive.
            ExitState(_state);
            _state = PayAttentionState.Na;
        }

        public override void Close()
        {
            // Undoes Launch: handlers are removed, the record and prefabs are dropped, the
            // snapshot texture, widget UI and frame are destroyed, and the bricks become visible
            // again. _step is kept, since Close still reads it.
            rootUI.SetActive(false);
            DbixApplication.Instance.StepCamera.RenderingCamera.ToggleFeature(Features.UseCameraAlphaChannel, false);

            GetComponent<ColliderController>().RemoveColliders();
            stepPanelUI.ResetCamera(false);

            touchCapturePanel.GetComponent<TouchCapture>().PayAttentionTouchUpEvent -= TouchUpCallback;
            widgetWindowManager.WindowResizedEvent -= WidgetWindowResizedCallback;

            // The record is cleared only after the touch and resize handlers are removed, so
            // neither can write to it afterwards.
            _payAttentionStep = null;
            _widgetButtonPrefab = null;
            _widgetWindowPrefab = null;

            if (_step.IsMountingStep)
            {
                visibilityManager.SwitchMainViewEvent -= SwitchMainViewCallback;
                visibilityManager.SwitchWidgetViewEvent -= SwitchWidgetViewCallback;
                visibilityManager.Cleanup();
                focusManager.Cleanup();
            }
            Destroy(_renderTexture);

            // Destroy UI children
            foreach (Transform child in widgetUI.transform)
            {
                // This removes the widget button and any window left in widgetUI; a window
                // parented under the button goes with it.
                Destroy(child.gameObject);
            }

            // Bricks from index 0 up to the current step are set Visible, whatever the view
            // configurations had set.
            LEGO.DBIX.VisibilityManager.SetVisibility(_step.Parent.GetSceneBricks(0, _step.Index), SceneBrickVisibility.Visible);

            Destroy(_frameScreenshot);
        }

        void LoadCameraTransform()
        {
            var stepCameraTransform = DbixApplication.Instance.StepCamera.transform;
            // Mounting steps in main view use the step's own camera; otherwise the record's camera
            // is used, which starts as the step camera and is replaced by SaveCameraTransform.
            if (_step.IsMountingStep && visibilityManager.IsMainView)
            {
                stepCameraTransform.position = _step.CameraData.position;
                stepCameraTransform.rotation = _step.CameraData.rotation;
            }
            else
            {
                stepCameraTransform.position = _payAttentionStep.cameraPosition;
                stepCameraTransform.rotation = Quaternion.Euler(_payAttentionStep.cameraRotation);
            }
        }

        void SaveCameraTransform()
        {
            var stepCameraTransform = DbixApplication.Instance.StepCamera.transform;
            // The stored camera is the widget-view one: for mounting steps in main view the camera
            // is moved to the widget camera pose first, otherwise its current pose is taken.
            if (_step.IsMountingStep && visibilityManager.IsMainView)
            {
                // widget view is mandatory for mounting steps
                stepCameraTransform.position = widgetCameraTransform.WidgetViewCameraPosition;
                stepCameraTransform.rotation = widgetCameraTransform.WidgetViewCameraRotation;
            }
            _payAttentionStep.cameraPosition = stepCameraTransform.position;
            _payAttentionStep.cameraRotation = stepCameraTransform.rotation.eulerAngles;
        }

        void HideUIPages()
        {
            ShowStepInfo(false);
            ShowWidgetButtonParametersPanel(false);
            ShowTouchCapturePanel(false);
        }

        void SetTexts(PayAttentionState state)
        {
            var payAttentionStepInfo = texts.Find(t => t.state == state);
            if (payAttentionStepInfo != null)
            {
                stepInfo.GetComponent<EditStepInfo>().Set(
                    payAttentionStepInfo.title,
                    payAttentionStepInfo.description);
                ShowStepInfo(true);
            }
        }

        void ShowCameraSettings(bool show)
        {
            widgetWindowManager.gameObject.SetActive(show);
            // Camera presets appear only in widget view, even while the other settings are shown.
            cameraPredefinedPositions.gameObject.SetActive(show && visibilityManager.IsWidgetView);
            previewButton.gameObject.SetActive(show);

            if (_step.IsMountingStep)
            {
                visibilityRoot.SetActive(show);
                // Hiding settings on a mounting step returns to main-view visibility, closes the
                // contextual menu and resets the focus manager; showing them applies whichever
                // view is active.
                if (!show)
                {
                    visibilityManager.ApplyMainViewConfig();
                    visibilityManager.DeactivateContextualMenu();
                    focusManager.ResetFocusManagerState();
                }
                else if (visibilityManager.IsMainView)
                {
                    visibilityManager.ApplyMainViewConfig();
                }
                else
                {
                    visibilityManager.ApplyWidgetViewConfig();
                }
                // For mounting steps the frame shows only in widget view; for other steps it
                // follows the settings visibility.
                _frameScreenshot.SetActive(show && visibilityManager.IsWidgetView);
            }
            else
            {
                _frameScreenshot.SetActive(show);
            }
        }

        void ShowStepInfo(bool show)
        {
            stepInfo.SetActive(show);
        }

        void ShowWidgetButtonParametersPanel(bool show)
        {
            setWidgetButtonParametersPanel.SetActive(show);
        }

        void ShowTouchCapturePanel(bool show)
        {
            touchCapturePanel.SetActive(show);
        }

        void WidgetWindowResizedCallback(float newWidth, float newHeight)
        {
            // Aspect settings are copied into the record on every resize, before the frame follows
            // the new size.
            _payAttentionStep.useAspectRatio = widgetWindowManager.UseAspectRatio;
            _payAttentionStep.aspectRatio = widgetWindowManager.WindowAspectRatio;
            SetWidgetWindowSize(newWidth, newHeight);
        }

        void SetWidgetWindowSize(float width, float height) // width and height normalized (wrt screen resolution)
        {
            var rect = stepsUI.GetComponent<RectTransform>().rect;
            // Normalised size times the steps UI rect, e.g. 0.5 × 0.5 on a 1600×900 rect gives an
            // 800×450 frame.
            _frameScreenshot.GetComponent<RectTransform>().sizeDelta = new Vector2(width * rect.width, height * rect.height);
        }
    }
}
