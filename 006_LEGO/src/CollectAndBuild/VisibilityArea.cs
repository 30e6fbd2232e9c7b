/*
 * Builds an invisible RectTransform under the reference rect's parent, copying its anchors, pivot,
 * position and size and multiplying its scale by the given factors. It can then test whether
 * another UI element's position falls inside that area. Setup acts only once; later calls are
 * ignored.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class VisibilityArea
    {
        private RectTransform areaTr;

        public VisibilityArea()
        {
            Initialized = false;
        }

        public bool Initialized
        {
            get;
            private set;
        }

        public void Setup(string objName, RectTransform referenceTr, float xScale, float yScale)
        {
            if (Initialized)
            {
                return;
            }

            Initialized = true;

            GameObject obj = new GameObject(objName, typeof(RectTransform));
            areaTr = obj.GetComponent<RectTransform>();
            areaTr.SetParent(referenceTr.transform.parent);

            // Copy the transform data from the reference transform
            areaTr.anchorMin = referenceTr.anchorMin;
            areaTr.anchorMax = referenceTr.anchorMax;
            areaTr.pivot = referenceTr.pivot;
            areaTr.anchoredPosition = referenceTr.anchoredPosition;
            areaTr.sizeDelta = referenceTr.sizeDelta;
            // E.g. a reference scale of 1 with xScale 1.5 makes the area half again as wide around
            // the shared pivot.
            areaTr.localScale = new Vector3(referenceTr.localScale.x * xScale, referenceTr.localScale.y * yScale, referenceTr.localScale.z);
        }

        public bool ObjectInside(RectTransform objectToCheckTr)
        {
			// (Proper) hack to solve world vs screen space problem
			Vector2 objectPositionInScreenSpace = RectTransformUtility.WorldToScreenPoint(null, objectToCheckTr.position);
			// Only the object's pivot point is tested, not its full rect.
			return RectTransformUtility.RectangleContainsScreenPoint(areaTr, objectPositionInScreenSpace);
        }
    }
}
