using System.Linq;
using UnityEngine;

using LEGO.ModelSDK;
using UnityEngine.UI;

namespace LEGO.DBIX.UI.EOP
{
    public class EopCamera : MonoBehaviour
    {
        public enum CameraStates
        {
            Small,
            Collapsed,
            CollapsedPartial,
            CollapsedPartialAutoEop,
            CollapsedAutoEop,
        }

        [SerializeField] Rect fullscreenEOPRect;
        [SerializeField] Rect autoFullscreenEOPRect;
        [SerializeField] CanvasGroupSO fullscreenCanvasGroup;
        [SerializeField] float smallEOPRectMarginOffset = 50;
        [SerializeField, Range(0.0f, 1.0f)] float marginPhone = 0.15f;
        [SerializeField, Range(0.0f, 1.0f)] float marginTablet = 0.15f;
        [SerializeField] float editorSafeAreaSimulation = 0.8f;
        [SerializeField, Range(0.0f, 90)] float cameraAngle = 31;
        [SerializeField, Range(0.5f, 10.0f)] float minCameraSize = 2.5f;
        [SerializeField] float minCameraViewportHeight = 0.15f;
        [SerializeField] float cameraSizeMultiplierSmallEOPPhone = 1f;
        [SerializeField] float cameraSizeMultplierLargeEOPPhone = 1.25f;
        [SerializeField] float cameraSizeMultiplierSmallEopTablet = 0.9f;
        [SerializeField] float cameraSizeMultiplierLargeEOPTablet = 1.25f;
        [SerializeField] Image outlineImage;
        [SerializeField] RectTransform collapseButtonRectTransform;
        [SerializeField] RectTransform zoomButtonRectTransform;
        [SerializeField] float referenceButtonSize = 120;
        [SerializeField] Canvas uiCanvas;
        private bool _cameraResize = true;

        private Rect _defaultSmallEopRect;
        private Rect _smallEopRect;
        private Vector3 _savedPos;
        private float _cameraRectOnScreePosX;
        private float _cameraRectOffScreenPosX;
        private float _cameraRectPartialOffScreenPosX;
        private float _cameraOnScreenPosX;
        private float _cameraOffScreenPosX;
        private float _cameraPartialOffScreenPosX;
        private float _cameraSize;

        private float _cameraSizeStart;
        private float _cameraSizeEnd;
        private EopManager _eopManager;

        // used for reposition and resize camera
        private Rect _startCameraRect;
        private Rect _targetCameraRect;

        private float _startRectX;
        private float _stopRectX;
        private float _startPosX;
        private float _stopPosX;
        private Rect _startRect;
        private Rect _targetRect;
        private Vector3 _cameraStartPos;
        private Vector3 _cameraTargetPos;

        private Bounds _brickBounds;

        public Camera Camera { get; private set; }
        public CameraStates CameraState => _cameraState;

        public float CameraAngle { get { return cameraAngle; } }
        public float DefaultAspect { get; private set; }

        public Rect DefaultSmallEopRect
        {
            get
            {
                return _defaultSmallEopRect;
            }
        }

        public float SmallEopRectExpandedX
        {
            get
            {
                return _smallEopRect.x;
            }
        }

        public float SmallEopRectPosX
        {
            get
            {
                return Camera.rect.x;
            }
        }

        public float SmallEeoRectTargetHeight
        {
            get
            {
                return _targetCameraRect.size.y;
            }
        }

        private float _deviceScreenSize;

        public float SmallEopRectY
        {
            get
            {
                return 1.0f - _smallEopRect.y - _smallEopRect.height;
            }
        }
        public float EopViewportScaleFactor { get; private set; }
        public Image OutlineImage { get { return outlineImage; } }

        private bool _resizeInProgress;
        private CameraStates _cameraState;
        private CameraStates _prevCameraState;
        private EopRenderingCamera _eopRenderingCamera;
        private float _outlineAlpha;
        private float _startOutlineAlpha;
        private float _targetOutlineAlpha;
        private float _collapseButtonWidth;
        private EopCanvasScaler _eopCanvasScaler;
        
