/*
 * Projects a bounds' size onto the two world axes that face a camera, dropping the axis along
 * which the camera's forward vector is largest.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class BoundsExtensions
    {
        public static Vector2 ToCameraSpaceSize(this Bounds bounds, Camera computeCamera)
        {
            var x = Mathf.Abs(computeCamera.transform.forward.x);
            var y = Mathf.Abs(computeCamera.transform.forward.y);
            var z = Mathf.Abs(computeCamera.transform.forward.z);
            // Ties go to x, then y. For example, forward (0, 0.2, -0.9) is largest on z, so this
            // returns (size.x, size.y).
            var max = Mathf.Max(x, y, z);

            if (max == x)   return new Vector2(bounds.size.z, bounds.size.y);
            if (max == y)   return new Vector2(bounds.size.x, bounds.size.z);
            return new Vector2(bounds.size.x, bounds.size.y);
        }
    }
}
