// Stand-in for UnityEngine.UI layout (layout groups, fitters, LayoutElement, LayoutRebuilder) and CanvasScaler. The
// layout pass runs as the engine runs it, before each frame is drawn and on Canvas.ForceUpdateCanvases or
// LayoutRebuilder.ForceRebuildLayoutImmediate: every active group places its active children from its top-left corner
// inside its padding, the deepest groups first. Horizontal and vertical groups leave their children the sizes they have
// (as with child size control off) and set them side by side or one under another, spacing apart; a grid gives each
// child its cell, row by row. A ContentSizeFitter sizes its group to what the children take up along the group's
// axis: the width of a horizontal group, the height of a vertical or grid group. CanvasScaler sets its canvas's scale
// factor from the screen size.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalPreferredSize;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        /// <summary>
        /// The width and height the children take up with the padding, as the last layout pass worked them out.
        /// </summary>
        public virtual float preferredWidth { get { return m_TotalPreferredSize.x; } }
        public virtual float preferredHeight { get { return m_TotalPreferredSize.y; } }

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
                m_RectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalPreferred, int axis)
        {
            m_TotalPreferredSize[axis] = totalPreferred;
        }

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
        private readonly List<Vector2> m_ChildSizes = new List<Vector2>();

        public float spacing { get; }

        private bool isVertical { get { return this is VerticalLayoutGroup; } }

        /// <summary>
        /// Takes the children and the sizes they have, which they keep.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            m_ChildSizes.Clear();
            foreach (var child in rectChildren)
                m_ChildSizes.Add(child.rect.size);
            CalcAlongAxis(0);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1);
        }

        private void CalcAlongAxis(int axis)
        {
            var along = isVertical == (axis == 1);
            var total = 0f;
            foreach (var size in m_ChildSizes)
                total = along ? total + size[axis] : Mathf.Max(total, size[axis]);
            if (along && m_ChildSizes.Count > 1)
                total += spacing * (m_ChildSizes.Count - 1);
            SetLayoutInputForAxis(total + (axis == 0 ? padding.left + padding.right : padding.top + padding.bottom), axis);
        }

        private void SetChildrenAlongAxis(int axis)
        {
            var along = isVertical == (axis == 1);
            float pos = axis == 0 ? padding.left : padding.top;
            for (var i = 0; i < rectChildren.Count; i++)
            {
                SetChildAlongAxis(rectChildren[i], axis, pos, m_ChildSizes[i][axis]);
                if (along)
                    pos += m_ChildSizes[i][axis] + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    /// <summary>
    /// Cells of cellSize, spacing apart, filled row by row: constraintCount columns, or (Flexible) as many as fit the
    /// group's width.
    /// </summary>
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

        private int columns
        {
            get
            {
                if (constraint == Constraint.FixedColumnCount)
                    return m_ConstraintCount;
                var width = rectTransform.rect.width - padding.left - padding.right;
                return Mathf.Max(1, Mathf.FloorToInt((width + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            }
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            SetLayoutInputForAxis(padding.left + padding.right + columns * cellSize.x + (columns - 1) * spacing.x, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            var rows = Mathf.CeilToInt(rectChildren.Count / (float)columns);
            SetLayoutInputForAxis(padding.top + padding.bottom + rows * cellSize.y + Mathf.Max(0, rows - 1) * spacing.y, 1);
        }

        public override void SetLayoutHorizontal()
        {
            for (var i = 0; i < rectChildren.Count; i++)
                SetChildAlongAxis(rectChildren[i], 0, padding.left + (cellSize.x + spacing.x) * (i % columns), cellSize.x);
        }

        public override void SetLayoutVertical()
        {
            for (var i = 0; i < rectChildren.Count; i++)
                SetChildAlongAxis(rectChildren[i], 1, padding.top + (cellSize.y + spacing.y) * (i / columns), cellSize.y);
        }
    }

    /// <summary>
    /// Sizes its rect to the preferred size of the layout group beside it, along the group's axis.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public virtual void SetLayoutHorizontal()
        {
            Fit(0);
        }

        public virtual void SetLayoutVertical()
        {
            Fit(1);
        }

        private void Fit(int axis)
        {
            var group = GetComponent<LayoutGroup>();
            if (group == null || (axis == 0) != group is HorizontalLayoutGroup)
                return;
            ((RectTransform)transform).SetSizeWithCurrentAnchors((RectTransform.Axis)axis, axis == 0 ? group.preferredWidth : group.preferredHeight);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Lays out the active groups under layoutRoot, itself included.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            Rebuild(layoutRoot.GetComponentsInChildren<LayoutGroup>());
        }

        /// <summary>
        /// The engine's pass before drawing: every active group.
        /// </summary>
        internal static void RebuildAll()
        {
            Rebuild(Object.FindObjectsOfType<LayoutGroup>());
        }

        /// <summary>
        /// The deepest groups first, so that a group fitted to its children has its size before its own group places
        /// it; each group is fitted by the ContentSizeFitter beside it once it has placed its children.
        /// </summary>
        private static void Rebuild(IEnumerable<LayoutGroup> groups)
        {
            foreach (var group in groups.Where(g => g.isActiveAndEnabled).OrderByDescending(g => Depth(g.transform)).ToList())
            {
                group.CalculateLayoutInputHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
                var fitter = group.GetComponent<ContentSizeFitter>();
                if (fitter != null && fitter.isActiveAndEnabled)
                {
                    fitter.SetLayoutHorizontal();
                    fitter.SetLayoutVertical();
                }
            }
        }

        private static int Depth(Transform t)
        {
            var depth = 0;
            for (; t.parent != null; t = t.parent)
                depth++;
            return depth;
        }
    }

    /// <summary>
    /// Sets its canvas's scaleFactor: a fixed factor, or (ScaleWithScreenSize) the screen size against
    /// referenceResolution, mixing the width and height ratios logarithmically by matchWidthOrHeight.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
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
            if (m_Canvas == null || !isActiveAndEnabled || !m_Canvas.isRootCanvas)
                return;
            var factor = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                var screen = m_Canvas.renderingDisplaySize;
                var ratioWidth = screen.x / m_ReferenceResolution.x;
                var ratioHeight = screen.y / m_ReferenceResolution.y;
                var logWeighted = Mathf.Lerp(Mathf.Log(ratioWidth), Mathf.Log(ratioHeight), m_MatchWidthOrHeight) / Mathf.Log(2f);
                factor = Mathf.Pow(2f, logWeighted);
            }
            if (factor > 0f && !float.IsInfinity(factor) && factor != m_Canvas.scaleFactor)
                m_Canvas.scaleFactor = factor;
        }
    }
}