        public float CameraSizeMultiplierSmallEop { get { return Utils.IsTablet() ? cameraSizeMultiplierSmallEopTablet : cameraSizeMultiplierSmallEOPPhone; } }
        public float CameraSizeMultiplierLargeEop { get { return Utils.IsTablet() ? cameraSizeMultiplierLargeEOPTablet : cameraSizeMultplierLargeEOPPhone; } }

        public EopRenderingCamera EopRenderingCamera => _eopRenderingCamera != null ? _eopRenderingCamera : _eopRenderingCamera = GetComponent<EopRenderingCamera>();

        private Vector2 AdjustV2(Vector2 v2)
        {
            float screenWidthAsRatio = 1f / Screen.width;
            float screenHeightAsRatio = 1f / Screen.height;
            int x = Mathf.RoundToInt(v2.x / screenWidthAsRatio);
            int y = Mathf.RoundToInt(v2.y / screenHeightAsRatio);
            return new Vector2(x * screenWidthAsRatio, y * screenHeightAsRatio);
        }

        private Rect AdjustRect(Rect rect)
        {
            Vector2 max = AdjustV2(rect.max);
            Vector2 min = AdjustV2(rect.min);

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private void Awake()
        {
            Camera = GetComponent<Camera>();
            Camera.transparencySortMode = TransparencySortMode.Orthographic;
            Camera.transparencySortAxis = new Vector3(0, 0, 1);
            InputManager.Instance.AddInputZone(new InputManager.InputZone(InputManager.Zone.EOP, Camera));

            _deviceScreenSize = Utils.GetPhysicalScreenDiagonalSize();
            _eopManager = GetComponent<EopManager>();
        }

        public void SetViewport(Rect rect)
        {
            Camera.rect = rect;
            _eopCanvasScaler?.UpdateCanvasScale();
        }

        public void Initialize()
        {
#if UNITY_EDITOR
            Rect safeArea = new Rect(Screen.width * (1 - editorSafeAreaSimulation) / 2f, Screen.height * (1 - editorSafeAreaSimulation) / 2f, Screen.width * editorSafeAreaSimulation, Screen.height * editorSafeAreaSimulation);
#else
            Rect safeArea = Screen.safeArea;
#endif
            if (RenderingManager.UseHalfResolution())
            {
                uiCanvas.scaleFactor = 0.5f;
                _eopCanvasScaler = uiCanvas.GetComponent<EopCanvasScaler>();
                if (_eopCanvasScaler == null)
                {

                    _eopCanvasScaler = uiCanvas.gameObject.AddComponent<EopCanvasScaler>();
                }
                _eopCanvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            }

            _defaultSmallEopRect = Camera.rect;
            Rect smallEOPCanvasGroupPixelRectTemp = fullscreenCanvasGroup.canvasGroup.GetComponent<Canvas>().pixelRect;
            _defaultSmallEopRect.position = new Vector2((smallEOPCanvasGroupPixelRectTemp.width - safeArea.width + smallEOPRectMarginOffset) / smallEOPCanvasGroupPixelRectTemp.width * 0.5f,
                1 - ((smallEOPCanvasGroupPixelRectTemp.height - safeArea.height + smallEOPRectMarginOffset - safeArea.y) / smallEOPCanvasGroupPixelRectTemp.height * 0.5f) - _defaultSmallEopRect.height);

            SetViewport(AdjustRect(_defaultSmallEopRect));
            _cameraState = CameraStates.Small;
            _prevCameraState = CameraState;
            _startCameraRect = Camera.rect;
            _outlineAlpha = OutlineImage.color.a;
            DefaultAspect = Camera.aspect;

            zoomButtonRectTransform.sizeDelta = Vector2.one * GetBackgroundButtonsSize();
            collapseButtonRectTransform.sizeDelta = Vector2.one * GetBackgroundButtonsSize();
        }

        private float GetBackgroundButtonsSize()
        {
            float referenceSharpleftWidth = DbixApplication.Instance.DbixUI.StepPanelUI.canvasScaler.referenceResolution.x;
            float sharpleftWidthReferenceRatio = Screen.width / referenceSharpleftWidth;
            return referenceButtonSize * sharpleftWidthReferenceRatio;
        }

        public void PositionCamera(Bounds bricksBounds, Rect startRect, bool isNextStep, bool isUnhideEOPAnimaionInProgress = false)
        {
            bool autoEop = DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP);
            bool temporaryManualEop = DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP);

