/*
 * Each time it is enabled, sizes this RectTransform as a fraction of the parent canvas's size on
 * each axis whose ratio is set. A value of -1 leaves that axis's current sizeDelta untouched.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class DisplayExpander : MonoBehaviour 
    {
        public float xRatio = -1;
        public float yRatio = -1;

        void OnEnable()
        {
            RectTransform me = GetComponent<RectTransform>();
            RectTransform canvas = transform.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            Vector2 p = me.sizeDelta;
            if (xRatio != -1)
            {
                // For example, xRatio 0.5 on a canvas 1080 wide gives a sizeDelta.x of 540.
                p.x = xRatio * canvas.sizeDelta.x;
            }
            if (yRatio != -1)
            {
                p.y = yRatio * canvas.sizeDelta.y;
            }
            me.sizeDelta = p;
        }
    }
}
