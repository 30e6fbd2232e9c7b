// Stand-in for DOTween's DG.Tweening.ShortcutExtensions: tweens of a Transform, and killing a target's tweens.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        /// <summary>Turns the world rotation to the given Euler angles, the shorter way round.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The mode argument is ignored here, so every rotation takes the shorter way, as
            // RotateMode.Fast does; DOTween itself also honours its other rotate modes.
            return DOTween.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target,
                () => target.rotation, x => target.rotation = x, endValue, duration,
                (end, start) => Quaternion.Euler(end), TweenLerp.Slerp));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(target,
                () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration,
                (end, start) => end, Vector3.LerpUnclamped));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(target,
                () => target.localScale, x => target.localScale = x, new Vector3(0f, endValue, 0f), duration,
                (end, start) => new Vector3(start.x, end.y, start.z), Vector3.LerpUnclamped));
        }
    }
}
