/*
 * Texture helpers for an alpha check by format, bilinear rescaling and trimming transparent
 * borders. CreateCroppedTexture calls GetTexturePadding, which scans alpha for the bounding box of
 * visible pixels and returns margins (left, bottom, right, top) kept 3 pixels outside it. The crop
 * then copies the pixels between those margins into a new RGBA32 texture.
 */
using System;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class Texture2DExtensions
    {
        public static bool HasAlpha(this Texture2D tex)
        {
            // Only the listed formats count as having alpha, and every other format returns false.
            return tex.format == TextureFormat.Alpha8 ||
                tex.format == TextureFormat.ARGB4444 ||
                tex.format == TextureFormat.ARGB32 ||
                tex.format == TextureFormat.DXT5 ||
                tex.format == TextureFormat.PVRTC_RGBA2 ||
                tex.format == TextureFormat.PVRTC_RGBA4 ||
                tex.format == TextureFormat.ETC2_RGBA8 ||
                tex.format == TextureFormat.RGBA32 ||
                tex.format == TextureFormat.BGRA32 ||
                tex.format == TextureFormat.RGBA4444 ||
                tex.format == TextureFormat.ETC2_RGBA1;
        }


        /// <summary>
        /// Scaling based on the bilinear interpolation scaling algorithm.
        /// </summary>
        public static Texture2D ScaleTexture(this Texture2D source, int targetWidth, int targetHeight)
        {
            var ret = new Texture2D(targetWidth, targetHeight, source.format, true);
            var pixels = ret.GetPixels(0);
            var du = 1.0f / targetWidth;
            var dv = 1.0f / targetHeight;
            for(var i = 0; i < pixels.Length; ++i)
            {
                // Output pixel i sits at column i % targetWidth and row i / targetWidth, sampled
                // at column / targetWidth and row / targetHeight. For a 4x4 target, i = 6 samples
                // (0.5, 0.25).
                pixels[i] = source.GetPixelBilinear(du*((float)i%targetWidth), dv*Mathf.Floor(i/targetWidth));
            }

            ret.SetPixels(pixels, 0);
            // Uploads the pixels, and the mip chain of the result is rebuilt from level 0.
            ret.Apply();
            return ret;
        }


        public static Texture2D CreateCroppedTexture(this Texture2D texture)
        {
            var padding = texture.GetTexturePadding();

            int width  = Mathf.FloorToInt(texture.width - padding.x - padding.z);
            int height = Mathf.FloorToInt(Convert.ToInt32(texture.height - padding.y - padding.w));

            // A texture with no visible pixels ends here with a negative size and returns null.
            // For example, width 100 gives margins of 97 on both sides, so width is -94.
            if (width <= 0 || height <= 0)
                return null;

            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

            // i and m walk source columns and rows between the margins, while j and n write from
            // the new texture's origin.
            for (int i = Convert.ToInt32(padding.x), j = 0; i < texture.width - padding.z; i++, j++)
            {
                for (int m = Convert.ToInt32(padding.y), n = 0; m < texture.height - padding.w; m++, n++)
                {
                    tex.SetPixel(j, n, texture.GetPixel(i, m));
                }
            }
            tex.Apply();

            return tex;
        }

        public static Vector4 GetTexturePadding(this Texture2D texture)
        {
            var data = texture.GetPixels();
            // Here x is the row count (height) and y the width, matching the row-major order of
            // GetPixels.
            int x = texture.height;
            int y = texture.width;
            const int boundaryOffset = 3;

            int left = y;
            int right = 0;
            int bottom = x;
            int top = 0;

            for (int i = 0; i < x; ++i)
            {
                int rowIndex = i * y;

                for (int j = 0; j < y; ++j)
                {
                    if (data[j + rowIndex].a > 0)
                    {
                        if (left > j) left = j;
                        if (right < j) right = j;
                        if (bottom > i) bottom = i;
                        if (top < i) top = i;
                    }
                }
            }

            // Example: width 100 with visible columns 10 to 89 gives left 7 and right 100 - 89 - 3
            // = 8, so the crop keeps columns 7 to 91. Margins are clamped at 0.
            left = ((left - boundaryOffset) < 0) ? 0 : left - boundaryOffset;
            bottom = ((bottom - boundaryOffset) < 0) ? 0 : bottom - boundaryOffset;
            right = ((y - right - boundaryOffset) < 0) ? 0 : y - right - boundaryOffset;
            top = ((x - top - boundaryOffset) < 0) ? 0 : x - top - boundaryOffset;

            return new Vector4(left, bottom, right, top);
        }
    }
}