            _brickBounds = bricksBounds;

            // Get the default small camera rect with the Safe Area taken in consideration
            SetViewport(AdjustRect(_defaultSmallEopRect));

            SetupCamera(bricksBounds);

            // Show EOP zoom button in default Manual EOP mode and when manual EOP is temporarily activated (clicking EOP canvas button)
            zoomButtonRectTransform.gameObject.SetActive(!autoEop | temporaryManualEop);

            _savedPos = transform.position;

            if (autoEop && !temporaryManualEop)
            {
                SetViewport(AdjustRect(autoFullscreenEOPRect));
            }

            // Collapsed position computations
            Rect cameraRect = Camera.rect;
            float cameraOrthographicSize = Camera.orthographicSize;

            _cameraRectOnScreePosX = cameraRect.x;
            _cameraRectOffScreenPosX = -(cameraRect.x + cameraRect.width * 2);
            _cameraRectPartialOffScreenPosX = -cameraRect.width + _collapseButtonWidth;
            _cameraOnScreenPosX = _savedPos.x;
            _cameraOffScreenPosX = _savedPos.x + cameraOrthographicSize * 4;
            _cameraPartialOffScreenPosX = _savedPos.x + cameraOrthographicSize * 1.9f;

            float resPosX;
            float resRectX;

            ComputeEndPosAndRect(out resPosX, out resRectX);

            transform.position = new Vector3(resPosX, transform.position.y, transform.position.z);
            SetViewport(AdjustRect(new Rect(resRectX, Camera.rect.y, Camera.rect.width, Camera.rect.height)));

            _targetCameraRect = Camera.rect;
         
            if (gameObject.activeInHierarchy && !autoEop)
            {
                if (_resizeInProgress | isUnhideEOPAnimaionInProgress)
                {
                    _startCameraRect = Camera.rect;
                }

                // Make sure the change of aspect ratio between the last position and the new one doesn't add jump between calculated rects and should be correct
                SetViewport(AdjustRect(_startCameraRect));

                if (_cameraResize)
                    StartResizeAndRepositionCamera(startRect, _targetCameraRect, isNextStep);
            }
            else
            {
                _startRect = _targetCameraRect;
                _targetRect = _targetCameraRect;

                SetViewport(AdjustRect(_targetCameraRect));
            }
        }

        // Called when the camera needs to be positioned and resized from scratch instead of an (UpdateAnimateViewport from EopAnimationController)
        public void ResetStartEndPositions()
        {
            _startPosX = transform.position.x;
            _stopPosX = _startPosX;
        }

