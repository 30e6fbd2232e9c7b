/*
 * At Start, lifts this panel's bottom edge to the height of a bottom bar. When the panel has a
 * LayoutElement and point anchors, it also sets the panel's minimum height to the canvas height
 * minus the bar height.
 */
using UnityEngine;
using UnityEngine.UI;
namespace LEGO.CollectAndBuild
{
	public class BottomOffsetter : MonoBehaviour
	{
		public RectTransform bottomBarRectTransform;
		// Use this for initialization
		void Start()
		{
			RectTransform panelRectTransform = GetComponent<RectTransform>();

			Vector2 off = panelRectTransform.offsetMin;
			// offsetMin.y is the bottom inset from the anchors, so a 120-high bar gives an inset
			// of 119.
			off.y = bottomBarRectTransform.sizeDelta.y - 1; /// EPSILON!!!
			panelRectTransform.offsetMin = off;

			LayoutElement layoutElem = GetComponent<LayoutElement>();
			if (layoutElem != null)
			{
				if (panelRectTransform.anchorMin.Equals(panelRectTransform.anchorMax))
				{
					RectTransform canvasRect = transform.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
					layoutElem.minHeight = canvasRect.sizeDelta.y - bottomBarRectTransform.sizeDelta.y;
				}
			}
		}
	}
}
