/*
 * Colours a crosshair image to give scan feedback. A valid result shows the valid colour and keeps
 * it. An invalid result shows the invalid colour and starts a coroutine that waits colorResetDelay
 * seconds, then fades back to the default colour. At most one fade coroutine is tracked, and it is
 * stopped on every SetValid call and on enable and disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace LEGO.CollectAndBuild
{
    public class CameraCrosshair : MonoBehaviour
    {
        public Image image;
        public Color DefaultColor;
        public Color ValidColor;
        public Color InvalidColor;
        public float colorResetDelay;
        public float colorResetRate;
        private IEnumerator ColorResetCoroutine;
        /// <summary>
        /// Initialize this gameobject.
        /// </summary>
        private void Awake()
        {
            Reset();
        }

        private void OnEnable()
        {
            ResetColorResetCoroutine();
        }

        private void OnDisable()
        {
            ResetColorResetCoroutine();
        }

        public void SetValid( bool valid )
        {
            ResetColorResetCoroutine();

            if (valid == true)
            {
                image.color = ValidColor;
                return;
            }

            image.color = InvalidColor;
            ColorResetCoroutine = DelayedResetColor();
            StartCoroutine(ColorResetCoroutine);
        }

        private void ResetColorResetCoroutine()
        {
            // Stop the invalid face timer in case it's running.
            if (ColorResetCoroutine != null)
            {
                StopCoroutine(ColorResetCoroutine);
                ColorResetCoroutine = null;
            }
        }

        private IEnumerator DelayedResetColor()
        {
            float colorResetStep = 0f;

            yield return new WaitForSeconds(colorResetDelay);

            // Color.Lerp clamps its factor to 0..1, and the loop runs one step past 1. With
            // colorResetRate 0.3 the factors are 0, 0.3, 0.6, 0.9 and 1.2, one per frame, and the
            // last gives exactly DefaultColor.
            while (colorResetStep < (1f + colorResetRate))
            {
                image.color = Color.Lerp(InvalidColor, DefaultColor, colorResetStep);
                colorResetStep += colorResetRate;
                yield return null;
            }
        }

        public void Reset()
        {
            image.color = DefaultColor;
        }
    }
}
