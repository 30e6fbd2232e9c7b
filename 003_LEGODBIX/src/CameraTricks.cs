using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Camera projections of scene boxes.
    /// </summary>
    public static class CameraTricks
    {
        /// <summary>
        /// The viewport rectangle that holds all eight corners of the bounds as the camera sees
        /// them.
        /// </summary>
        public static Rect BoundsToViewPortBounds(Bounds bounds, Camera camera)
        {
            Vector3[] corners = bounds.GetBoundsCorners();
            Vector3 first = camera.WorldToViewportPoint(corners[0]);
            float xMin = first.x, xMax = first.x, yMin = first.y, yMax = first.y;
            for (int i = 1; i < corners.Length; i++)
            {
                Vector3 point = camera.WorldToViewportPoint(corners[i]);
                xMin = Mathf.Min(xMin, point.x);
                xMax = Mathf.Max(xMax, point.x);
                yMin = Mathf.Min(yMin, point.y);
                yMax = Mathf.Max(yMax, point.y);
            }

            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
}
