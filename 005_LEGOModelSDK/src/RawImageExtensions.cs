/*
 * Sizes a RawImage to fit its texture's aspect ratio inside the parent rect, optionally pinning it
 * to the top. Also keeps a per-image outline material's size in sync with the rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.ModelSDK
{
    public static class RawImageExtensions
    {
        public static Vector2 SizeToParent(this RawImage image, float padding = 0, bool alignTop = false)
        {
            var w = 0f;
            var h = 0f;
            var parent = image.transform.parent?.transform.GetComponent<RectTransform>();
            var imageTransform = image.GetComponent<RectTransform>();

            if (image.texture != null)
            {
                if (!parent) { return imageTransform.sizeDelta; } //if we don't have a parent, just return

                // padding is a fraction of the parent, so 0.1 leaves 90% of each side.
                padding = 1 - padding;
                var ratio = (float)image.texture.width / (float)image.texture.height;
                var bounds = new Rect(0, 0, parent.rect.width, parent.rect.height);
                // A z rotation of 90 or 270 degrees swaps the parent's width and height before
                // fitting.
                if (Mathf.RoundToInt(imageTransform.transform.eulerAngles.z) % 180 == 90)
                {
                    //Invert the bounds if the image is rotated
                    bounds.size = new Vector2(bounds.height, bounds.width);
                }
                //Size by height first
                h = bounds.height * padding;
                w = h * ratio;
                // Example: parent 400x300, texture 200x100 (ratio 2), padding 0.1. Then h = 270
                // and w = 540 > 360, so w = 360 and h = 180.
                if (w > bounds.width * padding)
                { //If it doesn't fit, fallback to width;
                    w = bounds.width * padding;
                    h = w / ratio;
                }
            }
            // Without a texture, w and h stay 0 and the image collapses to zero size.
            imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
            imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);

            // Runs only when the top offset isn't already within 0.01 of zero.
            if (alignTop && !MathfExtensions.Equals(imageTransform.offsetMax.y, 0.0f, 0.01f))
            {
                imageTransform.SetBottom(imageTransform.offsetMin.y * 2f);
                imageTransform.SetTop(0.0f);
            }

            return imageTransform.sizeDelta;
        }

        public static void UpdateOutlinePixelSizeInShader(this RawImage image)
        {
            Vector4 size = new Vector4(image.rectTransform.rect.width, image.rectTransform.rect.height, 0, 0);
            Material mat = image.material;
            // Object.Instantiate names copies with "(Clone)", so the shared material is copied
            // once and later calls reuse this image's copy.
            if (!mat.name.Contains("Clone"))
            {
                mat = Object.Instantiate(image.material);
            }
            mat.SetVector("_Size", size);
            image.material = mat;
        }
    }
}
