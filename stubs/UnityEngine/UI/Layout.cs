// Stand-in for UnityEngine.UI layout (layout groups, fitters, LayoutElement, LayoutRebuilder) and CanvasScaler. The
// layout components keep their settings; no automatic layout pass runs (a rebuild does nothing), while the calls a
// derived layout group makes (rectChildren, SetChildAlongAxis) place children as the engine does. CanvasScaler sets
// its canvas's scale factor from the screen size.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        /// <summary>
        /// Collects the active child rects that take part in layout.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            var rt = rectTransform;
            for (var i = 0; i < rt.childCount; i++)
            {
                var child = rt.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy)
                    continue;
                var element = child.GetComponent<LayoutElement>();
                if (element != null && element.enabled && element.ignoreLayout)
                    continue;
                m_RectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        /// <summary>
        /// Anchors the child to the parent's top-left corner and places it pos from the left (axis 0) or top (axis 1)
        /// edge, size long on that axis.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
                return;
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            var sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            var anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchoredPosition;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1 }

        [SerializeField] private int m_ConstraintCount = 2;

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public virtual void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; }
        public float minHeight { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// No automatic layout pass runs in this stand-in; the rects keep the sizes and positions they were given.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>
    /// Sets its canvas's scaleFactor: a fixed factor, or (ScaleWithScreenSize) the screen size against
    /// referenceResolution, mixing the width and height ratios logarithmically by matchWidthOrHeight.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] private float m_MatchWidthOrHeight;

        private Canvas m_Canvas;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; Handle(); } }

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set
            {
                m_ReferenceResolution = value;
                if (m_ReferenceResolution.x <= 0f)
                    m_ReferenceResolution.x = 1e-5f;
                if (m_ReferenceResolution.y <= 0f)
                    m_ReferenceResolution.y = 1e-5f;
                Handle();
            }
        }

        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = Mathf.Clamp01(value); Handle(); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            if (m_Canvas != null)
                m_Canvas.scaleFactor = 1f;
            base.OnDisable();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            if (m_Canvas == null || !isActiveAndEnabled || !m_Canvas.isRootCanvas || m_Canvas.renderMode == RenderMode.WorldSpace)
                return;
            var factor = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                var screen = m_Canvas.renderingDisplaySize;
                var ratioWidth = screen.x / m_ReferenceResolution.x;
                var ratioHeight = screen.y / m_ReferenceResolution.y;
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.Expand:
                        factor = Mathf.Min(ratioWidth, ratioHeight);
                        break;
                    case ScreenMatchMode.Shrink:
                        factor = Mathf.Max(ratioWidth, ratioHeight);
                        break;
                    default:
                        var logWeighted = Mathf.Lerp(Mathf.Log(ratioWidth), Mathf.Log(ratioHeight), m_MatchWidthOrHeight) / Mathf.Log(2f);
                        factor = Mathf.Pow(2f, logWeighted);
                        break;
                }
            }
            if (factor > 0f && !float.IsInfinity(factor) && factor != m_Canvas.scaleFactor)
                m_Canvas.scaleFactor = factor;
        }
    }
}
