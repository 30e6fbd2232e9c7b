/*
 * Shows a brick texture in a UI tile with an "Nx" count label, and animates a checkmark and that
 * label into view. Setup sizes the tile to the screen aspect ratio, trims the brick area, reshapes
 * the background and then scales the whole tile. StartFocusAnimation relies on the Animator that
 * Start caches. When the object is destroyed, the assigned texture is released as a RenderTexture.
 */
namespace LEGO.DBIX.ConflictingElements
{
    using System.Collections;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class BrickImage : MonoBehaviour
    {
        [SerializeField] private GameObject   backgroundContainer;
        [SerializeField] private GameObject   backgroundImage;
        [SerializeField] private GameObject   brickContainer;
        [SerializeField] private RawImage            brickImage;
        [SerializeField] private GameObject   checkmarkContainer;
        [SerializeField] private TextMeshProUGUI count;
        [SerializeField] private GameObject   countContainer;

        [Header("Checkmark animation")]
        [SerializeField] private float             checkmarkAnimTime;
        [SerializeField] private AnimationCurve checkmarkAnimCurve;

        private readonly int _animFocusBrick = Animator.StringToHash("FocusBrick");
        
        private Animator _animator;

        public RawImage Image => brickImage; 
        
        private void Start()
        {
            _animator = GetComponent<Animator>();
        }

        protected virtual void OnDestroy()
        {
            // Frees the render texture's GPU resources once the tile is gone.
            if (brickImage.texture != null)
            {
                (brickImage.texture as RenderTexture).Release();
            }
        }

        /// <param name="texture">Image texture</param>
        /// <param name="orthographicMultiplier">Target size</param>
        /// <param name="count">Count text</param>
        /// <param name="countViewportOffset">CountText offset X</param>
        public void Setup(Texture texture, float orthographicMultiplier, int count, Vector2 countViewportOffset)
        {
            // The float cast keeps the ratio from truncating. For example, 2048x1536 gives 1.333,
            // so a 300-wide tile gets a height of 225 below.
            var r = (float)Screen.width / Screen.height;
            var rectTransform = GetComponent<RectTransform>();
            var rect = GetComponent<RectTransform>().rect;

            GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width, rect.width / r);

            brickImage.texture = texture;

            const float padding = 20f;
            // Removes 20 units per side horizontally and the aspect-scaled amount vertically, for
            // example 40 and 30 at 1.333.
            brickContainer.GetComponent<RectTransform>().sizeDelta -= new Vector2(padding * 2, (padding * 2) / r);

            var backgroundRectTransform = backgroundContainer.GetComponent<RectTransform>();
            // A background wider than tall gets a height sizeDelta of 70% of the width minus the
            // height. For example, 300 by 200 gives 70.
            if (backgroundRectTransform.rect.width > backgroundRectTransform.rect.height)
            {
                backgroundRectTransform.sizeDelta = new Vector2(backgroundRectTransform.sizeDelta.x, (backgroundRectTransform.rect.width - backgroundRectTransform.rect.height) * 0.7f);
            }

            // The material's _Size is read after any resize above, so it gets the final background
            // dimensions.
            backgroundImage.GetComponent<Image>().materialForRendering.SetVector("_Size", new Vector4(backgroundRectTransform.rect.width, backgroundRectTransform.rect.height));
            
            // Scaling comes last, so the padding and background sizes above were worked out on the
            // unscaled tile.
            rectTransform.sizeDelta *= orthographicMultiplier;

            this.count.text = $"{count}x";

            // Only anchorMin.x moves to the viewport offset. Zeroing anchoredPosition then puts
            // the label right at that anchor.
            this.count.GetComponent<RectTransform>().anchorMin = new Vector2(countViewportOffset.x, this.count.GetComponent<RectTransform>().anchorMin.y);
            this.count.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        }
        
        public Vector2 GetBackgroundSizeDelta() => backgroundContainer.GetComponent<RectTransform>().sizeDelta;

        public void StartFocusAnimation()
        {
            // The upper point is half the background height below the checkmark's current
            // position, and the lower point is 100 units further down.
            Vector2 checkmarkStartPosition = checkmarkContainer.GetComponent<RectTransform>().anchoredPosition - new Vector2(0, backgroundContainer.GetComponent<RectTransform>().sizeDelta.y / 2f);
            Vector2 checkmarkEndPosition   = checkmarkStartPosition + new Vector2(0, -100);

            _animator.PulseTrigger(_animFocusBrick);
            // The coroutine takes these in reverse order, so the checkmark rises from the lower
            // point to the upper one while fading in from 0 to 1.
            StartCoroutine(AnimateCheckmarkAndCounter(checkmarkEndPosition, checkmarkStartPosition, 0f, 1f));
        }

        /// <summary>
        /// Position and the shared alpha follow the same curve sample, and LerpUnclamped lets curve
        /// values outside 0..1 overshoot. The loop can stop before t reaches 1, so the end values
        /// are set afterwards. If checkmarkAnimTime is zero or negative, only those end values
        /// apply.
        /// </summary>
        private IEnumerator AnimateCheckmarkAndCounter(Vector2 checkmarkStartPosition, Vector2 checkmarkEndPosition, float startAlpha, float endAlpha)
        {
            float elapsedTime = 0;

            var checkmarkRectTransform = checkmarkContainer.GetComponent<RectTransform>();
            var checkmarkCanvasGroup   = checkmarkContainer.GetComponent<CanvasGroup>();
            var textCanvasGroup        = countContainer.GetComponent<CanvasGroup>();
            
            while (elapsedTime < checkmarkAnimTime)
            {
                checkmarkRectTransform.anchoredPosition  = Vector2.LerpUnclamped(checkmarkStartPosition, checkmarkEndPosition, checkmarkAnimCurve.Evaluate(elapsedTime / checkmarkAnimTime));
                textCanvasGroup.alpha = checkmarkCanvasGroup.alpha = Mathf.LerpUnclamped(startAlpha, endAlpha, checkmarkAnimCurve.Evaluate(elapsedTime / checkmarkAnimTime));

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            checkmarkRectTransform.anchoredPosition = checkmarkEndPosition;
            textCanvasGroup.alpha = checkmarkCanvasGroup.alpha = endAlpha;
        }
    }
}
