/*
 * Fits a SpriteMask over a UI RectTransform. Awake reads the mask sprite's size in world units.
 * One frame after each enable, Reposition centres the mask on the target's world corners and
 * scales it so it covers the target's screen extent under the orthographic camera.
 */
using UnityEngine;
using System.Collections;

namespace LEGO.FendaNor
{
    public class SpriteMaskSizeAndPositonMatcher : MonoBehaviour
    {
        public RectTransform target;
        public Canvas canvas;
        public Camera cam;
        float pixelsPerUnit;
        float reductionFactorX = 10;
        float reductionFactorY = 10;

        void Awake()
        {
            Sprite sp = GetComponent<SpriteMask>().sprite;

            pixelsPerUnit = sp.pixelsPerUnit;
            // The sprite's width in world units at scale 1; for example, a 512-pixel texture at
            // 100 pixels per unit gives 5.12. Dividing a desired world width by it later yields
            // the scale factor.
            reductionFactorX = sp.texture.width / pixelsPerUnit;
            reductionFactorY = sp.texture.height / pixelsPerUnit;
        }

        void OnEnable()
        {
            StartCoroutine(DelayedReposition());
        }

        IEnumerator DelayedReposition()
        {
            // Waits one frame before reading the target's corners, so positioning runs after the
            // frame in which the object was enabled.
            yield return null;
            Reposition();
        }

        void Reposition()
        {

            var corners = new Vector3[4];
            target.GetWorldCorners(corners);

            // GetWorldCorners returns bottom-left first and top-right third, so corners 0 and 2
            // span the target's rectangle.
            var rect = new Rect(
                corners[0].x,
                corners[0].y,
                corners[2].x - corners[0].x,
                corners[2].y - corners[0].y
            );
            var center = new Vector3(rect.x + rect.width / 2, rect.y + rect.height / 2);
            var leftBottom = new Vector3(rect.width, rect.height, 0);

            var mainCameraPos = cam.ScreenToViewportPoint(RectTransformUtility.WorldToScreenPoint(null, center));
            var gameObjCenter = cam.ViewportToWorldPoint(mainCameraPos);
            gameObjCenter.z = 0.02f; // 确保遮照一定在组件上方，否则看不到效果

            // The width/height vector goes through screen and viewport conversion, giving the
            // target's size as a fraction of the viewport.
            var mainCameraLeftBottom = cam.ScreenToViewportPoint(RectTransformUtility.WorldToScreenPoint(null, leftBottom));

            var orthographicSize = cam.orthographicSize * 2;
            // The visible world height is twice orthographicSize, and the screen aspect ratio
            // turns it into the visible width.
            var orthographicSizeWidth = orthographicSize * Screen.width / Screen.height;

            transform.position = gameObjCenter;
            transform.localScale = new Vector3(
                mainCameraLeftBottom.x * orthographicSizeWidth / reductionFactorX,
                mainCameraLeftBottom.y / reductionFactorY * orthographicSize,
                1
            );
        }
    }
}
