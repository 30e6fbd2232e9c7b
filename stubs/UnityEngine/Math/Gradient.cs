// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: the engine's colour ramp, written for this project's callers.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A colour at a time (0..1) of a gradient.</summary>
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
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

    /// <summary>A colour ramp: colour and alpha keys kept in time order; new gradients are opaque white.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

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
            m_ColorKeys = Sorted(colorKeys);
            this.alphaKeys = alphaKeys;
        }

        private static GradientColorKey[] Sorted(GradientColorKey[] keys)
        {
            return (keys ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray();
        }

        private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
        {
            return (keys ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }
    }
}
