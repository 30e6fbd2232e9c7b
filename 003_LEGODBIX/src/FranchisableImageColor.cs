/*
 * Colors a UI Image from the active franchise. The serialized color source picks which
 * FranchiseData getter supplies the color. The color is applied in Start and again each time
 * GetUsedColor is called, and ImageChangedEvent fires after each application. Awake must run
 * first, because both paths read the Image it caches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    namespace UI
    {
        [RequireComponent(typeof(Image))]
        public class FranchisableImageColor : MonoBehaviour
        {
            /// <summary>
            /// Each value maps to one getter. AlternativePrimaryColor takes the progress bar color,
            /// not a separate primary color.
            /// </summary>
            private enum ColorSource
            {
                PrimaryColor,
                SecondaryColor,
                EopBackgroundColor,
                LoadingBarEmptyColor,
                LoadingBarFullColor,
                AlternativePrimaryColor,
                EopOutlineColor,
                SliderHandleBottomColor,
                SliderHandleTopColor,
                ButtonColorOutline,
                PathCompleteColor,
                LoadingBackgroundColor,
            }
            /// <summary>
            /// Every case reads this asset, so it must be assigned. Its selection is shared by all
            /// components that reference the same asset.
            /// </summary>
            [SerializeField] private FranchiseData franchiseData;
            [SerializeField] private ColorSource colorSource;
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
                // Unity's null check also covers a destroyed Image. In that case nothing is
                // recolored and no event fires.
                if (!_image)
                {
                    return;
                }

                // All twelve color sources have a case, so any serialized value leads to a
                // recolor.
                switch (colorSource)
                {
                    case ColorSource.PrimaryColor:
                        _image.color = franchiseData.GetPrimaryColor();
                        break;
                    case ColorSource.AlternativePrimaryColor:
                        _image.color = franchiseData.GetProgressBarColor();
                        break;
                    case ColorSource.SecondaryColor:
                        _image.color = franchiseData.GetSecondaryColor();
                        break;
                    case ColorSource.EopBackgroundColor:
                        _image.color = franchiseData.GetEopBackgroundColor();
                        break;
                    case ColorSource.LoadingBarEmptyColor:
                        _image.color = franchiseData.GetLoadingBarEmptyColor();
                        break;
                    case ColorSource.LoadingBarFullColor:
                        _image.color = franchiseData.GetLoadingBarFullColor();
                        break;
                    case ColorSource.EopOutlineColor:
                        _image.color = franchiseData.GetEopOutlineColor();
                        break;
                    case ColorSource.SliderHandleBottomColor:
                        _image.color = franchiseData.GetSlideHandleBottomColor();
                        break;
                    case ColorSource.SliderHandleTopColor:
                        _image.color = franchiseData.GetSliderHandleTopColor();
                        break;
                    case ColorSource.ButtonColorOutline:
                        _image.color = franchiseData.GetButtonOutlineColor();
                        break;
                    case ColorSource.PathCompleteColor:
                        _image.color = franchiseData.GetPathCompleteColor();
                        break;
                    case ColorSource.LoadingBackgroundColor:
                        _image.color = franchiseData.GetLoadingBackgroundColor();
                        break;
                }


                // Raised after the color is set, so listeners can read the new color.
                ImageChangedEvent?.Invoke();
            }

            /// <summary>
            /// Applies the franchise color again before returning it, so the result follows the
            /// franchise selected now even if it changed after Start. Each call also raises
            /// ImageChangedEvent.
            /// </summary>
            public Color GetUsedColor()
            {
                SetFranchise();
                return _image.color;
            }
        }
    }
}
