// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text), masks and GraphicRaycaster:
// they keep what they would draw and answer raycasts by their screen rectangles; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material defaultMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                    s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public virtual Material materialForRendering { get { return material; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual void SetNativeSize() { }

        /// <summary>
        /// Whether a pointer at sp hits this graphic: inside its rectangle and inside every enabled mask above it, and
        /// not under a group that lets raycasts through.
        /// </summary>
        public virtual bool Raycast(Vector2 sp)
        {
            if (!isActiveAndEnabled || !CanvasGroup.Allows(gameObject, false)
                || !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp))
                return false;
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var mask = t.GetComponent<Mask>();
                var rectMask = t.GetComponent<RectMask2D>();
                var clips = (mask != null && mask.enabled) || (rectMask != null && rectMask.enabled);
                if (clips && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, sp))
                    return false;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Tiled = 2, Filled = 3 }

        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public Sprite activeSprite { get { return overrideSprite != null ? overrideSprite : sprite; } }

        /// <summary>
        /// Sizes the rect to the sprite's pixel size.
        /// </summary>
        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null)
                return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }

    /// <summary>
    /// Clips its children to its rect; here it only keeps its settings.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
    }

    /// <summary>
    /// Hits the raycast-target graphics of its canvas under the pointer, topmost (last in hierarchy order) first.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
                return;
            var graphics = GetComponentsInChildren<Graphic>();
            var hits = new List<RaycastResult>();
            for (var i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.Raycast(eventData.position))
                    continue;
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    depth = i,
                    sortingOrder = canvas.sortingOrder
                });
            }
            hits.Reverse();
            resultAppendList.AddRange(hits);
        }
    }
}