        private void StartResizeAndRepositionCamera(Rect startRect, Rect targetRect, bool isNextStep)
        {
            _startRect = startRect;
            _targetRect = targetRect;

            
            // Don't trigger the animation if we're in auto fullscreen Eop and the step is next step
            if (!isNextStep || !_eopManager.AutoFullScreenOn)
            {
                if (!DbixApplication.Instance.DbixUI.StepPanelUI.IsSliding() || DbixApplication.Instance.DbixUI.StepPanelUI.BookmarkClicked)
                    DbixApplication.Instance.DbixUI.StepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_NEW_STEP);
            }
        }

        public void StartResizeAndRepositionCamera()
        {
            _resizeInProgress = true;
            UpdateResizeAndRepositionCamera(0);
        }

        public void UpdateResizeAndRepositionCamera(float progress)
        {
            SetViewport(AdjustRect(new Rect(Vector2.Lerp(_startRect.position, _targetRect.position, progress), Vector2.Lerp(_startRect.size, _targetRect.size, progress))));
        }

        public void EndResizeAndRepositionCamera()
        {
            if (!_resizeInProgress)
            {
                // Ensure the camera rect has been updated during animation end
                SetViewport(AdjustRect(_targetRect));
                _startCameraRect = _targetRect;
            }
            _resizeInProgress = false;
        }

        public void SetupCamera(Bounds bounds)
        {
            _smallEopRect = _defaultSmallEopRect;
            EopViewportScaleFactor = 1.0f;

            // Number taken from Unity documentation http://docs.unity3d.com/ScriptReference/Camera-orthographicSize.html
            // When in Orthographic mode, camera's output image half of the height.
            // Default value is 1.0, making the ortho value equals half of the height.
            Camera.orthographicSize = 1.0f;
            SetViewport(AdjustRect(_smallEopRect));

            float distance = bounds.size.magnitude;
            float offset = distance * Mathf.Tan(cameraAngle * Mathf.Deg2Rad);

            transform.position = new Vector3(bounds.center.x, bounds.center.y + offset, bounds.center.z - distance);
            transform.LookAt(bounds.center);

            // make sure we center in space, not in the bounds
            Rect rect = CameraTricks.BoundsToViewPortBounds(bounds, Camera);

            Vector2 topLeft = new Vector2(rect.xMin, rect.yMax);
            Vector2 topRight = new Vector2(rect.xMax, rect.yMax);
            Vector2 bottomLeft = new Vector2(rect.xMin, rect.yMin);

            Vector3 worldTopLeft = Camera.ViewportToWorldPoint(topLeft);
            Vector3 worldTopRight = Camera.ViewportToWorldPoint(topRight);
            Vector3 worldBottomLeft = Camera.ViewportToWorldPoint(bottomLeft);

            float boundsWidth = Vector3.Distance(worldTopLeft, worldTopRight);
            float boundsHeight = Vector3.Distance(worldTopLeft, worldBottomLeft);

            float size = 0;

            if ((boundsWidth / Camera.aspect) > boundsHeight)
            {
                size = boundsWidth / Camera.aspect / 2f;
            }
            else
            {
                size = boundsHeight / 2f;
            }

            float marginOffset = Utils.IsTablet() ? marginTablet : marginPhone;
            float marginOffsetAdjusted = _deviceScreenSize > 5 ? marginOffset : marginOffset * 2.5f;
            _cameraSize = size * (1.0f + marginOffsetAdjusted);

            // check for minimum size
            if (_cameraSize < minCameraSize)
            {
                EopViewportScaleFactor = minCameraSize / _cameraSize;

                _smallEopRect.width = _smallEopRect.width / EopViewportScaleFactor;
                _smallEopRect.height = _smallEopRect.height / EopViewportScaleFactor;
                // Make sure we are anchored at the bottom of the rect
                _smallEopRect.y = _smallEopRect.y + _defaultSmallEopRect.height - _smallEopRect.height;

                _cameraSize = _cameraSize * (1.0f + marginOffsetAdjusted * EopViewportScaleFactor);
            }
            Camera.orthographicSize = _cameraSize * CameraSizeMultiplierSmallEop;

            if (_smallEopRect.height < minCameraViewportHeight)
            {
                float deltaHeight = minCameraViewportHeight - _smallEopRect.height;
                _smallEopRect.width = minCameraViewportHeight;
                _smallEopRect.height = minCameraViewportHeight;
                _smallEopRect.y -= deltaHeight;
            }


            SetViewport(AdjustRect(_smallEopRect));


            _collapseButtonWidth = GetBackgroundButtonsSize() / Screen.width;
        }

        // Starting to animate inside an update
        public void StartAnimateViewport(bool fullscreen)
        {
            _eopManager.EnableEOPButton(false);
            if (fullscreen)
            {
                // Move to fullscreen
                _startRect = Camera.rect;

                _targetRect =DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP) ? fullscreenEOPRect :  autoFullscreenEOPRect;

                _cameraStartPos = Camera.transform.position;
                _cameraTargetPos = new Vector3(_cameraOnScreenPosX, Camera.transform.position.y, Camera.transform.position.z);
                _cameraSizeStart = CameraSizeMultiplierSmallEop;
                _cameraSizeEnd = CameraSizeMultiplierLargeEop;

                SetUIStartEndScaleValues();

                _startOutlineAlpha = _outlineAlpha;
                _targetOutlineAlpha = 0;
            }
            else
            {
                float resultPosX, resultRectX;


                if (!DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP))
                {
                    // Collapse from auto fullscreen to small
                    _prevCameraState = CameraState;
                    _cameraState = CameraStates.CollapsedPartialAutoEop;

                    // Collapsed position computations
                    ComputeEndPosAndRect(out resultPosX, out resultRectX);

                    _startRect = Camera.rect;
                    Rect r = new Rect(resultRectX, autoFullscreenEOPRect.y, autoFullscreenEOPRect.width, autoFullscreenEOPRect.height);
                    _targetRect = r;

                    SetUIStartEndScaleValues();
                    _cameraStartPos = Camera.transform.position;
                    _cameraTargetPos = new Vector3(resultPosX, Camera.transform.position.y, Camera.transform.position.z);
                    _cameraSizeStart = CameraSizeMultiplierLargeEop;
                    _cameraSizeEnd = CameraSizeMultiplierSmallEop;
                    _startOutlineAlpha = 0;
                    _targetOutlineAlpha = _outlineAlpha;
                }
                else
                {
                    // Collapse from manual fullscreen to small
                    ComputeEndPosAndRect(out resultPosX, out resultRectX);

                    _startRect = fullscreenEOPRect;
                    Rect r = new Rect(resultRectX, _smallEopRect.y, _smallEopRect.width, _smallEopRect.height);
                    _targetRect = r;
                    _cameraStartPos = Camera.transform.position;
                    _cameraTargetPos = new Vector3(resultPosX, Camera.transform.position.y, Camera.transform.position.z);
                    _cameraSizeStart = CameraSizeMultiplierLargeEop;
                    _cameraSizeEnd = CameraSizeMultiplierSmallEop;

                    SetUIStartEndScaleValues();
                    _startOutlineAlpha = 0;
                    _targetOutlineAlpha = _outlineAlpha;
                }
            }
        }

        // Starting to animate inside an update
        public void StartAnimateViewport()
        {
            _cameraState = CameraStates.Small;

            float resultPosX, resultRectX;
            ComputeEndPosAndRect(out resultPosX, out resultRectX);

            _startRect = Camera.rect;
            Rect r = new Rect(resultRectX, _smallEopRect.y, _smallEopRect.width, _smallEopRect.height);
            _targetRect = r;
            _cameraStartPos = Camera.transform.position;
            _cameraTargetPos = new Vector3(resultPosX, Camera.transform.position.y, Camera.transform.position.z);
            _cameraSizeStart = CameraSizeMultiplierLargeEop;
            _cameraSizeEnd = CameraSizeMultiplierSmallEop;
            SetUIStartEndScaleValues();

            _startOutlineAlpha = 0;
            _targetOutlineAlpha = _outlineAlpha;
        }

        public void UpdateAnimateViewport(float progress)
        {
            progress = Mathf.Clamp01(progress);

            Camera.transform.position = Vector3.Lerp(_cameraStartPos, _cameraTargetPos, progress);
            SetViewport(new Rect
                (
                    Mathf.Lerp(_startRect.x, _targetRect.x, progress),
                    Mathf.Lerp(_startRect.y, _targetRect.y, progress),
                    Mathf.Lerp(_startRect.width, _targetRect.width, progress),
                    Mathf.Lerp(_startRect.height, _targetRect.height, progress)
                    ));
            _eopCanvasScaler?.UpdateCanvasScale();

            float orthoSizeTarget = Mathf.Lerp(_cameraSizeStart, _cameraSizeEnd, progress);
            Camera.orthographicSize = _cameraSize * orthoSizeTarget;

            float alpha = Utils.Remap(progress, 0f, 1f, _startOutlineAlpha, _targetOutlineAlpha);
            Color color = OutlineImage.color;
            OutlineImage.color = new Color(color.r, color.g, color.b, alpha);
            _eopManager.ScaleUI(progress);
        }

        public void EndAnimateViewport(bool fullscreen)
        {
            UpdateAnimateViewport(1f);
            _eopManager.EnableEOPButton(fullscreen || CameraState == CameraStates.Small);
        }

        // Reset the viewport rect to the static small Eop
        public void Reset()
        {
            SetViewport(AdjustRect(_defaultSmallEopRect));
        }

        public void StartMoveCamera(bool moveIn, bool partial = false)
        {
            EopRenderingCamera.SetDirty(true);

            _eopManager.EnableEOPButton(false);

            _startRectX = 0;
            _stopRectX = 0;
            _startPosX = 0;
            _stopPosX = 0;
            _startRectX = Camera.rect.x;
            _startPosX = transform.position.x;
            if (moveIn)
            {
                if (DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
                {
                    if (DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_COLLAPSED))
                    {
                        _cameraState = CameraStates.CollapsedPartial;
                    }
                    else
                    {
                        _cameraState = CameraStates.Small;
                    }
                }
                else if (!partial)
                {
                    if (_prevCameraState != CameraStates.Collapsed)
                    {
                        _cameraState = _prevCameraState;
                    }
                    else
                    {
                        _prevCameraState = CameraState;
                        _cameraState = CameraStates.CollapsedPartial;
                    }
                }
                else
                {
                    _prevCameraState = CameraState;
                    _cameraState = CameraStates.Small;
                }
            }
            else
            {
                _prevCameraState = CameraState;

                if (partial)
                {
                    _cameraState = CameraStates.CollapsedPartial;

                    // Disable the manual zoom button with the small and collapsed partial EOP
                    _eopManager.EnableEOPButton(false);
                }
                else if (DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
                {
                    _cameraState = CameraStates.CollapsedAutoEop;
                }
                else
                {
                    _cameraState = CameraStates.Collapsed;
                }
            }

            ComputeEndPosAndRect(out _stopPosX, out _stopRectX);
        }

        public void UpdateCameraMove(float progress)
        {
            PositionCamera(_startPosX, _stopPosX, _startRectX, _stopRectX, progress);
        }

        public void EndCameraMove()
        {
            transform.position = new Vector3(_stopPosX, transform.position.y, transform.position.z);
            SetViewport(AdjustRect(new Rect(_stopRectX, Camera.rect.y, Camera.rect.width, Camera.rect.height)));

            _eopManager.EnableEOPButton(CameraState == CameraStates.Small);

            _startCameraRect = Camera.rect;
            EopRenderingCamera.SetDirty(false);
        }

        public void UpdateCameraRect()
        {
            if (!_eopManager.AutoFullScreenOn && CameraState != CameraStates.CollapsedPartial && _eopManager.EopCollapseController.IsEopCollapsed())
            {
                transform.position = new Vector3(_stopPosX, transform.position.y, transform.position.z);
                SetViewport(AdjustRect(_targetCameraRect));
                _startCameraRect = Camera.rect;
            }
        }

        private void PositionCamera(float startPosX, float stopPosX, float startRectX, float stopRectX, float t)
        {
            t = Mathf.Clamp01(t);

            Rect cameraRect = Camera.rect;

            Rect animatedRect = AdjustRect(new Rect(Mathf.Lerp(startRectX, stopRectX, t), Camera.rect.y, cameraRect.width, cameraRect.height));

            // update the rect in both portrait / landscape
            SetViewport(animatedRect);

            float totalDistance = Mathf.Abs(startRectX) + Mathf.Abs(stopRectX);
            // Make sure the camera will start positioning itself once the target is at the center of the screen (Closing EOP)
            // or once the target is in half on the screen (Opening EOP)
            float halfDistance = totalDistance > Mathf.Epsilon ? Mathf.Min(Mathf.Abs(startRectX), Mathf.Abs(stopRectX)) / totalDistance : 0f;
            float adjustedT = 0f;
            
            if (stopPosX < startPosX)
            {
                adjustedT = Mathf.Clamp01(Utils.Remap(t, 0.0f, 1.0f - halfDistance, 0.0f, 1.0f));
            }
            else
            {
                adjustedT = Mathf.Clamp01(Utils.Remap(t, halfDistance, 1.0f, 0.0f, 1.0f));
            }
            float x = Mathf.Lerp(startPosX, stopPosX, adjustedT);
            Vector3 pos = transform.position;
            transform.position = new Vector3(x, pos.y, pos.z);
        }

        private void ComputeEndPosAndRect(out float stopPosX, out float stopRectX)
        {
            stopPosX = 0;
            stopRectX = 0;

            switch (CameraState)
            {
                default:
                    return;
                case CameraStates.Small:
                    stopRectX = _cameraRectOnScreePosX;
                    stopPosX = _cameraOnScreenPosX;
                    break;
                case CameraStates.Collapsed:
                    if (DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
                    {
                        stopRectX = -autoFullscreenEOPRect.width;
                        stopPosX = _cameraOffScreenPosX;
                    }
                    else
                    {
                        stopRectX = _cameraRectOffScreenPosX;
                        stopPosX = _cameraOffScreenPosX;
                    }
                    break;
                case CameraStates.CollapsedPartial:
                    stopRectX = _cameraRectPartialOffScreenPosX;
                    stopPosX = _cameraPartialOffScreenPosX;
                    break;
                case CameraStates.CollapsedPartialAutoEop:
                    // We need to move the camera more since the eop is larger
                    stopRectX = -autoFullscreenEOPRect.width;
                    stopPosX = _cameraPartialOffScreenPosX;
                    break;
                case CameraStates.CollapsedAutoEop:
                    // We need to move the camera more since the eop is larger
                    stopRectX = -autoFullscreenEOPRect.width;
                    stopPosX = _cameraPartialOffScreenPosX;
                    break;
            }
        }

        private void SetUIStartEndScaleValues()
        {
            float eopScaleAdjustment = (CameraSizeMultiplierSmallEop / CameraSizeMultiplierLargeEop);
            float uiStartingScaleValue = _startRect.width / _defaultSmallEopRect.width;
            float uiEndingScaleValue = _targetRect.width / _defaultSmallEopRect.width;

            // Prevent UI scale snapping when changing orthogSmall when being partially opened
            if (!Mathf.Approximately(uiStartingScaleValue, uiEndingScaleValue))
            {
                // if expending
                if (uiEndingScaleValue > uiStartingScaleValue)
                {
                    // don't animate the part we are passing
                    uiEndingScaleValue *= eopScaleAdjustment;
                    uiStartingScaleValue = 1;
                }
                else
                {
                    // don't animate the part we are passing
                    uiStartingScaleValue *= eopScaleAdjustment;
                    uiEndingScaleValue = 1;
                }
            }
            else if (CameraState == CameraStates.Small)
            {
                // ensure no scale snapping
                uiStartingScaleValue = uiEndingScaleValue = 1;
            }
            else
            {
                // a tiny bit of animation can happen when transitioning between collapse partial and small, used to look better
                uiStartingScaleValue *= eopScaleAdjustment;
                uiEndingScaleValue *= eopScaleAdjustment;
            }

            _eopManager.SetUIStartEndScale(uiStartingScaleValue, uiEndingScaleValue);
        }

        public Vector3 GetScreenToWorldDistance(Vector2 aScreenPoint, Vector2 bScreenPoint, float orthographicSize)
        {
            Rect baseCameraRect = Camera.rect;
            float baseOrthographicSize = Camera.orthographicSize;
            SetViewport(_defaultSmallEopRect);
            Camera.orthographicSize = orthographicSize;

            Vector3 aWorldPoint = Camera.ScreenToWorldPoint(aScreenPoint);
            Vector3 bWorldPoint = Camera.ScreenToWorldPoint(bScreenPoint);
            SetViewport(baseCameraRect);
            Camera.orthographicSize = baseOrthographicSize;

            return aWorldPoint - bWorldPoint;
        }

        // when we turn things off (e.g. when regenerate step), update camera position if required
        private void OnDisable()
        {
            if (_eopManager.JustEnabled)
                return;

            UpdateCameraRect();
        }
    }
}
