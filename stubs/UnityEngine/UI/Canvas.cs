// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility: the UI root and its screen
// math. A screen-space canvas lays its world space over the screen in pixels (world x/y == screen x/y).

namespace UnityEngine
{
    /// <summary>
    /// The root of a UI tree. A root canvas sizes its RectTransform to the screen divided by scaleFactor and places it
    /// over the screen.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;

        public int sortingOrder { get; set; }
        public bool pixelPerfect { get; set; }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = value > 0f ? value : 1f;
                UpdateRootRect();
            }
        }

        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled)
                        return false;
                }
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                        root = c;
                }
                return root;
            }
        }

        /// <summary>
        /// The screen area the canvas covers, in pixels.
        /// </summary>
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public Vector2 renderingDisplaySize
        {
            get { return new Vector2(Screen.width, Screen.height); }
        }

        private void Awake()
        {
            UpdateRootRect();
        }

        private void OnEnable()
        {
            UpdateRootRect();
        }

        private void Update()
        {
            UpdateRootRect();
        }

        /// <summary>
        /// Brings every root canvas up to the current screen size and lays out the UI, as before drawing a frame.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            foreach (var canvas in Object.FindObjectsOfType<Canvas>())
                canvas.UpdateRootRect();
            UI.LayoutRebuilder.RebuildAll();
        }

        internal void UpdateRootRect()
        {
            if (!isRootCanvas)
                return;
            var rt = transform as RectTransform;
            if (rt == null)
                return;
            float w = Screen.width, h = Screen.height;
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.sizeDelta = new Vector2(w / m_ScaleFactor, h / m_ScaleFactor);
            rt.position = new Vector3(w * rt.pivot.x, h * rt.pivot.y, 0f);
        }
    }

    /// <summary>
    /// Fades and gates a UI subtree: a group that is not interactable disables the selectables under it, and one that
    /// does not block raycasts lets pointer events pass through its subtree.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        /// <summary>
        /// Walks the enabled groups from go up to the root, stopping after a group that ignores its parents: with
        /// interaction true, whether all of them are interactable; otherwise whether all of them block raycasts.
        /// </summary>
        internal static bool Allows(GameObject go, bool interaction)
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                var stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                        continue;
                    if (interaction ? !g.interactable : !g.blocksRaycasts)
                        return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop)
                    break;
            }
            return true;
        }
    }

    /// <summary>
    /// Holds what a UI graphic would draw; nothing is drawn.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
    }

    /// <summary>
    /// Screen/rect conversions. A canvas lays its world space over the screen, so a screen point is the world point
    /// (x, y, 0); given a camera, WorldToScreenPoint asks the camera.
    /// </summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            var p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, out Vector2 localPoint)
        {
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null)
                return false;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, out var local) && rect.rect.Contains(local);
        }

        /// <summary>
        /// The screen-space centre of a rect, the point the host presses when it taps a UI object.
        /// </summary>
        internal static Vector2 ScreenCenter(GameObject go)
        {
            var rt = go.transform as RectTransform;
            if (rt == null)
                return WorldToScreenPoint(null, go.transform.position);
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var center = (corners[0] + corners[2]) * 0.5f;
            return WorldToScreenPoint(null, center);
        }
    }
}
