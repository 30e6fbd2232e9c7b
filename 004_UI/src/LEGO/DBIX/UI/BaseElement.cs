using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public abstract class BaseElement : MonoBehaviour
    {
        //-------------
        // Shared properties
        //-------------

        [Header("Base")]
        [SerializeField]
        protected RectTransform rectTransform;

        [SerializeField]
        protected Image mainImage;

        [SerializeField]
        protected RectTransform mainImageRectTransform;

        [SerializeField]
        private float minimumWidth = 500;

        [SerializeField]
        protected Button button;

        [SerializeField]
        private Image completedImage;

        [SerializeField]
        private GameObject particleRawImage;

        [SerializeField]
        protected GameObject checkMark;

        [SerializeField]
        protected TextMeshProUGUI elementName;

        [SerializeField]
        protected TextMeshProUGUI nameShadow;

        [SerializeField]
        protected TextMeshProUGUI bagMapping;

        [SerializeField]
        protected TextMeshProUGUI bagMappingShadow;

        [SerializeField]
        protected FranchiseData franchiseData;

        [HideInInspector]
        public int indexInList;

        protected Animator      _animator;
        protected GameObject    _particleCamera;
        protected readonly int ANIM_JUST_COMPLETED = Animator.StringToHash("JustCompleted");
        protected readonly int ANIM_COMPLETE       = Animator.StringToHash("Complete");

        /// <summary>
        /// If the element is completed
        /// </summary>
        public abstract bool Completed { get; }

        /// <summary>
        /// Get the RectTransform for the element
        /// </summary>
        public RectTransform RectTransform => rectTransform;

        protected virtual void Awake()
        {
            _animator                     = GetComponent<Animator>();
            // The collider is sized once from the button image, so later button resizes are not
            // followed.
            GetComponent<BoxCollider2D>().size = button.GetComponent<Image>().rectTransform.rect.size;
        }

       public void ClickButton()
        {
            StartCoroutine(ClickButtonCoroutine());
        }

        private IEnumerator ClickButtonCoroutine()
        {
            // The click fires after a fixed two second delay; disabling the object before then
            // cancels it.
            yield return new WaitForSeconds(2f);
            button.onClick.Invoke();
        }

        /// <summary>
        /// Set the colors of the given element when they are produced by the path
        /// </summary>
        protected virtual void SetColors(Color primaryColor, Color secondaryColor)
        {
            SetCompletedImageColor(primaryColor);
        }

        /// <summary>
        /// Set the light color of the completed element - the light green
        /// </summary>
        protected void SetCompletedImageColor(Color color)
        {
            completedImage.color = color;
        }

        /// <summary>
        /// Set the main image sprite and resize the element to fit it
        /// </summary>
        protected virtual void SetSprite(Sprite sprite, bool fill = false)
        {
            mainImage.sprite = sprite;
            if (fill)
            {
                // Fill mode stretches the image with a fixed inset and sizes the element to the
                // sprite's aspect at the current height.
                mainImageRectTransform.offsetMin = new Vector2(2, 8);
                mainImageRectTransform.offsetMax = new Vector2(-6, -7);
                mainImageRectTransform.anchorMin = new Vector2(0, 0);
                mainImageRectTransform.anchorMax = new Vector2(1, 1);
                float factor = 1;
                // A zero height sprite keeps factor 1 to avoid dividing by zero.
                if (sprite.rect.height > 0)
                {
                    // Scale maps sprite height onto element height, e.g. a 400x200 sprite in a 300
                    // high element gives factor 1.5 and width 600.
                    factor = rectTransform.rect.size.y / sprite.rect.height;
                }

                rectTransform.sizeDelta =
                    new Vector2(sprite.rect.width * factor, rectTransform.rect.size.y);
            }
            else
            {
                mainImage.preserveAspect      = true;
                var leftrightOffset = mainImageRectTransform.offsetMin.x;
                var rigthOffset = mainImageRectTransform.offsetMax.x * -1;
                // Narrow sprites are padded to minimumWidth, e.g. a 320 wide sprite with default
                // 500 still gives a 500 wide image area.
                var baseWidth = sprite.rect.width < minimumWidth ? minimumWidth : sprite.rect.width;
                float imageMassPercent = baseWidth; 
                // The image's left inset and right inset are added so the image area keeps its
                // width inside the element.
                rectTransform.sizeDelta         = new Vector2(imageMassPercent + leftrightOffset + rigthOffset, rectTransform.rect.size.y);
            }
        }

        /// <summary>
        /// Update the main path element image with a new sprite
        /// </summary>
        protected virtual void UpdateSprite(Sprite sprite)
        {
            mainImage.sprite = sprite;
        }

        /// <summary>
        /// Check if to trigger extra particles
        /// </summary>
        public virtual bool CheckTriggerConfetti()
        {
            // When resuming, no confetti is shown and the particle camera stays off.
            if (DbixApplication.Instance.ContinueWhereLeftOff())
            {
                return false;
            }

            if (_particleCamera != null)
            {
                EnableParticleCamera(0);
            }

            return true;
        }

        /// <summary>
        /// Create a sprite from the given texture
        /// </summary>
        protected Sprite CreateSpriteFromTexture(Texture2D tex)
        {
            //Make sprite from the texture
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            return sprite;
        }

        /// <summary>
        /// Show or hide the element particle camera
        /// </summary>
        public void EnableParticleCamera(int enable)
        {
            // Only 1 shows the camera and image; any other value hides both.
            _particleCamera.SetActive(enable == 1);
            particleRawImage.SetActive(enable == 1);
        }
    }
}
