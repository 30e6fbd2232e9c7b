// Stand-in for TMPro.TMP_TextUtilities (TextMesh Pro): finds the link under a screen point.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        /// <summary>
        /// Index into textInfo.linkInfo of the link under the screen position, or -1. The rect's corners are
        /// taken to the screen through the camera (none for an overlay canvas) and the point is matched against
        /// the measured layout of the text.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var corners = new Vector3[4];
            text.rectTransform.GetWorldCorners(corners);
            Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
            Vector2 topLeft = RectTransformUtility.WorldToScreenPoint(camera, corners[1]);
            Vector2 topRight = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
            float screenWidth = topRight.x - topLeft.x;
            float screenHeight = topLeft.y - bottomLeft.y;
            if (screenWidth <= 0f || screenHeight <= 0f)
            {
                return -1;
            }

            Rect area = text.rectTransform.rect;
            float x = (position.x - topLeft.x) / screenWidth * area.width;
            float down = (topLeft.y - position.y) / screenHeight * area.height;
            return text.LinkAt(x, down);
        }
    }
}
