/*
 * At Awake, sizes this RectTransform as a fraction of the enclosing ScrollRect's size on each axis
 * whose ratio is not -1. It derives that size from the scroll rect's sizeDelta, with the canvas
 * size added when the scroll rect stretches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class ViewportPercentageResizer : MonoBehaviour 
    {

        public float xRatio = -1;
        public float yRatio = -1;
        
        void Awake()
        {
            RectTransform me = GetComponent<RectTransform>();
            ScrollRect scrollrect = transform.GetComponentInParent<ScrollRect>();
            Canvas canvas = transform.GetComponentInParent<Canvas>();

            RectTransform scrollrectRT = scrollrect.GetComponent<RectTransform>();
            RectTransform canvasRT = canvas.GetComponent<RectTransform>();
            Vector2 p = me.sizeDelta;
            if (xRatio != -1)
            {
                // With point anchors on x, sizeDelta.x is the width itself. Otherwise sizeDelta is
                // added to the canvas width: canvas 1080 with sizeDelta -40 gives 1040.
                if (scrollrectRT.anchorMax.x == scrollrectRT.anchorMin.x)
                {
                    p.x = xRatio * scrollrectRT.sizeDelta.x; // if stretched, the canvasRT is 0 and it won't work
                } else
                {
                    p.x = xRatio * (canvasRT.sizeDelta.x + scrollrectRT.sizeDelta.x);
                }
            }
            if (yRatio != -1)
            {
                // The y axis always uses the stretched form, whatever the anchors are.
                p.y = yRatio * (canvasRT.sizeDelta.y + scrollrectRT.sizeDelta.y);
            }
            me.sizeDelta = p;
        }
    }
}
