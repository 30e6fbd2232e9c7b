/*
 * Each setter rewrites one component of offsetMin (left, bottom) or offsetMax (right, top) and
 * keeps the other, so the calls combine in any order.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Sets one edge's inset from the anchors, as the inspector's Left/Right/Top/Bottom fields do.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static void SetLeft(this RectTransform rectTransform, float left)
        {
            rectTransform.offsetMin = new Vector2(left, rectTransform.offsetMin.y);
        }

        public static void SetRight(this RectTransform rectTransform, float right)
        {
            // Negated because offsetMax is measured from the upper-right anchor: SetRight(10)
            // gives offsetMax.x = -10, which puts the edge 10 units inside.
            rectTransform.offsetMax = new Vector2(-right, rectTransform.offsetMax.y);
        }

        public static void SetTop(this RectTransform rectTransform, float top)
        {
            // Negated as in SetRight; SetTop(5) gives offsetMax.y = -5.
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -top);
        }

        public static void SetBottom(this RectTransform rectTransform, float bottom)
        {
            rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, bottom);
        }
    }
}
