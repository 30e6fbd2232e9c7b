/*
 * Tracks a vertical ScrollRect for its listeners and scrolls it to chosen children. LateUpdate
 * eases verticalNormalizedPosition toward a target set by ScrollToChild. It then compares the
 * content's local position with the last moving frame, raising OnScrollingStarted once when motion
 * begins and OnArrived once motion stops while no drag is held. OnBeginDrag and OnEndDrag, reached
 * directly or forwarded by ScrollChild, mark the user drag, cancel easing and report the pointer's
 * total movement. Clicks that are not drags report the pressed object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace LEGO.CollectAndBuild
{
    public class ScrollController : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
    {
        public bool snappingInProgress;
        public float lerpFactor = 6;

        private Vector3 previousContentPosition = Vector3.zero;

        public ScrollRect scrollRect;

        [HideInInspector]
        public RectTransform rectTransform;

        private Vector3[] worldCorners;
        private float autoScrollingTargetPosition;
        private bool isAutoScrolling = false;
        private bool wasScrolling = false;
        private bool isUserDragging = false;
        private Vector2 startDragPosition;

        public event Action OnScrollingStarted;
        public event Action OnArrived;
        public event Action<GameObject> OnClicked;
        public event Action<Vector2> OnScrollingFinished;  // delta vector

        public void FireOnScrollingStartedEvent()
        {
            if (null != OnScrollingStarted)
            {
                OnScrollingStarted();
            }
        }

        public void FireOnArrivedEvent()
        {
            if (null != OnArrived)
            {
                OnArrived();
            }
        }

        public void FireOnClickedEvent(GameObject gameObject)
        {
            if (null != OnClicked)
            {
                OnClicked(gameObject);
            }
        }

        public void FireOnScrollingFinishedEvent(Vector2 delta)
        {
            if (null != OnScrollingFinished)
            {
                OnScrollingFinished(delta);
            }
        }

        void Awake()
        {
            this.rectTransform = GetComponent<RectTransform>();
            // Requires an Image on this object and makes it fully transparent. scrollRect must
            // already be assigned, and the view starts at its bottom (0).
            this.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            scrollRect.verticalNormalizedPosition = 0;
        }
            
        public void OnPointerClick(PointerEventData pointerEventData)
        {
            // Not drag
            if (!pointerEventData.dragging)
            {
                FireOnClickedEvent(pointerEventData.rawPointerPress);
            }
        }

        private Vector3[] GetCorners(bool recalculate = false)
        {
            // World corners are computed on the first call and then reused. Callers here never
            // pass true, so later calls see the first call's corners.
            if (recalculate || worldCorners == null)
            {
                worldCorners = new Vector3[4];
                this.rectTransform.GetWorldCorners(worldCorners);
            }
            return worldCorners;
        }

        void LateUpdate()
        {
            if (this.isAutoScrolling)
            {
                // Process "momentum" if we're still after releasing 
                scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, this.autoScrollingTargetPosition, this.lerpFactor * Time.deltaTime);
                // Each frame the lerp moves lerpFactor * deltaTime of the remaining gap, for
                // example 6 * 0.016 ≈ 0.1. It therefore slows near the target and is snapped once
                // within 0.001.
                if (Mathf.Abs(scrollRect.verticalNormalizedPosition - this.autoScrollingTargetPosition) < 0.001f)
                {
                    scrollRect.verticalNormalizedPosition = this.autoScrollingTargetPosition;
                    this.isAutoScrolling = false;
                }
            }

            // Scrolling or not
            snappingInProgress = (previousContentPosition != scrollRect.content.localPosition);

            // Report back to listeners
            if (snappingInProgress)
            {
                if (!wasScrolling)
                {
                    FireOnScrollingStartedEvent();
                }

                wasScrolling = true;
                // The stored position only updates on moving frames, so a frame counts as moving
                // only when the content differs from its last recorded position.
                previousContentPosition = scrollRect.content.localPosition;
            }
            else
            {
                // OnArrived waits while the user holds a drag and fires on the first still frame
                // after release.
                if (wasScrolling && !isUserDragging)
                {
                    wasScrolling = false;
                    FireOnArrivedEvent();
                }
            }
        }

        public void SetToChild(RectTransform childRect, bool closestVisible = false)
        {
            this.isAutoScrolling = false;
            // Jumps immediately and cancels any easing, unlike ScrollToChild, which leaves the
            // move to LateUpdate.
            this.ScrollVerticalTo(this.GetScrollPositionForChild(childRect, closestVisible));
        }

        public void ScrollToChild(RectTransform childRect, bool closestVisible = false)
        {
            this.autoScrollingTargetPosition = this.GetScrollPositionForChild(childRect, closestVisible);
            this.isAutoScrolling = true;
        }
        /// <summary>
        /// Returns the absolute vertical offset of the child's pivot from this RectTransform's
        /// pivot, in this rect's local units.
        /// </summary>
        public float GetDistanceFromCenter(RectTransform childRect)
        {
            // Assuming the pivot of childRect is the center
            return Mathf.Abs(rectTransform.InverseTransformPoint(childRect.position).y);
        }

        public float GetDistanceFromTop(RectTransform childRect)
        {
            Vector3[] myCorners = this.GetCorners();
            Vector3[] itemCorners = new Vector3[4];
            // World corners
            childRect.GetWorldCorners(itemCorners);
            // Index 1 of GetWorldCorners is the top-left corner, so this is the vertical gap
            // between the two top edges in world units.
            return Mathf.Abs(itemCorners[1].y - myCorners[1].y);
        }

        /// <summary>
        /// We assume a vertical scroll view
        /// </summary>
        public bool IsItemVisible(RectTransform item)
        {
            // Only y is compared. The item is hidden only when its bottom is above this rect's top
            // or its top is below this rect's bottom, so partial overlap counts as visible.
            Vector3[] myCorners = GetCorners();
            Vector3[] itemCorners = new Vector3[4];
            // World corners
            item.GetWorldCorners(itemCorners);
            // A is completely above B __A_, _B_
            if (itemCorners[0].y > myCorners[2].y) return false;
			// B is completely above A _B_, __A__
            if (itemCorners[2].y < myCorners[0].y) return false;
            return true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            startDragPosition = eventData.position;
            isUserDragging = true;
            // A user drag stops any easing, so LateUpdate does not keep pulling the view while the
            // finger moves it.
            isAutoScrolling = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {

            isUserDragging = false;
            // The delta is in screen pixels from the drag start. For example, a start of (100,400)
            // and an end of (100,150) gives (0,-250).
            FireOnScrollingFinishedEvent(eventData.position - startDragPosition);
        }

        private void ScrollHorizontalTo(float to)
        {
            scrollRect.horizontalNormalizedPosition = to;
        }

        private void ScrollVerticalTo(float to)
        {
            scrollRect.verticalNormalizedPosition = to;
        }

        private float GetScrollPositionForChild(RectTransform childRect, bool closestVisible = false)
        {
            // Viewport size
            Vector3[] corners = new Vector3[4];
            rectTransform.GetLocalCorners(corners);
            // This RectTransform's own height serves as the viewport height.
            float viewportHeight = corners[2].y - corners[0].y;

            // Content size
            Vector3[] contentCorners = new Vector3[4];
            scrollRect.content.GetLocalCorners(contentCorners);
            float contentHeight = contentCorners[2].y - contentCorners[0].y;

            // Item rectangle
            Vector3[] itemRectCorners = new Vector3[4];
            childRect.GetLocalCorners(itemRectCorners);
            Vector3 itemRectTopLeft = itemRectCorners[2];
            Vector3 itemRectBottomRight = itemRectCorners[0];
            float itemPosY = childRect.localPosition.y;
            // Maps the child's local y to a normalized position. With a viewport of 800 and
            // content of 2000, y = -600 gives 1 - (-600 / -1200) = 0.5, and y = 0 gives 1 (top).
            // Results past either end are clamped.
            float childCenterPosition = 1 - (itemPosY / (viewportHeight - contentHeight));

            return Mathf.Clamp(childCenterPosition, 0, 1);
        }
    }
}
