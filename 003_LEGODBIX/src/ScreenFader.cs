/*
 * Fades an image's alpha in or out over fadeDuration seconds on a coroutine, keeping its
 * GameObject active only while fading.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace LEGO.DBIX
{
    public class ScreenFader : MonoBehaviour
    {

        [SerializeField] private Image image;
        [SerializeField] private float fadeDuration = 0.5f;

        public delegate void OnFadeCompleteType(bool state);
        public OnFadeCompleteType OnFadeComplete;

        public void StartFading(bool fadeOut)
        {
            // Activated first because a coroutine cannot start on an inactive GameObject.
            gameObject.SetActive(true);
            StartCoroutine(FadeAlpha(fadeOut));
        }

        public void StopFading ()
        {
            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        IEnumerator FadeAlpha(bool fadeOut)
        {
            // With fadeOut the alpha runs from 1 to 0, otherwise from 0 to 1.
            var targetAlpha = fadeOut ? 0 : 1;
            var t = 0.0f;

            while (t < 1.0f)
            {
                var c = image.color;
                c.a = Mathf.Lerp(1 - targetAlpha, targetAlpha, t);
                image.color = c;

                yield return null;
                // With 0.5 s at 60 fps, t grows by about 0.033 per frame, so a fade takes roughly
                // 30 frames.
                t += Time.deltaTime / fadeDuration;
            }

            gameObject.SetActive(false);
            if (OnFadeComplete != null)
            {
                OnFadeComplete(fadeOut);
            }
        }
    }
}
