using System;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	/// <summary>
	/// Turns the first touch into swipe-left, swipe-right or long-press events, but only for
	/// presses that begin inside containerRT.
	/// </summary>
	public class UIGestures : MonoBehaviour
	{
        public enum GestureType {SwipeLeft, SwipeRight, LongPress};  // vertical gestures not used

        Vector2 posDown = Vector2.zero;
        Vector2 posPressed = Vector2.zero;
        Vector2 posUp = Vector2.zero;
        // Measured in seconds:
        float SWIPE_MIN_DURATION = 0.4f;
        /// <summary>
        /// The finger must stay within touchHoldTreshold of the press point for this long before a
        /// long press is sent.
        /// </summary>
        float LONG_PRESS_MIN_DURATION = 0.6f;

        public Action<GestureType> OnGestureEvent;              // signals arrival of a gesture to the listener
        /// <summary>
        /// The bool tells whether the press began inside ignoreRT; gestures are still sent in that
        /// case.
        /// </summary>
        public Action<GestureType, bool> OnGestureExEvent;      // same as OnGestureEvent with more information

        public RectTransform containerRT;      // Defines the area where gesture detection is active
        public RectTransform ignoreRT;         // An specific area in the container that will be ignored
        public ScrollRect disableScrollRect;   // disables ScrollRect while dragging horizontally

        float swipeMinLength = 100;     // To be overwritten in Awake()
        float pressedTime;
        float touchHoldTreshold = 20;   // More than 20 pixels from the press position will prevent long press
        bool pressedInside;
        bool possibleLongPress;
        bool pressedInsideIgnoredArea;  // cached result, passed to the listener with each gesture

        void Awake()
        {
            // If the containerRT is null, use the RectTransform of this gameObject
            if (containerRT == null)
            {
                containerRT = GetComponent<RectTransform> ();
            }

            // To adapt to screen aspect ratio
            if (Screen.width < Screen.height)
            {
                // A swipe must travel a tenth of the width in portrait and a twentieth in
                // landscape, e.g. 1080 px wide gives 108 px.
                swipeMinLength = Screen.width / 10.0f;
            }
            else
            {
                swipeMinLength = Screen.width / 20.0f;
            }
        }


        void OnEnable()
        {
            // Makes sure we do not still have a "pressedInside" after disable
            pressedInside = false;
            // A release seen while disabled never reaches this script, so a stale press would
            // otherwise produce a gesture later.
            possibleLongPress = false;
        }

        /// <summary>
        /// Sets the ignore area.
        /// </summary>
        /// <param name="ignoreArea">Ignore area.</param>
        public void SetIgnoreArea(RectTransform ignoreArea)
        {
            ignoreRT = ignoreArea;
        }

        void Update()
        {
    		// Detect finger touch
            if (TouchDown())
            {
                posDown = TouchPosition();

                // A press outside the container clears both flags, so its release and hold are
                // ignored.
                if (RectTransformUtility.RectangleContainsScreenPoint(containerRT, posDown))
                {
                    //Check if is in ignoreRT area too
                    if (ignoreRT != null && RectTransformUtility.RectangleContainsScreenPoint(ignoreRT, posDown))
                        pressedInsideIgnoredArea = true;
                    else
                        pressedInsideIgnoredArea = false;

                    pressedInside = true;
                    possibleLongPress = true;
                    // Real time is used so that the thresholds do not depend on Time.timeScale.
                    pressedTime = Time.realtimeSinceStartup;
                }
                else
                {
    				pressedInside = false;
    				possibleLongPress = false;
                }
            }

            // Long press down event is not available on mobile,
            // but we can calculate the long touch event as follows:
            if (pressedInside && TouchIsPressed())
            {
                posPressed = TouchPosition();

                if (Vector2.Distance(posPressed, posDown) > touchHoldTreshold)
                {
                    possibleLongPress = false;
                }

                // Check time since single touch is pressed, send long press
                // when it's beyond the minimum time:
                if (possibleLongPress && (Time.realtimeSinceStartup - pressedTime) >= LONG_PRESS_MIN_DURATION)
                {
                    // Cleared first so the long press fires only once per hold.
                    possibleLongPress = false;
                    if (null != OnGestureEvent)
                    {
                        OnGestureEvent(GestureType.LongPress);
                    }
                    if (null != OnGestureExEvent)
                    {
                        OnGestureExEvent(GestureType.LongPress, pressedInsideIgnoredArea);
                    }
                }

                if (disableScrollRect && disableScrollRect.enabled)
                {
                    Vector2 direction = posPressed - posDown;
                    // Once the drag is mostly horizontal, the list stops scrolling so it does not
                    // move during a swipe.
                    if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                    {
                        disableScrollRect.enabled = false;
                    }
                }
            }

            // On the event of releasing the finger
            if (pressedInside && TouchUp())
            {
                posUp = TouchPosition();

                // Release still within container
                if (RectTransformUtility.RectangleContainsScreenPoint(containerRT, posUp))
                {
                    float interval = Time.realtimeSinceStartup - pressedTime;
                    float distX = posUp.x - posDown.x;
                    float distY = posUp.y - posDown.y;

                    // Check swipe gesture (time within threshold, min x movement, less y movement)
                    if (interval < SWIPE_MIN_DURATION &&
                        Mathf.Abs(distX) > swipeMinLength &&
                        Mathf.Abs(distY) < swipeMinLength)
                    {
                        if (distX > 0)
                        {
                            if (null != OnGestureEvent)
                            {
                                OnGestureEvent(GestureType.SwipeRight);
                            }
                            if (null != OnGestureExEvent)
                            {
                                OnGestureExEvent(GestureType.SwipeRight, pressedInsideIgnoredArea);
                            }
                        }
                        else
                        {
                            if (null != OnGestureEvent)
                            {
                                OnGestureEvent(GestureType.SwipeLeft);
                            }
                            if (null != OnGestureExEvent)
                            {
                                OnGestureExEvent(GestureType.SwipeLeft, pressedInsideIgnoredArea);
                            }
                        }
                    }
                }

                // These are reset on every release, even one outside the container, so the next
                // press starts clean.
                pressedInside = false;
                possibleLongPress = false;

                // Turns the ScrollRect back on that was disabled during a horizontal drag.
                if (disableScrollRect && !disableScrollRect.enabled)
                {
                    disableScrollRect.enabled = true;
                }
            }
        }

        private bool TouchDown()
        {
            // Only touch index 0 is read, so any further fingers are ignored.
            if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
            {
                return true;
            }
            return false;
        }
        private bool TouchUp()
        {
            if (Input.touchCount > 0 && (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled))
            {
                return true;
            }
            return false;
        }
        private bool TouchIsPressed()
        {
            if (Input.touchCount > 0 && (Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary))
            {
                return true;
            }
            return false;
        }
        private Vector2 TouchPosition()
        {
            return Input.touchCount > 0 ? Input.touches[0].position : Vector2.zero;
        }
    }
}
