// Stand-in for UnityEngine.UI.ScrollRect: a content rect moved inside a viewport by drags, with normalized positions,
// elastic edges, inertia and onValueChanged, worked out each LateUpdate as the engine does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's ScrollRect also scrolls on the mouse wheel, drives linked scrollbars, and has
    /// movementType and inertia settings. This stub has none of these, so the wheel does nothing
    /// and content always moves as in Unity's Elastic mode with inertia on.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;
        private Bounds m_ContentBounds;
        private Bounds m_ViewBounds;
        private Vector2 m_PrevPosition;
        private Bounds m_PrevContentBounds;
        private Bounds m_PrevViewBounds;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            if (m_Content == null)
                return 0f;
            var contentSize = m_ContentBounds.size[axis];
            var viewSize = m_ViewBounds.size[axis];
            if (contentSize <= viewSize)
                return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1f : 0f;
            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / (contentSize - viewSize);
        }

        /// <summary>
        /// Moves the content so the hidden part below/left of the view is value times the whole hidden length.
        /// </summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
                return;
            // Unity rebuilds any pending layout before reading bounds here and in LateUpdate; this
            // stub reads the rects as they stand.
            UpdateBounds();
            var hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            var contentBoundsMinPosition = m_ViewBounds.min[axis] - value * hiddenLength;
            var localPosition = m_Content.localPosition;
            var newLocalPosition = localPosition[axis] + contentBoundsMinPosition - m_ContentBounds.min[axis];
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                var anchored = m_Content.anchoredPosition;
                anchored[axis] += newLocalPosition - localPosition[axis];
                m_Content.anchoredPosition = anchored;
                m_Velocity[axis] = 0f;
                UpdateBounds();
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
                return;
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, out var localCursor))
                return;
            UpdateBounds();
            var position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            // Unity applies this rubber-band pull only in Elastic mode, and Clamped mode stops the
            // content at the view's edges; here it always applies.
            if (offset.x != 0f)
                position.x -= RubberDelta(offset.x, m_ViewBounds.size.x);
            if (offset.y != 0f)
                position.y -= RubberDelta(offset.y, m_ViewBounds.size.y);
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Dragging = false;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            var current = m_Content.anchoredPosition;
            if (!m_Horizontal)
                position.x = current.x;
            if (!m_Vertical)
                position.y = current.y;
            if (position != current)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        /// <summary>
        /// Springs the content back inside the view (elastic), lets it coast with decaying velocity (inertia), and
        /// reports a changed position through onValueChanged.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null)
                return;
            UpdateBounds();
            // Unity uses Time.unscaledDeltaTime here. This stub uses scaled time, so at a
            // timeScale of 0 the content neither springs back nor coasts, while Unity's keeps
            // moving.
            var deltaTime = Time.deltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && deltaTime > 0f && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                var position = m_Content.anchoredPosition;
                for (var axis = 0; axis < 2; axis++)
                {
                    if (offset[axis] != 0f)
                    {
                        var speed = m_Velocity[axis];
                        var smoothTime = m_Elasticity;
                        position[axis] = Mathf.SmoothDamp(m_Content.anchoredPosition[axis], m_Content.anchoredPosition[axis] + offset[axis], ref speed, smoothTime, Mathf.Infinity, deltaTime);
                        if (Mathf.Abs(speed) < 1f)
                            speed = 0f;
                        m_Velocity[axis] = speed;
                    }
                    else
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                        if (Mathf.Abs(m_Velocity[axis]) < 1f)
                            m_Velocity[axis] = 0f;
                        position[axis] += m_Velocity[axis] * deltaTime;
                    }
                }
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && deltaTime > 0f)
            {
                var newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10f);
            }
            if (m_ViewBounds != m_PrevViewBounds || m_ContentBounds != m_PrevContentBounds || m_Content.anchoredPosition != m_PrevPosition)
            {
                m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = m_Content.anchoredPosition;
                m_PrevViewBounds = m_ViewBounds;
                m_PrevContentBounds = m_ContentBounds;
            }
        }

        private static float RubberDelta(float overStretching, float viewSize)
        {
            return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            Vector2 min = m_ContentBounds.min;
            Vector2 max = m_ContentBounds.max;
            if (m_Horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;
                var maxOffset = m_ViewBounds.max.x - max.x;
                var minOffset = m_ViewBounds.min.x - min.x;
                if (minOffset < -0.001f)
                    offset.x = minOffset;
                else if (maxOffset > 0.001f)
                    offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                min.y += delta.y;
                max.y += delta.y;
                var maxOffset = m_ViewBounds.max.y - max.y;
                var minOffset = m_ViewBounds.min.y - min.y;
                if (maxOffset > 0.001f)
                    offset.y = maxOffset;
                else if (minOffset < -0.001f)
                    offset.y = minOffset;
            }
            return offset;
        }

        /// <summary>
        /// The view rect and the content's corners in the view's local space; content smaller than the view is
        /// grown to the view's size around its pivot.
        /// </summary>
        protected void UpdateBounds()
        {
            var view = viewRect;
            m_ViewBounds = new Bounds(view.rect.center, view.rect.size);
            if (m_Content == null)
            {
                m_ContentBounds = new Bounds();
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (var i = 0; i < 4; i++)
            {
                var v = view.InverseTransformPoint(corners[i]);
                vMin = Vector3.Min(v, vMin);
                vMax = Vector3.Max(v, vMax);
            }
            var bounds = new Bounds(vMin, Vector3.zero);
            bounds.Encapsulate(vMax);
            var contentSize = bounds.size;
            var contentPos = bounds.center;
            var pivot = m_Content.pivot;
            var excess = m_ViewBounds.size - contentSize;
            if (excess.x > 0f)
            {
                contentPos.x -= excess.x * (pivot.x - 0.5f);
                contentSize.x = m_ViewBounds.size.x;
            }
            if (excess.y > 0f)
            {
                contentPos.y -= excess.y * (pivot.y - 0.5f);
                contentSize.y = m_ViewBounds.size.y;
            }
            bounds.size = contentSize;
            bounds.center = contentPos;
            m_ContentBounds = bounds;
        }
    }
}
