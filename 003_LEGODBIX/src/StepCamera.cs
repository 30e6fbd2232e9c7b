/*
 * Drives the Unity camera that frames one building step at a time: it snaps or animates to each
 * step's StepCameraData, and turns pan, swipe, pinch and double-tap gestures into camera pans,
 * orbits, zooms and resets. Gesture handlers and bounds clamping read the current StepCameraData,
 * so Position must run before gestures or animations arrive. Pan and zoom keep a focus point,
 * which sits focusPointDistance along the camera's forward axis, inside the bounds built by
 * UpdateBoundsWithFocusPoint. A reset locks every input zone and raises CameraResetEvent, and the
 * zones stay locked until OnResetComplete is called. StepCameraData holds each step's pose,
 * fittings and projection; zoom and animation change its focusPointDistance, and its Reset method
 * restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LEGO.Base;
using LEGO.DBILib;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;
using Box = LEGO.DBILib.Box;

namespace LEGO.DBIX {
    /// <summary>
    /// Owns the camera transform, its "Light" child and the gesture subscriptions on InputManager.
    /// </summary>
    public class StepCamera : MonoBehaviour {
        public delegate void CameraResetHandler(bool animated);

        /// <summary>
        /// Each bit enables one gesture handler, which tests it with a bitwise AND, so NONE blocks
        /// all four and ALL allows all four.
        /// </summary>
        [Flags]
        public enum Gestures {
            NONE = 0,
            SWIPE = 1 << 0,
            PAN = 1 << 1,
            ZOOM = 1 << 2,
            DOUBLE_TAP = 1 << 3,
            ALL = SWIPE | PAN | ZOOM | DOUBLE_TAP,
        }
        /// <summary>
        /// Initialize sets this back to ALL whenever a new path is loaded.
        /// </summary>
        public Gestures ActiveGestures { get; set; } = Gestures.ALL;
        
        [Space]
        [Header("Camera Movement Settings")]
        [Range(0, 10)]
        [SerializeField]
        private float boundsExtents = 2.0f;

        [Space]
        [Range(0f, 10)]
        [SerializeField]
        private float panSensitivity = 0.1f;

        [Space]
        [Range(0, 200)]
        [SerializeField]
        private float orbitSensitivity = 100;

        [Space]
        [Header("Zoom Settings")]
        [Range(0, 100)]
        [SerializeField]
        private float zoomSensitivity = 40;

        [Range(0.1f, 20)]
        [SerializeField]
        private float zoomInLimit = 5;

        [Range(0.25f, 1f)]
        [SerializeField]
        private float zoomOutPercentageExtraFromFittingDistance = 0.5f;

        [SerializeField]
        private StepCameraSO stepCameraSo;

        [SerializeField]
        public BricksSwapper brickSwapper;

        [SerializeField]
        public AlignmentBackground alignmentBackground;
        
        [SerializeField]
        private BackgroundFill backgroundFill;

        /// <summary>
        /// Listeners carry out the reset; input stays locked until OnResetComplete runs.
        /// </summary>
        public event CameraResetHandler CameraResetEvent;
        public Camera Camera { get; private set; }
        public DbixRenderingCamera RenderingCamera { get; private set; }
        /// <summary>
        /// Set when a touch begins in the EOP zone and cleared on any touch exit; while it is set,
        /// every gesture handler returns early.
        /// </summary>
        public bool IgnoreTouchGestures { get; private set; }
        public float FocusPointDistance => _stepCameraData.focusPointDistance;
        public BoundsTracker BoundsTracker { get; private set; }

        private StepInfo _step;

        /// <summary>
        /// _modelBounds holds the expanded visible-brick bounds, _extendedBounds also takes in the
        /// focus target, and _currentBounds is whichever of the two ClampFocusPointPosition is
        /// using.
        /// </summary>
        private Bounds _modelBounds, _extendedBounds, _currentBounds;

        /// <summary>
        /// Guards RegisterGestures so that each handler is added at most once.
        /// </summary>
        private bool _gesturesRegistered = false;

        private StepCameraData _stepCameraData;

        private Coroutine _animationCoroutine;

        /// <summary>
        /// Kept so StopCameraAnimation can still run the callback of an interrupted animation.
        /// </summary>
        private Action _onCompleteAnimation;

        /// <summary>
        /// The last position written by the animation loop; ResetPosition returns to it.
        /// </summary>
        private Vector3 _position;

        private Transform _lightTransform;

        protected void Awake() {
            // Stores the component in the shared asset in Awake, so it is there before any Start
            // method runs.
            stepCameraSo.stepCamera = GetComponent<Camera>();
            _lightTransform = transform.Find("Light");
        }

        private void OnDestroy() {
            stepCameraSo.stepCamera = null;
        }

        private void Start() {
            Camera = GetComponent<Camera>();
            RenderingCamera = GetComponent<DbixRenderingCamera>();
            // Registers this camera's whole view as the MAIN input zone; the pan, orbit and zoom
            // handlers ignore other zones.
            InputManager.Instance.AddInputZone(new InputManager.InputZone(InputManager.Zone.MAIN, Camera));
            IgnoreTouchGestures = false;
        }

        public void Initialize(PathInfo pathInfo) {
            // Unsubscribing and then subscribing leaves exactly one subscription, whatever state
            // came before.
            RegisterGestures(false);
            RegisterGestures();

            BoundsTracker = new BoundsTracker(pathInfo);
            
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;

            ActiveGestures = Gestures.ALL;

            if (RenderingCamera != null) {
                RenderingCamera.Init(this);
                // Assumes the path has at least one step; the rendering camera is set up with the
                // scene bricks of the last step's parent.
                StepInfo lastStep = pathInfo.Steps[pathInfo.Steps.Count - 1];
                RenderingCamera.Setup(lastStep.Parent.GetSceneBricks(0, int.MaxValue));
            }
        }

        public void RegisterGestures(bool register = true) {
            // Returns early when already in the requested state, so repeated calls never add or
            // remove a handler twice.
            if (_gesturesRegistered == register)
                return;
            
            _gesturesRegistered = register;
            
            if (register) {
                InputManager.Instance.AnyTouchEnterRecognized += TouchStarted;
                InputManager.Instance.PanGestureRecognized += PanCamera;
                InputManager.Instance.SwipeGestureRecognized += OrbitCamera;
                InputManager.Instance.PinchGestureRecognized += ZoomCamera;
                InputManager.Instance.DoubleTapRecognized += DoubleTapResetCamera;
                InputManager.Instance.AnyTouchExitRecognized += TouchEnded;
            } else {
                InputManager.Instance.AnyTouchEnterRecognized -= TouchStarted;
                InputManager.Instance.PanGestureRecognized -= PanCamera;
                InputManager.Instance.SwipeGestureRecognized -= OrbitCamera;
                InputManager.Instance.PinchGestureRecognized -= ZoomCamera;
                InputManager.Instance.DoubleTapRecognized -= DoubleTapResetCamera;
                InputManager.Instance.AnyTouchExitRecognized -= TouchEnded;
            }
        }

        public void SetActive(bool value) {
            // Only toggles the component; the event subscriptions stay in place, so
            // RegisterGestures(false) is what stops gesture input.
            enabled = value;
        }

        public void Position(StepCameraData stepCameraData) {
            // Restores the previous data's focusPointDistance, undoing any zoom on it, so that
            // step starts at its authored distance when used again.
            if (_stepCameraData != null)
                _stepCameraData.Reset();
            
            _stepCameraData = stepCameraData;
            _stepCameraData.Reset();

            transform.position = _stepCameraData.position;
            transform.rotation = _stepCameraData.rotation;
            Camera.fieldOfView = _stepCameraData.fov;
            Camera.projectionMatrix = _stepCameraData.projectionMatrix;
            Camera.orthographic = _stepCameraData.orthographic;
            Camera.orthographicSize = _stepCameraData.orthographicSize;

            Vector3 lightEuler = _lightTransform.localEulerAngles;
            // The light is tilted 65 degrees for orthographic views and 23 otherwise;
            // CoAnimateCamera uses the same rule.
            lightEuler.x = _stepCameraData.orthographic ? 65 : 23;
            _lightTransform.localEulerAngles = lightEuler;
            
            if(backgroundFill)
                backgroundFill.UpdateTransform();
        }

        /// <summary>
        /// Stores the step, which OnDrawGizmos checks before drawing the fittings.
        /// </summary>
        public void Position(StepInfo step) {
            _step = step;
            Position(step.CameraData);
        }

        /// <summary>
        /// Rebuilds the clamp bounds from the visible bricks and the current step target; call it
        /// after the step or the pose changes.
        /// </summary>
        public void UpdateBoundsWithFocusPoint() {
            _modelBounds = BoundsTracker.ComputeVisibleBricksBounds();
            _modelBounds.Expand(boundsExtents);

            _currentBounds = _modelBounds;
            
            var focusPointPosition = _stepCameraData.target;
            // When the target lies outside the padded brick bounds, the bounds are grown to reach
            // it; otherwise both fields hold the same box.
            if (!_modelBounds.Contains(focusPointPosition)) {
                _extendedBounds = BoundsTracker.GetExtendedBoundsWithPoint(_currentBounds, focusPointPosition, boundsExtents);
                _currentBounds = _extendedBounds;
            } else {
                _extendedBounds = _currentBounds;
            }
        }

        private void TouchStarted(InputManager.Zone zone, Vector2 position) {
            // A touch that starts in the EOP zone suppresses the other gestures until it ends.
            if (zone == InputManager.Zone.EOP)
                IgnoreTouchGestures = true;
        }

        private void TouchEnded(InputManager.Zone zone, Vector2 position) {
            IgnoreTouchGestures = false;
        }

        /// <summary>
        /// Moves the camera in its own right/up plane, then shifts it again by whatever correction
        /// was needed to keep the focus point inside the bounds.
        /// </summary>
        private void PanCamera(InputManager.Zone zone, Vector2 delta) {
            if (IgnoreTouchGestures || !zone.HasFlag(InputManager.Zone.MAIN))
                return;

            if ((ActiveGestures & Gestures.PAN) == 0)
                return;

            StopCameraAnimation();

            // Negated, so the camera moves against the delta: delta (1, 0) with sensitivity 0.1 at
            // distance 20 moves the camera 2 units to its left.
            Vector2 scaledPanDelta = -delta * panSensitivity * _stepCameraData.focusPointDistance;
            Transform thisTransform = this.transform;
            Vector3 newPosition = thisTransform.position + thisTransform.right * scaledPanDelta.x + thisTransform.up * scaledPanDelta.y;
            Vector3 focusPointPosition = newPosition + thisTransform.forward * _stepCameraData.focusPointDistance;

            Vector3 constrainedPosition = ClampFocusPointPosition(focusPointPosition);
            // Applying the clamp offset to the camera keeps its direction and its distance to the
            // clamped focus point.
            newPosition += constrainedPosition - focusPointPosition;
            thisTransform.position = newPosition;
        }

        /// <summary>
        /// Once the focus point is back inside the model bounds while the extended bounds are in
        /// use, it switches to the tighter model bounds. These stay in use until
        /// UpdateBoundsWithFocusPoint runs again.
        /// </summary>
        private Vector3 ClampFocusPointPosition(Vector3 position) {
            bool swapBoundsIfContains =
                _currentBounds == _extendedBounds &&
                _modelBounds.Contains(position);
            if (swapBoundsIfContains)
                _currentBounds = _modelBounds;

            Vector3 focusPointPosition = _stepCameraData.target;
            // Changes the stored bounds in place, so the clamp box always contains the step
            // target.
            _currentBounds.Encapsulate(focusPointPosition);
            if (!_currentBounds.Contains(position))
                position = _currentBounds.ClosestPoint(position);

            return position;
        }
        
        /// <summary>
        /// Moves the camera along its forward axis, turns the result into a distance from the focus
        /// point and clamps it, so the viewing direction never changes.
        /// </summary>
        private void ZoomCamera(InputManager.Zone zone, float delta, Vector2 position) {
            if (IgnoreTouchGestures || !zone.HasFlag(InputManager.Zone.MAIN) || (ActiveGestures & Gestures.ZOOM) == 0)
                return;

            Transform thisTransform = transform;
            Vector3 originalPos = thisTransform.position;

            StopCameraAnimation();

            Vector3 focusPointPosition = originalPos + thisTransform.forward * _stepCameraData.focusPointDistance;

            Vector3 zoomDelta = zoomSensitivity * delta * thisTransform.forward;
            Vector3 newPos = originalPos + zoomDelta;

            // Example: a bounds diagonal of 4 with zoomInLimit 5 gives 20, and max 30 with p 0.5
            // gives 10, so the minimum distance is 10.
            float minDist = Mathf.Min(
                _currentBounds.size.magnitude * zoomInLimit,
                _stepCameraData.maxZoomOutDistance / (1 + zoomOutPercentageExtraFromFittingDistance) * (1 - zoomOutPercentageExtraFromFittingDistance)
            );
            float maxDist = _stepCameraData.maxZoomOutDistance;

            // min dist should never be beyond the max dist
            if (minDist > maxDist)
                minDist = maxDist;

            float newZoomDistance = Vector3.Distance(newPos, focusPointPosition);
            newZoomDistance = Mathf.Clamp(newZoomDistance, minDist, maxDist);

            _stepCameraData.focusPointDistance = newZoomDistance;
            // The position is rebuilt from the fixed focus point, so only the distance changes.
            thisTransform.position = focusPointPosition - thisTransform.forward * _stepCameraData.focusPointDistance;

            // Only pans when the clamped distance is not at either limit, so zoom stops drifting
            // once it can go no further.
            if (Math.Abs(newZoomDistance - minDist) > float.Epsilon && Math.Abs(newZoomDistance - maxDist) > float.Epsilon) {
                // If we actually zoomed, pan towards the pointer position
                Vector2 panDelta = Mathf.Abs(delta) * -2 * PixelsToScreenCenter(position);
                PanCamera(InputManager.Zone.MAIN, panDelta);
            }
        }

        /// <summary>
        /// Both branches come to (p − half) / half, using integer half sizes: on a screen 1000
        /// wide, x = 750 gives 0.5 and x = 0 gives −1.
        /// </summary>
        private Vector2 PixelsToScreenCenter(Vector2 position) {
            Vector2 v = Vector2.zero;
            int x = Screen.width / 2;
            int y = Screen.height / 2;

            if (position.x > x) {
                v.x = (position.x - x) / x;
            } else {
                v.x = -(x - position.x) / x;
            }

            if (position.y > y) {
                v.y = (position.y - y) / y;
            } else {
                v.y = -(y - position.y) / y;
            }

            return v;
        }

        /// <summary>
        /// Swipe x turns into yaw and swipe y into negated pitch, both around rotationPoint.
        /// </summary>
        private void OrbitCamera(InputManager.Zone zone, Vector3 delta) {
            if (IgnoreTouchGestures || !zone.HasFlag(InputManager.Zone.MAIN) || (ActiveGestures & Gestures.SWIPE) == 0)
                return;

            StopCameraAnimation();

            float y = delta.x * orbitSensitivity;
            float x = -delta.y * orbitSensitivity;
            
            // Yaw turns around the up axis of emt's rotation rather than world up; pitch then uses
            // the camera's right axis after the yaw.
            Vector3 up = _stepCameraData.emt.rotation * Vector3.up;
            transform.RotateAround(_stepCameraData.rotationPoint, up, y);
            transform.RotateAround(_stepCameraData.rotationPoint, transform.right, x);
        }
        
        private void DoubleTapResetCamera(InputManager.Zone zone, Vector2 pos) {
            // Ignored while the zone is locked, which includes the time between ResetCamera and
            // OnResetComplete.
            if (IgnoreTouchGestures || InputManager.Instance.LockedZone.HasFlag(zone) || (ActiveGestures & Gestures.DOUBLE_TAP) == 0)
                return;

            DbixApplication.Instance.DbixUI.StepPanelUI.FadeResetButton(false, 0.5f);
            ResetCamera(zone);
        }

        /// <summary>
        /// Only MAIN-zone requests go through; locking every zone keeps gestures out while
        /// listeners carry out the reset.
        /// </summary>
        public void ResetCamera(InputManager.Zone zone, bool animated = true) {
            if (!zone.HasFlag(InputManager.Zone.MAIN))
                return;

            InputManager.Instance.LockZones(InputManager.Zone.ALL);
            CameraResetEvent?.Invoke(animated);
        }

        /// <summary>
        /// Bounds are rebuilt for the new pose before input is unlocked.
        /// </summary>
        public void OnResetComplete() {
            UpdateBoundsWithFocusPoint();
            InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
        }

        /// <summary>
        /// Stopping first means an animation still running calls its own completion callback before
        /// the new one starts.
        /// </summary>
        public void AnimateCamera(StepInfo stepInfo, Action onCompleted = null) {
            StopCameraAnimation();
            _onCompleteAnimation = onCompleted;
            _animationCoroutine = StartCoroutine(CoAnimateCamera(stepInfo, onCompleted));
        }

        /// <summary>
        /// With a step, its projection is copied; with null, the camera goes back to Unity's
        /// default perspective projection.
        /// </summary>
        public void ResetOrtho(StepInfo stepInfo = null) {
            if (stepInfo != null) {
                Camera.orthographic = stepInfo.CameraData.orthographic;
                Camera.projectionMatrix = stepInfo.CameraData.projectionMatrix;
            } else {
                Camera.orthographic = false;
                Camera.ResetProjectionMatrix();
            }
        }

        /// <summary>
        /// An interrupted animation leaves the camera part way along its path, but its completion
        /// callback still runs.
        /// </summary>
        public void StopCameraAnimation() {
            if (_animationCoroutine != null) {
                StopCoroutine(_animationCoroutine);
                _onCompleteAnimation?.Invoke();
                _animationCoroutine = null;
            }
        }

        /// <summary>
        /// Over 0.8 s it interpolates the focus point and the distance rather than the camera
        /// position, so the camera sweeps around a moving target.
        /// </summary>
        private IEnumerator CoAnimateCamera(StepInfo stepInfo, Action onCompleted = null) {
            Transform stepCameraTransform = this.transform;

            Vector3 currentCameraPos = stepCameraTransform.position;
            float startDistance = FocusPointDistance;
            Vector3 startTarget = currentCameraPos + stepCameraTransform.forward * startDistance;
            Quaternion startRotation = stepCameraTransform.rotation;

            float startFov = Camera.fieldOfView;

            StepCameraData cameraData = stepInfo.CameraData;
            // Gives the target data its authored distance, undoing any earlier zoom on it.
            cameraData.Reset();
            
            float endDistance = cameraData.focusPointDistance;
            Vector3 endTarget = cameraData.target;
            Vector3 newCamPos = cameraData.position;
            Quaternion endRotation = cameraData.rotation;

            float endFov = cameraData.fov;

            bool samePos = (newCamPos - currentCameraPos).sqrMagnitude < 0.0000001f;
            bool sameRot = startRotation == endRotation;
            bool sameFov = Mathf.Abs(endFov - startFov) < 0.0001f;
            
            Matrix4x4 currentProjectionMatrix = Camera.projectionMatrix;

            Vector3 startLightRotation = _lightTransform.localEulerAngles;
            Vector3 endLightRotation = _lightTransform.localEulerAngles;
            endLightRotation.x = stepInfo.CameraData.orthographic ? 65 : 23;

            // When pose and field of view already match, the loop is skipped and the final state
            // is applied without waiting a frame.
            if (!samePos || !sameRot || !sameFov) {
                // Time advances by the frame delta, so the last frame may stop short of progress
                // 1; the final state is set after the loop.
                for (float time = 0, len = 0.8f; time < len; time += Time.deltaTime) {
                    float progress = time / len;
                    // Apply smoothstep function to the x value
                    progress = progress * progress * (3 - 2 * progress);

                    float orthoProgress = time / len;
                    // Quintic ease-in-out: 0.25 gives 0.015625 and 0.5 gives 0.5, so the
                    // projection changes late and quickly.
                    orthoProgress = orthoProgress < 0.5
                        ? 16 * Mathf.Pow(orthoProgress, 5)
                        : 1 - Mathf.Pow(-2 * orthoProgress + 2, 5) / 2;

                    Quaternion interpolatedRot = Quaternion.Lerp(startRotation, endRotation, progress);
                    stepCameraTransform.rotation = interpolatedRot;

                    // Writes to the outgoing step's data, so FocusPointDistance follows the
                    // animation; that data is reset after the loop.
                    _stepCameraData.focusPointDistance = Mathf.Lerp(startDistance, endDistance, progress);

                    Vector3 focusPointPosition = Vector3.Lerp(startTarget, endTarget, progress);
                    stepCameraTransform.position = focusPointPosition - stepCameraTransform.forward * _stepCameraData.focusPointDistance;

                    // LookAt aims the camera at the interpolated focus point and uses the
                    // interpolated rotation's up axis to control roll.
                    stepCameraTransform.LookAt(focusPointPosition, interpolatedRot * Vector3.up);

                    Camera.fieldOfView = Mathf.Lerp(startFov, endFov, progress);
                    Camera.projectionMatrix = Utils.MatrixLerp(currentProjectionMatrix, cameraData.projectionMatrix, orthoProgress);

                    _lightTransform.localEulerAngles = Vector3.Lerp(startLightRotation, endLightRotation, progress);

                    _position = stepCameraTransform.position;

                    if (backgroundFill)
                        backgroundFill.UpdateTransform();

                    yield return null;
                }
            }

            // Cleared before the callback runs, so a later StopCameraAnimation will not run the
            // callback a second time.
            _animationCoroutine = null;

            stepCameraTransform.rotation = endRotation;
            Vector3 camPos = endTarget - stepCameraTransform.forward * endDistance;
            stepCameraTransform.position = camPos;

            Camera.fieldOfView = endFov;
            Camera.projectionMatrix = cameraData.projectionMatrix;
            Camera.orthographic = stepInfo.CameraData.orthographic;
            Camera.orthographicSize = stepInfo.CameraData.orthographicSize;

            _lightTransform.localEulerAngles = endLightRotation;

            // Needs an earlier Position call. The outgoing data gets back its authored distance,
            // and the new step's data becomes current.
            _stepCameraData.Reset();
            _stepCameraData = cameraData;
            
            if (backgroundFill)
                backgroundFill.UpdateTransform();
            
            onCompleted?.Invoke();
        }

        /// <summary>
        /// Runs nested in the caller's coroutine and is not stored in _animationCoroutine, so
        /// StopCameraAnimation does not stop it.
        /// </summary>
        public IEnumerator AnimateFocus(StepInfo stepInfo) {
            yield return CoAnimateCamera(stepInfo);
            UpdateBoundsWithFocusPoint();
        }

        /// <summary>
        /// Moves the camera by (−aspect, 1, 0) in its local axes, with smoothstep easing; at aspect
        /// 1.5 that is 1.5 units left and 1 up. A zero duration jumps straight to the end.
        /// </summary>
        public IEnumerator AnimatePanToTopLeft(float duration) {
            float smallCircleRadius = 1;
            Vector3 startPos = transform.position;
            Vector3 endPos = new Vector3(-smallCircleRadius * DeviceUtils.GetAspectRatio(), smallCircleRadius, 0);
            endPos = startPos + transform.rotation * endPos;

            float elapsedTime = 0.0f;

            while (elapsedTime < duration) {
                float t = elapsedTime / duration;
                // Apply smoothstep function to the x value
                t = t * t * (3 - 2 * t);
                transform.position = Vector3.Lerp(startPos, endPos, t);
                elapsedTime += Time.deltaTime; // Increment elapsed time
                yield return null; // Wait for the next frame
            }

            transform.position = endPos; // Ensure camera is at the exact target position
        }

        /// <summary>
        /// _position is only written by the animation loop, so it stays at the origin until an
        /// animation has run at least one frame.
        /// </summary>
        public void ResetPosition() {
            transform.position = _position;
        }

        private void OnDrawGizmos() {
            var prev = Gizmos.color;

            // Draws the five fittings only after a step has been positioned and Start has set
            // Camera.
            if (_step != null && Camera != null) {
                DrawFitting(_stepCameraData.inbricksFitting, Color.blue);
                DrawFitting(_stepCameraData.subbuildFitting, Color.green);
                DrawFitting(_stepCameraData.visibleFitting, Color.red);
                DrawFitting(_stepCameraData.rangeFitting, Color.magenta);
                DrawFitting(_stepCameraData.actualFitting, Color.cyan);
            }

            Gizmos.color = Color.yellow;

            Gizmos.color = prev;
        }

        /// <summary>
        /// Marks the box corners with spheres and draws a wire cube centred between them.
        /// </summary>
        private void DrawFitting(LEGO.DBILib.Box fitting, Color c) {
            Gizmos.color = c;

            Box box = fitting;

            Vector3 min = box.Min.UnityValue.ToUnityVector3();
            Vector3 max = box.Max.UnityValue.ToUnityVector3();

            Gizmos.DrawSphere(min, 0.55f);
            Gizmos.DrawSphere(max, 0.55f);

            Vector3 size = max - min;
            Gizmos.DrawWireCube(min + size / 2, new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
        }
    }

    /// <summary>
    /// Pose, framing boxes and projection for one step; StepCamera reads it and changes only
    /// focusPointDistance on it.
    /// </summary>
    public class StepCameraData {
        public Vector3 position;
        public Vector3 target;
        public Vector3 rotationPoint;
        public string stepName;
        public Quaternion rotation;
        public float fov;
        /// <summary>
        /// Runtime value that zoom and animation change; Reset sets it back to the distance from
        /// position to target.
        /// </summary>
        public float focusPointDistance;
        /// <summary>
        /// Upper clamp for zoom, and the source of one of the minimum-distance candidates.
        /// </summary>
        public float maxZoomOutDistance;
        public Box visibleFitting;
        public Box inbricksFitting;
        public Box subbuildFitting;
        public Box rangeFitting;
        public Box actualFitting;
        /// <summary>
        /// StepCamera reads only its rotation, as the up axis for horizontal orbiting.
        /// </summary>
        public Matrix4x4 emt;
        public Matrix4x4 projectionMatrix;
        public bool orthographic;
        public float orthographicSize;
        public bool framed;
        public List<SceneBrick> inBricks;
        public bool oneToOne;
        public bool isExtraView; // An extra view is one that contains 'less' bricks on a subbuild
        public float scale = 1f;

        public void Reset() {
            focusPointDistance = Vector3.Distance(position, target);
        }
        
        /// <summary>
        /// Treats positions within 0.0001 as equal; rotations are compared with the Quaternion
        /// equality operator.
        /// </summary>
        public bool WillMove(StepCameraData other) {
            return (position - other.position).magnitude > 0.0001f || rotation != other.rotation;
        }
        
        public bool WillMove(Transform cameraTransform) {
            return (position - cameraTransform.position).magnitude > 0.0001f || rotation != cameraTransform.rotation;
        }
    }
}
