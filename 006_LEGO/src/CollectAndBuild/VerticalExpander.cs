/*
 * At Awake, stretches this RectTransform vertically between two marker transforms. Both marker
 * positions are converted into the parent's local space. The anchored y is set to the upper
 * marker's y, and the height to the gap between the markers; for example, markers at 400 and -200
 * give a height of 600.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class VerticalExpander : MonoBehaviour 
    {
        public RectTransform upperLimit;
        public RectTransform lowerLimit;

        void Awake()
        {
            RectTransform me = GetComponent<RectTransform>();

            float localUpper = me.parent.InverseTransformPoint(upperLimit.position).y;
            float localLower = me.parent.InverseTransformPoint(lowerLimit.position).y;

            Vector2 newPos = me.anchoredPosition;
            newPos.y = localUpper;
            me.anchoredPosition = newPos;

            me.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 
                                         localUpper - localLower);
        }
    }
}
