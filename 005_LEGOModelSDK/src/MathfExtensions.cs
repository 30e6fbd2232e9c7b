/*
 * Compares floats within an inclusive tolerance, and the default float.Epsilon makes the
 * comparison nearly exact. Callers need the class name because the method is static.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class MathfExtensions
    {
        public static bool Equals(float a, float b, float epsilon = float.Epsilon)
        {
            if (Mathf.Abs(a - b) <= epsilon)
            {
                return true;
            }
            return false;
        }
    }
}
