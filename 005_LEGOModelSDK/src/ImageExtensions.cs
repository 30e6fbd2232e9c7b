/*
 * Changes only an Image's alpha. Color is a struct, so it is copied, edited and assigned back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.ModelSDK
{
    public static class ImageExtensions
    {
        public static void UpdateAlpha(this Image image, float alpha)
        {
            var color = image.color;
            color.a = alpha;
            image.color = color;
        }
    }
}
