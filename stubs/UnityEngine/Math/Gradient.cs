// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: the engine's colour ramp, written for this project's callers.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A colour at a time (0..1) of a gradient.</summary>
    [Serializable]
    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time)
        {
        }
    }

    /// <summary>An alpha at a time (0..1) of a gradient.</summary>
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>A colour ramp that keeps its alpha keys in time order (opaque by default); its colours are never read.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = Sorted(value);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.alphaKeys = alphaKeys;
        }

        private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
        {
            return (keys ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }
    }
}
