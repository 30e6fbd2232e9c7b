using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Small shared functions: URLs and strings, colour and geometry maths, screen measures and
    /// coroutine waits.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Used when the platform reports no screen density.
        /// </summary>
        private const float DEFAULT_DPI = 160f;

        /// <summary>
        /// Screens with a diagonal of at least this many inches count as tablets.
        /// </summary>
        private const float TABLET_MIN_DIAGONAL_INCHES = 6.5f;

        /// <summary>
        /// Joins two URL parts with exactly one slash between them; "a/" and "/b/" give "a/b/".
        /// An empty part gives the other part unchanged.
        /// </summary>
        public static string UrlCombine(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(baseUrl))
            {
                return relativeUrl;
            }
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return baseUrl;
            }
            return baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }

        /// <summary>
        /// A readable stream over the UTF-8 bytes of the text, positioned at its start.
        /// </summary>
        public static Stream GenerateStreamFromString(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// "true"/"false" in any case, or a number where anything but 0 is true; other text is false.
        /// </summary>
        public static bool ConvertStringToBool(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            value = value.Trim();
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) && number != 0;
        }

        /// <summary>
        /// Scales the geometry under the object in place: the positions of its children and the
        /// vertices of every mesh, so later edits to the meshes work in the scaled space.
        /// </summary>
        public static void ScaleDownTransform(GameObject target, float scale)
        {
            foreach (var child in target.GetComponentsInChildren<Transform>(true))
            {
                if (child != target.transform)
                {
                    child.localPosition *= scale;
                }
            }

            foreach (var meshFilter in target.GetComponentsInChildren<MeshFilter>(true))
            {
                var mesh = meshFilter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }
                var vertices = mesh.vertices;
                for (var i = 0; i < vertices.Length; i++)
                {
                    vertices[i] *= scale;
                }
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
            }
        }

        /// <summary>
        /// Luminance of a colour with the Rec. 601 weights.
        /// </summary>
        public static float GreyScale(float r, float g, float b)
        {
            return 0.299f * r + 0.587f * g + 0.114f * b;
        }

        /// <summary>
        /// Darkens the colour by the light a transparent material lets through; alpha is kept.
        /// </summary>
        public static Color AdjustForAbsorbance(Color color, float transmittance)
        {
            return new Color(color.r * transmittance, color.g * transmittance, color.b * transmittance, color.a);
        }

        /// <summary>
        /// Reads "x,y,z" with invariant number format; missing or unreadable parts are 0.
        /// </summary>
        public static Vector3 ReadVector3(string text)
        {
            var result = Vector3.zero;
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            var parts = text.Split(',');
            for (var i = 0; i < parts.Length && i < 3; i++)
            {
                float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
                result[i] = value;
            }
            return result;
        }

        /// <summary>
        /// Maps value from the range [fromMin, fromMax] onto [toMin, toMax] without clamping.
        /// </summary>
        public static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            return (value - fromMin) / (fromMax - fromMin) * (toMax - toMin) + toMin;
        }

        public static float GetScreenDpi()
        {
            return Screen.dpi > 0f ? Screen.dpi : DEFAULT_DPI;
        }

        /// <summary>
        /// The screen diagonal in inches, from its pixel size and density.
        /// </summary>
        public static float GetPhysicalScreenDiagonalSize()
        {
            float width = Screen.width;
            float height = Screen.height;
            return Mathf.Sqrt(width * width + height * height) / GetScreenDpi();
        }

        public static bool IsTablet()
        {
            return GetPhysicalScreenDiagonalSize() >= TABLET_MIN_DIAGONAL_INCHES;
        }

        /// <summary>
        /// Coroutine that waits the given seconds and then runs the action.
        /// </summary>
        public static IEnumerator WaitAndActionCo(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action?.Invoke();
        }

        /// <summary>
        /// Coroutine that only waits the given seconds.
        /// </summary>
        public static IEnumerator WaitCO(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Pairs keys and values by index; a key without a value gets "".
        /// </summary>
        public static Dictionary<string, string> PackToDictionary(string[] keys, string[] values)
        {
            var result = new Dictionary<string, string>();
            if (keys == null)
            {
                return result;
            }
            for (var i = 0; i < keys.Length; i++)
            {
                result[keys[i]] = values != null && i < values.Length ? values[i] : "";
            }
            return result;
        }

        /// <summary>
        /// Interpolates every element of the two matrices; t is clamped to [0, 1].
        /// </summary>
        public static Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float t)
        {
            var result = new Matrix4x4();
            for (var i = 0; i < 16; i++)
            {
                result[i] = Mathf.Lerp(from[i], to[i], t);
            }
            return result;
        }
    }
}
