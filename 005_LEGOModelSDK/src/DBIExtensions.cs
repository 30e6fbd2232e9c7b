using DBILib = LEGO.DBILib;
using UnityEngine;


namespace LEGO.ModelSDK
{
    /// <summary>
    /// Contains extension methods for <see cref="DBILib"/> objects.
    /// </summary>
    public static class DBIExtensions
    {
        /// <summary>
        /// Converts a DBILib vector 3 to a unity vector 3.
        /// </summary>
        public static Vector3 ToUnityVector3(this System.Numerics.Vector3 v)
        {
            // The components are copied one to one, with no axis swap or handedness change.
            return new Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Converts a DBILib quaternion to a unity quaternion.
        /// </summary>
        public static Quaternion ToUnityQuaternion(this System.Numerics.Quaternion q)
        {
            // The components are copied in the same X, Y, Z, W order, with no conjugation or
            // normalization.
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        /// <summary>
        /// Converts a DBILib transformation to a unity matrix.
        /// </summary>
        public static Matrix4x4 ToTRSMatrix4x4(this DBILib.Transformation t)
        {
            // The scale is always one, so the matrix carries only translation and rotation from
            // the transformation.
            return Matrix4x4.TRS(t.Position.UnityValue.ToUnityVector3(), t.Rotation.UnityValue.ToUnityQuaternion(), Vector3.one);
        }
    }
}
