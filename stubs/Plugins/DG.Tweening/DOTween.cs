// Stand-in for DOTween (DG.Tweening.DOTween and its extension classes): tweens advanced by the player loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Keeps the running tweens. They advance with Time.deltaTime in the Update of a hidden runner object made
    /// on first use; a tween whose target object was destroyed is dropped, and one whose setter or callback
    /// throws is dropped with a warning.
    /// </summary>
    public class DOTween
    {
        private static readonly List<Tween> Tweens = new List<Tween>();
        private static DOTweenComponent _runner;

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float, float, FloatOptions>(null, getter, setter, endValue, duration,
                (end, start) => end, Mathf.LerpUnclamped));
        }

        /// <summary>Kills the tweens with this id or target; with complete they first jump to their end and call OnComplete.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (_runner == null)
            {
                Tweens.Clear();
            }

            int killed = 0;
            foreach (Tween tween in Tweens.ToArray())
            {
                if (tween.killed || !(Equals(tween.id, targetOrId) || ReferenceEquals(tween.target, targetOrId)))
                {
                    continue;
                }
                tween.killed = true;
                killed++;
                if (complete)
                {
                    Run(tween, () => tween.Complete());
                }
            }
            return killed;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (_runner == null)
            {
                Tweens.Clear();
                var runner = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(runner);
                _runner = runner.AddComponent<DOTweenComponent>();
            }
            Tweens.Add(tween);
            return tween;
        }

        internal static void Tick(float deltaTime)
        {
            int count = Tweens.Count;
            for (int i = 0; i < count; i++)
            {
                Tween tween = Tweens[i];
                if (tween.killed || !tween.isPlaying)
                {
                    continue;
                }
                if (tween.target is UnityEngine.Object target && target == null)
                {
                    tween.killed = true;
                    continue;
                }
                Run(tween, () =>
                {
                    if (tween.Advance(deltaTime))
                    {
                        tween.killed = true;
                        tween.onComplete?.Invoke();
                    }
                });
            }
            Tweens.RemoveAll(tween => tween.killed);
        }

        private static void Run(Tween tween, Action step)
        {
            try
            {
                step();
            }
            catch (Exception exception)
            {
                tween.killed = true;
                Debug.LogWarning("DOTween: a tween was killed because it threw: " + exception);
            }
        }
    }

    /// <summary>The hidden runner whose Update advances every tween.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            t.id = objectId;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.isPlaying = true;
            return t;
        }
    }

    internal static class TweenLerp
    {
        internal static Vector2 Lerp2Snapped(Vector2 a, Vector2 b, float t)
        {
            Vector2 v = Vector2.LerpUnclamped(a, b, t);
            return new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
        }

        internal static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>Spherical interpolation along the shorter way round.</summary>
        internal static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            double sign = dot < 0 ? -1 : 1;
            dot *= sign;
            double wa = 1 - t;
            double wb = t * sign;
            if (dot < 0.9995)
            {
                double angle = Math.Acos(dot);
                double sin = Math.Sin(angle);
                wa = Math.Sin((1 - t) * angle) / sin;
                wb = Math.Sin(t * angle) / sin * sign;
            }
            double x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
            double length = Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaternion((float)(x / length), (float)(y / length), (float)(z / length), (float)(w / length));
        }
    }
}
