/*
 * Fades this path element's background and shadow images in or out together by changing their
 * alpha over half a second in coroutines. It also hooks the inherited trashcan drop event so a
 * drop resets progress. Completion is read from the inherited path progress, and the colour setup
 * adds the slider background to the base scheme.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ModularElement : PathElement
    {
     

        [SerializeField] private GameObject ShadowCastImage;
        [SerializeField] private GameObject ModularElementBackground;

        public override bool Completed => _pathProgress.completed;

        /// <summary>
        /// Runs the base setup first, because the trashcan, checkmark button and progress used here
        /// come from the base class. After this, dropping an item on the trashcan resets this
        /// element's progress.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            EnableCheckmarkButton(true);
            ShowingTrashcan = false;

            CheckMarkController = GetComponent<CheckMarkDragController>();

            trashcan.ItemDroppedEvent += ResetProgress;

            _checkmarkSetting = new CheckmarkSetting();
        }

     
        public void FadeOutBackground()
        {
            StartCoroutine(FadeOutBackgroundRoutine());
        }

        /// <summary>
        /// Moves alpha from 1 to 0 in step with elapsed time; at 0.25 s of 0.5 s the alpha is 0.5.
        /// The loop ends before alpha reaches exactly zero, so the last two calls set it to 0.
        /// </summary>
        private IEnumerator FadeOutBackgroundRoutine(float time = 0.5f)
        {
            var bgImage = ModularElementBackground.GetComponent<Image>();
            var shadowImage = ShadowCastImage.GetComponent<Image>();

            var elapsedTime = 0f;
            while (elapsedTime < time)
            {
                var alpha = Mathf.Lerp(1f, 0f, (elapsedTime / time));

                SetAlpha(bgImage, alpha);
                SetAlpha(shadowImage, alpha);

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            SetAlpha(bgImage, 0f);
            SetAlpha(shadowImage, 0f);
        }

        public void FadeInBackground(bool instant = false)
        {
            StartCoroutine(FadeInBackgroundRoutine(instant));
        }

        private IEnumerator FadeInBackgroundRoutine(bool instant, float time = 0.5f)
        {
            var bgImage = ModularElementBackground.GetComponent<Image>();
            var shadowImage = ShadowCastImage.GetComponent<Image>();

            // Instant skips the animation and sets full opacity in the same frame.
            if (instant)
            {
                SetAlpha(bgImage, 1f);
                SetAlpha(shadowImage, 1f);
                yield break;
            }

            var elapsedTime = 0f;
            while (elapsedTime < time)
            {
                var alpha = Mathf.Lerp(0f, 1f, (elapsedTime / time));

                SetAlpha(bgImage, alpha);
                SetAlpha(shadowImage, alpha);

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            SetAlpha(bgImage, 1f);
            SetAlpha(shadowImage, 1f);
        }

        /// <summary>
        /// Color is a struct, so a copy is changed and then assigned back; writing image.color.a
        /// directly would not compile.
        /// </summary>
        private void SetAlpha(Image image, float alpha)
        {
            var col = image.color;
            col.a = alpha;
            image.color = col;
        }

        /// <summary>
        /// Colours the slider background with the secondary colour, in addition to whatever the
        /// base class colours.
        /// </summary>
        protected override void SetColors(Color primaryColor, Color secondaryColor)
        {
            base.SetColors(primaryColor, secondaryColor);

            sliderBackgroundImage.color = secondaryColor;
        }
    }
}
