/*
 * At Awake, sizes this Image so that its sprite covers the whole parent canvas while keeping the
 * sprite's aspect ratio, which may overflow the canvas on one axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    [RequireComponent(typeof(Image))]
    public class ScreenFiller : MonoBehaviour
    {
        void Awake()
        {
            Canvas canvas = transform.GetComponentInParent<Canvas>();
            RectTransform me = GetComponent<RectTransform>();
            RectTransform canvasRect = canvas.GetComponent<RectTransform>();
            Image image = GetComponent<Image>();

            float pic_w = image.sprite.rect.width;
            float pic_h = image.sprite.rect.height;
            float can_w = canvasRect.sizeDelta.x;
            float can_h = canvasRect.sizeDelta.y;

            // The larger ratio wins. A 1000x2000 sprite on a 1080x1920 canvas gives ratios of 1.08
            // and 0.96, so the image becomes 1080x2160.
            float w_ratio = can_w / pic_w;
            float h_ratio = can_h / pic_h;

            //choose max
            float zoom = Mathf.Max(w_ratio, h_ratio);
            Vector2 newValue = me.sizeDelta;

            newValue.x = zoom * pic_w;
            newValue.y = zoom * pic_h;

            me.sizeDelta = newValue;
        }
    }
}
