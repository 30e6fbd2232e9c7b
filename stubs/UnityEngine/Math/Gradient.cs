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

    /// <summary>A colour ramp blended linearly between keys; new gradients are opaque white.</summary>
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

        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            if (m_ColorKeys.Length == 0)
            {
                return Color.white;
            }
            if (time <= m_ColorKeys[0].time)
            {
                return m_ColorKeys[0].color;
            }
            for (int i = 1; i < m_ColorKeys.Length; i++)
            {
                if (time <= m_ColorKeys[i].time)
                {
                    GradientColorKey a = m_ColorKeys[i - 1];
                    GradientColorKey b = m_ColorKeys[i];
                    float span = b.time - a.time;
                    return span <= 0f ? b.color : Color.Lerp(a.color, b.color, (time - a.time) / span);
                }
            }
            return m_ColorKeys[m_ColorKeys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            if (m_AlphaKeys.Length == 0)
            {
                return 1f;
            }
            if (time <= m_AlphaKeys[0].time)
            {
                return m_AlphaKeys[0].alpha;
            }
            for (int i = 1; i < m_AlphaKeys.Length; i++)
            {
                if (time <= m_AlphaKeys[i].time)
                {
                    GradientAlphaKey a = m_AlphaKeys[i - 1];
                    GradientAlphaKey b = m_AlphaKeys[i];
                    float span = b.time - a.time;
                    return span <= 0f ? b.alpha : Mathf.Lerp(a.alpha, b.alpha, (time - a.time) / span);
                }
            }
            return m_AlphaKeys[m_AlphaKeys.Length - 1].alpha;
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
