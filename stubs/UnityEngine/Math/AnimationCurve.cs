// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe: the engine's keyed float curve, written for this project's callers.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A key of a curve: a value at a time, with the slopes coming in and going out.</summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        /// <summary>A key with flat tangents.</summary>
        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time => m_Time;
        public float value => m_Value;
        public float inTangent => m_InTangent;
        public float outTangent => m_OutTangent;
    }

    /// <summary>
    /// A curve through keys sorted by time, cubic Hermite between neighbours; before the first key and after the last
    /// it holds their values. An infinite tangent makes a step.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve;

        public AnimationCurve()
        {
            m_Curve = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public int length => m_Curve.Length;

        public float Evaluate(float time)
        {
            int count = m_Curve.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (time <= m_Curve[0].time || count == 1)
            {
                return m_Curve[0].value;
            }
            if (time >= m_Curve[count - 1].time)
            {
                return m_Curve[count - 1].value;
            }
            int i = 0;
            while (time > m_Curve[i + 1].time)
            {
                i++;
            }
            Keyframe k0 = m_Curve[i];
            Keyframe k1 = m_Curve[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
