/*
 * Turns mouse drags and touches into up, down, left and right swipe events for this UI object. A
 * press records a reference point. While the pointer is held (unless detectSwipeAfterRelease is
 * set) and again on release, the current point is compared with it. A swipe fires once the larger
 * axis moves past the threshold. After it fires, the reference point moves to the current point,
 * so one long drag can raise several swipes. Swipes count only while the pointer is over this
 * GameObject, as reported by the parent canvas's GraphicRaycaster.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;



namespace LEGO.CollectAndBuild
{
    public class SwipeDetect : MonoBehaviour
    {
        /// <summary>
        /// Holds the latest pointer position, compared against upPosition.
        /// </summary>
        private Vector2 downPosition;
        /// <summary>
        /// Holds the reference point, set on press and moved forward after each fired swipe.
        /// </summary>
        private Vector2 upPosition;
        /// <summary>
        /// Minimum movement in pixels along the dominant axis before a swipe fires.
        /// </summary>
        public float treshold = 14.0f;
		public bool detectSwipeAfterRelease = false;
		public SwipeEvent OnSwipe;

		private GraphicRaycaster m_Raycaster;
		private PointerEventData m_PointerEventData;
		public EventSystem m_EventSystem;

        public enum SwipeDirection
        {
            UP, DOWN, LEFT, RIGHT
        }

		[System.Serializable]
		public class SwipeEvent : UnityEvent<SwipeDirection>
		{

		}

		public void Start()
		{
			m_Raycaster = GetComponentInParent<GraphicRaycaster>();
		}

        void Update ()
        {
            // Mouse
            if (Input.GetMouseButtonDown(0))
            {
                // Both points start equal, so the deltas begin at zero.
                upPosition = Input.mousePosition;
                downPosition = Input.mousePosition;
            }
            else if (Input.GetMouseButton(0))
            {
                if (!detectSwipeAfterRelease)
                {
                    downPosition = Input.mousePosition;
                    CheckForSwipe();
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                downPosition = Input.mousePosition;
                CheckForSwipe();
            }

            // Touch
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    upPosition = touch.position;
                    downPosition = touch.position;
                }

                if (touch.phase == TouchPhase.Moved)
                {
                    if (!detectSwipeAfterRelease)
                    {
                        downPosition = touch.position;
                        CheckForSwipe();
                    }
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    downPosition = touch.position;
                    CheckForSwipe();
                }
            }
        }

        void CheckForSwipe()
        {
			if (!isMouseOverObject())
			{
				return;
			}

            // The dominant axis must be strictly larger, so an exact diagonal fires nothing. E.g.
            // with threshold 14, moving 20 up and 5 right fires UP.
            if (GetVerticalDelta() > treshold && GetVerticalDelta() > GetHorizontalDelta())
            {
                if (downPosition.y - upPosition.y > 0)
                {
                    FireSwipeEvent(SwipeDirection.UP);
                }
                else if (downPosition.y - upPosition.y < 0)
                {
                    FireSwipeEvent(SwipeDirection.DOWN);
                }
                upPosition = downPosition;
            }
            else if (GetHorizontalDelta() > treshold && GetHorizontalDelta() > GetVerticalDelta())
            {
                if (downPosition.x - upPosition.x > 0)
                {
                    FireSwipeEvent(SwipeDirection.RIGHT);
                }
                else if (downPosition.x - upPosition.x < 0)
                {
                    FireSwipeEvent(SwipeDirection.LEFT);
                }
                upPosition = downPosition;
            }
        }

		bool isMouseOverObject()
		{
			// The hit test uses Input.mousePosition, also for touch events.
			m_PointerEventData = new PointerEventData(m_EventSystem);
			m_PointerEventData.position = Input.mousePosition;
			var results = new List<RaycastResult>();

			//Raycast using the Graphics Raycaster and mouse click position
			m_Raycaster.Raycast(m_PointerEventData, results);

			//Check whether this GameObject is among the objects hit by the Ray
			foreach (RaycastResult result in results)
			{
				if (result.gameObject == gameObject)
				{
					return true;
				}
			}
			return false;
		}

        private void FireSwipeEvent(SwipeDirection direction)
        {
            if (OnSwipe != null)
            {
                OnSwipe.Invoke(direction);
            }
        }

        private float GetVerticalDelta()
        {
            return Mathf.Abs(downPosition.y - upPosition.y);
        }

        private float GetHorizontalDelta()
        {
            return Mathf.Abs(downPosition.x - upPosition.x);
        }
    }
}
