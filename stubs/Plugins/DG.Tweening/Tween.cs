// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, DG.Tweening.Core.TweenerCore): timing, easing, loops.
using System;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public abstract class ABSSequentiable
    {
    }

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// A tween of one value: read with the getter when the tween starts (after its delay), eased towards the end
    /// value and written with the setter on every update.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> _getter;
        private readonly DOSetter<T1> _setter;
        private readonly T2 _endValue;
        private readonly Func<T2, T1, T1> _resolve;
        private readonly Func<T1, T1, float, T1> _lerp;
        private T1 _from;
        private T1 _to;
        private bool _fromSet;

        /// <param name="resolve">The end value as a value of the tweened type, given the value at the start.</param>
        /// <param name="lerp">Unclamped interpolation between two values of the tweened type.</param>
        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T2, T1, T1> resolve, Func<T1, T1, float, T1> lerp)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _resolve = resolve;
            _lerp = lerp;
        }

        internal override void Startup()
        {
            if (_fromSet)
            {
                return;
            }
            _from = _getter();
            _to = _resolve(_endValue, _from);
        }

        internal override void Apply(float position)
        {
            _setter(_lerp(_from, _to, position));
        }

        internal override void SetFrom()
        {
            T1 current = _getter();
            _from = _resolve(_endValue, current);
            _to = current;
            _fromSet = true;
            _setter(_from);
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutQuad,
        InOutSine,
        OutSine,
        OutQuint,
        OutBack,
        InOutBack,
        InOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast
    }

    /// <summary>
    /// A running animation. After its delay it plays its loops of <see cref="duration"/> seconds (a Yoyo loop
    /// plays backwards every second time; -1 loops never end) and then completes: it calls OnComplete and is
    /// removed.
    /// </summary>
    public abstract class Tween : ABSSequentiable
    {
        internal object id;
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal TweenCallback onComplete;
        internal bool isPlaying = true;
        internal bool killed;
        private bool _started;
        private float _time;

        internal abstract void Startup();

        internal abstract void Apply(float position);

        /// <summary>Moves the tween on by the time given; true once it has played all its loops.</summary>
        internal bool Advance(float deltaTime)
        {
            _time += deltaTime;
            if (_time < delay)
            {
                return false;
            }
            if (!_started)
            {
                _started = true;
                Startup();
            }

            float played = _time - delay;
            int completedLoops = duration > 0f ? (int)(played / duration) : int.MaxValue;
            bool finished = duration <= 0f || (loops >= 0 && completedLoops >= Math.Max(loops, 1));
            int loop = finished ? Math.Max(loops, 1) - 1 : completedLoops;
            float position = finished ? 1f : (played - completedLoops * duration) / duration;
            ApplyLoopPosition(loop, position);
            return finished;
        }

        /// <summary>Jumps to the end and calls OnComplete.</summary>
        internal void Complete()
        {
            if (!_started)
            {
                _started = true;
                Startup();
            }
            ApplyLoopPosition(Math.Max(loops, 1) - 1, 1f);
            onComplete?.Invoke();
        }

        private void ApplyLoopPosition(int loop, float position)
        {
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(Easing.Evaluate(ease, backwards ? 1f - position : position, overshoot));
        }
    }

    public abstract class Tweener : Tween
    {
        /// <summary>Swaps the ends: the value jumps to the end value at once and is tweened back to where it was.</summary>
        internal abstract void SetFrom();
    }

    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI * 0.5);
                case Ease.OutQuint:
                    float q = t - 1f;
                    return q * q * q * q * q + 1f;
                case Ease.OutBack:
                    float b = t - 1f;
                    return b * b * ((overshoot + 1f) * b + overshoot) + 1f;
                case Ease.InOutBack:
                    float s = overshoot * 1.525f;
                    float d = t * 2f;
                    if (d < 1f)
                    {
                        return 0.5f * (d * d * ((s + 1f) * d - s));
                    }
                    d -= 2f;
                    return 0.5f * (d * d * ((s + 1f) * d + s) + 2f);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - t * 2f)) * 0.5f : OutBounce(t * 2f - 1f) * 0.5f + 0.5f;
                default:
                    return -t * (t - 2f);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}
