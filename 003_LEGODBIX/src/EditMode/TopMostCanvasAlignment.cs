namespace LEGO.DBIX.EditMode
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Setup the position of an UI component at the top most Canvas in the hierarchy. (By Default positions it in the center)
    /// </summary>
    public class TopMostCanvasAlignment : MonoBehaviour
    {
        [SerializeField] private Vector2          offset              = Vector2.zero;
        [SerializeField] private HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center;
        [SerializeField] private VerticalAlignment   verticalAlignment   = VerticalAlignment.Middle;

        private void Start()
        {
            StartCoroutine(SetPositions());
        }

        // corountine because we need to wait a frame for the Rect position to be correct
        private IEnumerator SetPositions()
        {
            yield return new WaitForEndOfFrame();
            // Adding a Canvas is only a way to reach rootCanvas; it is destroyed again once the
            // position is set.
            var tempCanvas = gameObject.AddComponent<Canvas>();
            var rootCanvas = tempCanvas.rootCanvas;
            var parent     = transform.parent;
            var rectTrans  = transform as RectTransform;

            // Anchors and offset are applied while parented to the root canvas, so they are
            // measured against the whole screen, not the original parent.
            rectTrans.SetParent(rootCanvas.transform);

            rectTrans.anchorMin = GetAnchor();
            rectTrans.anchorMax = GetAnchor();
            rectTrans.pivot     = GetAnchor();

            rectTrans.anchoredPosition = offset;

            Destroy(tempCanvas);

            // SetParent keeps world position by default, so the element stays where the root
            // canvas placed it after returning to its parent.
            rectTrans.SetParent(parent);
        }

        /// <summary>
        /// Maps the alignment to a normalized point, e.g. Right/Top gives (1, 1) and Center/Middle
        /// gives (0.5, 0.5); used for anchors and pivot alike.
        /// </summary>
        private Vector2 GetAnchor()
        {
            var horizontalDict = new Dictionary<HorizontalAlignment, float> { { HorizontalAlignment.Left, 0 }, { HorizontalAlignment.Center, .5f }, { HorizontalAlignment.Right, 1 } };
            var verticalDict = new Dictionary<VerticalAlignment, float> { { VerticalAlignment.Bottom, 0 }, { VerticalAlignment.Middle, .5f }, { VerticalAlignment.Top, 1 } };

            return new Vector2(horizontalDict[horizontalAlignment], verticalDict[verticalAlignment]);
        }
    }
}
