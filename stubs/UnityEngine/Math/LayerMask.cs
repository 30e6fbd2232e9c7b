// Stand-in for UnityEngine.LayerMask and UnityEngine.Space: the engine's layer names and bit masks, and the transform space, written for this project's callers.
using System;

namespace UnityEngine
{
    /// <summary>A bit mask of layers; layer names are Unity's built-in ones.</summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] BuiltInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        internal static readonly string[] LayerNames = new string[32];

        [SerializeField] private int m_Mask;

        static LayerMask()
        {
            ResetNames();
        }

        internal static void ResetNames()
        {
            for (int i = 0; i < LayerNames.Length; i++)
            {
                LayerNames[i] = i < BuiltInLayers.Length ? BuiltInLayers[i] : "";
            }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The name of a layer, or "" when the layer has none.</summary>
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < LayerNames.Length ? LayerNames[layer] : "";
        }

        /// <summary>The index of a named layer, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(LayerNames, layerName);
        }
    }

    /// <summary>The space a transform operation works in.</summary>
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
