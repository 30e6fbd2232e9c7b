using UnityEngine;
using UnityEngine.UI;
using LEGO.ModelSDK.Assets;


namespace LEGO.DBIX
{
    namespace UI
    {
        /// <summary>
        /// Applies a per-franchise sprite, or hides the image, once at Start. The change is not
        /// reapplied when the franchise changes later.
        /// </summary>
        [RequireComponent(typeof(Image))]
        public class FranchisableImage : MonoBehaviour
        {
            private enum ImageSource
            {
                ProgressBar,
                SliderHandle,
                SliderHandleDisable
            }
            [SerializeField] private FranchiseData franchiseData;
            [SerializeField] private ImageSource imageSource;
            private Image _image;
            public event ImageChangedHandler ImageChangedEvent;
            public delegate void ImageChangedHandler();

            private void Awake()
            {
                _image = GetComponent<Image>();
            }

            private void Start()
            {
                SetFranchise();
            }

            private void SetFranchise()
            {
                if (!_image)
                {
                    return;
                }

                switch (imageSource)
                {
                    case ImageSource.ProgressBar:
                        // An empty texture name keeps the default sprite and returns before
                        // ImageChangedEvent fires.
                        var bgName = franchiseData.GetProgressBarTextureName();
                        if (string.IsNullOrEmpty(bgName))
                        {
                            return;
                        }

                        var texturePath = System.IO.Path.Combine("FranchiseBackgrounds/", bgName);
                        _image.overrideSprite = AssetCache.GetAddResource<Sprite>(texturePath);
                        break;

                    case ImageSource.SliderHandle:
                        var sliderHandleName = franchiseData.GetSliderHandleTextureName();
                        if (string.IsNullOrEmpty(sliderHandleName))
                        {
                            return;
                        }

                        var sizeMultiplier = franchiseData.GetSliderHandleSizeMultiplier();
                        var sliderHandlePath = System.IO.Path.Combine("FranchiseBackgrounds/", sliderHandleName);
                        _image.overrideSprite = AssetCache.GetAddResource<Sprite>(sliderHandlePath);
                        // The multiplier compounds if this ever runs twice, because it scales the
                        // current sizeDelta.
                        _image.rectTransform.sizeDelta *= sizeMultiplier;

                        /* The stylized handle needs a wider slider that fills the entire slider track. Of course
                        * the slider is not re-made per franchise, so we do it by sizing and anchoring here.
                        * Furthermore, the handle image being larger is not enough because the slider fill that
                        * moves around behind the handle is of the same size as the normal handle. Therefore
                        * we need to make the entire handle part of the slider run on a per franchise basis.
                        */
                        var slider = _image.transform.parent.parent.parent.Find("Mask/Slider").GetComponent<Slider>();
                        var handleRectTransform = slider.GetComponent<RectTransform>();
                        // Half the height gained by the handle is added to the slider rect and
                        // taken away from the fill area's parent. For example, a 40 handle on a 30
                        // slider gives +5 and -5.
                        var size = new Vector2(0, (_image.rectTransform.sizeDelta.y - handleRectTransform.sizeDelta.y) / 2f);
                        handleRectTransform.sizeDelta += size;
                        slider.fillRect.transform.parent.GetComponent<RectTransform>().sizeDelta -= size;
                        break;

                    // A stylised handle replaces this image, so the plain one is hidden whenever a
                    // handle texture name is set.
                    case ImageSource.SliderHandleDisable:
                        bgName = franchiseData.GetSliderHandleTextureName();
                        if (string.IsNullOrEmpty(bgName))
                        {
                            return;
                        }
                        _image.enabled = false;
                        break;
                }

                ImageChangedEvent?.Invoke();
            }
        }
    }
}
