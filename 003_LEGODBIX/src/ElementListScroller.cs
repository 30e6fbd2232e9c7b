/*
 * Moves a camera along x between two bounds, driven either by swipes or by a scrollbar, and keeps
 * the two in step. Setup must run first: it subscribes to input events, stores the bounds and
 * camera, and maps the camera x onto a 0 to 1 scrollbar value. A touch enter starts tracking,
 * swipes shift the camera by a scaled delta, and a touch exit stops any running coroutine and ends
 * tracking. The _movingCamera flag stops the scrollbar listener from moving the camera again when
 * MoveCamera writes the scrollbar value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    /// <summary>
    /// Class for moving the camera when using the educational building instructions
    /// </summary>
    public class ElementListScroller : MonoBehaviour
    {
        [SerializeField]
        private Scrollbar scrollbar;

        [SerializeField]
        private float handleSize = 0.2f;

        private bool _touchInside;
        private Vector3 _delta = Vector3.zero;
        private Coroutine _moveCoroutine;
        private float _minX;
        private float _maxX;
        /// <summary>
        /// Duration in seconds over which MoveCameraCoroutine interpolates the delta to zero.
        /// </summary>
        private float _length = 0.3f;
        private Transform _cameraTransform;
        /// <summary>
        /// True only while MoveCamera writes the scrollbar value, so the onValueChanged listener
        /// ignores that change.
        /// </summary>
        private bool _movingCamera;

        /// <summary>
        /// Initialize the scroller
        /// </summary>
        /// <param name="minX">The minimum x coordinate of the camera.</param>
        /// <param name="maxX">The maximum x coordinate of the camera.</param>
        /// <param name="cameraTransform">The camera transform.</param>
        public void Setup(float minX, float maxX, Transform cameraTransform)
        {
            // Unsubscribing first means repeated Setup calls do not attach the input handlers
            // twice.
            Clear();

            // Add this class as a listener to the input manager events
            InputManager.Instance.AnyTouchEnterRecognized += AnyTouchEnter;
            InputManager.Instance.FullscreenSwipeGestureRecognized += SwipeGesture;
            InputManager.Instance.AnyTouchExitRecognized += AnyTouchExit;

            _minX = minX;
            _maxX = maxX;
            _cameraTransform = cameraTransform;
            // For example, with bounds 0 to 10 and camera x 2.5 the value is 0.25.
            scrollbar.value = (_cameraTransform.position.x - _minX) / (_maxX - _minX);
            scrollbar.size = handleSize;
            scrollbar.onValueChanged.AddListener(newValue =>
            {
                if (_movingCamera == false)
                {
                    var value = _cameraTransform.position;
                    // Inverse of the mapping in Setup: value 0.25 with bounds 0 to 10 gives x 2.5.
                    // The clamp keeps x within the bounds.
                    value.x = Mathf.Clamp(newValue * (_maxX - _minX) + _minX, _minX, _maxX);
                    _cameraTransform.position = value;
                }
            });
            OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
        }

        public void Clear()
        {
            InputManager.Instance.AnyTouchEnterRecognized -= AnyTouchEnter;
            InputManager.Instance.FullscreenSwipeGestureRecognized -= SwipeGesture;
            InputManager.Instance.AnyTouchExitRecognized -= AnyTouchExit;
        }

        private void AnyTouchEnter(InputManager.Zone zone, Vector2 position)
        {
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
                _moveCoroutine = null;
            }

            // Resets the delta so a value left from an earlier gesture is not counted at exit.
            _delta = Vector3.zero;
            _touchInside = true;
        }

        private void SwipeGesture(InputManager.Zone zone, Vector3 delta)
        {
            // Only swipes that follow a touch enter move the camera.
            if (_touchInside)
            {
                // Only the horizontal component is kept and scaled by 5.
                _delta.Set(delta.x * 5f, 0f, 0f);
                MoveCamera(_delta);
            }
        }

        private void AnyTouchExit(InputManager.Zone zone, Vector2 position)
        {
            if (_touchInside)
            {
                if (_moveCoroutine != null)
                {
                    StopCoroutine(_moveCoroutine);
                    _moveCoroutine = null;
                }

                if (_delta.magnitude > Mathf.Epsilon)
                {
                    MoveCamera(Vector3.zero);
                }
            }

            // Tracking ends on every exit, even when no touch was inside.
            _touchInside = false;
        }

        private System.Collections.IEnumerator MoveCameraCoroutine()
        {
            var t = 0f;
            var start = _delta;
            var end = Vector3.zero;

            while (t < _length)
            {
                t += Time.deltaTime;
                // Each frame moves by a delta that shrinks from the last swipe delta toward zero
                // as t approaches _length.
                var value = Vector3.Slerp(start, end, t / _length);
                MoveCamera(value);
                yield return new WaitForEndOfFrame();
            }

            MoveCamera(end);
            _moveCoroutine = null;
        }

        /// <summary>
        /// Move the camera to the new position.
        /// </summary>
        /// <param name="delta">The desired change in position.</param>
        private void MoveCamera(Vector3 delta)
        {
            // Zero deltas do nothing, so the final MoveCamera(end) call issues no render request.
            if (delta.magnitude != 0f)
            {
                _movingCamera = true;
                var value = _cameraTransform.position;
                // The delta is subtracted, so the camera moves against the drag. With x at 5 and
                // delta.x at 0.5, x becomes 5 - 1 = 4.
                value.x = Mathf.Clamp(value.x - (delta.x * 2f), _minX, _maxX);
                _cameraTransform.position = value;
                scrollbar.value = (_cameraTransform.position.x - _minX) / (_maxX - _minX);
                _movingCamera = false;
                OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
            }
        }
    }
}
