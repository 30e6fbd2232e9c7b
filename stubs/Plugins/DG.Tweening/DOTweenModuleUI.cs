// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI): tweens of canvas groups, images and rect transforms.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<float, float, FloatOptions>(target,
                () => target.alpha, x => target.alpha = x, endValue, duration,
                (end, start) => end, Mathf.LerpUnclamped));
        }

        /// <summary>Fades the image's alpha, keeping its colour.</summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target,
                () => target.color, x => target.color = x, new Color(0f, 0f, 0f, endValue), duration,
                (end, start) => new Color(start.r, start.g, start.b, end.a), TweenLerp.LerpColor));
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target,
                () => target.color, x => target.color = x, endValue, duration,
                (end, start) => end, TweenLerp.LerpColor));
        }

        /// <summary>Moves the anchored position; with snapping, to whole units.</summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(target,
                () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration,
                (end, start) => end, snapping ? TweenLerp.Lerp2Snapped : Vector2.LerpUnclamped));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(target,
                () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0f), duration,
                (end, start) => new Vector2(end.x, start.y), snapping ? TweenLerp.Lerp2Snapped : Vector2.LerpUnclamped));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(target,
                () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration,
                (end, start) => end, snapping ? TweenLerp.Lerp2Snapped : Vector2.LerpUnclamped));
        }
    }
}
