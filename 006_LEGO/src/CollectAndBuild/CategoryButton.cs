/*
 * Drives one product tile on a shelf. It shows the product's name, number and image, and passes
 * clicks on as a selection with id and product header only after the image has loaded. A long
 * press opens a remove panel, and a static field remembers which tile has its panel open so that
 * opening another closes the earlier one. Confirming removal raises OnSetRemoved with the tile's
 * id, fades the tile out, deactivates it and closes its parent shelf. Favourite toggles are
 * forwarded with the id through OnToggleFavourite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LEGO.CollectAndBuild.RDS;
using TMPro;
using static LEGO.CollectAndBuild.LocalizeAndStyle;
using System;
using DG.Tweening;

namespace LEGO.CollectAndBuild
{
    public class CategoryButton : ButtonProductHeader
    {
        /// <summary>
        /// Image control for this button.
        /// </summary>
        public Image image;

        /// <summary>
        /// Charactersheet name text field.
        /// </summary>
        public TextMeshProUGUI productNameTextfield;

        /// <summary>
        /// Charactersheet number text field.
        /// </summary>
        public TextMeshProUGUI productNumberTextfield;

        /// <summary>
        /// reference to gameobject that is active when it is this categorybutton
        /// </summary>
        public GameObject ActiveGameObject;

        /// <summary>
        /// reference to gameobject that is active when it is not this categorybutton
        /// </summary>
        public GameObject InactiveGameObject;

        /// <summary>
        /// Marks whether this button is enabled false/true.
        /// </summary>
        public bool active;

        /// <summary>
        /// Flag indicating if the favourite button has created content of this button (image, title, etc)
        /// </summary>
        bool hasContentLoaded = false;

        /// <summary>
        /// Marks weather a request for the image is in progress.
        /// </summary>
        public bool contentRequestInProgress = false;

        /// <summary>
        /// Total times of requests.
        /// </summary>
        public int contentLoadTryCount = 0;

        /// <summary>
        /// Marks the set as a favourite (has a place on the wall) through a user action.
        /// </summary>
        public FavouriteToggle favouriteToggle;
        /// <summary>
        /// When the tile has no UIGestures, no long press is received and the remove panel is not
        /// opened by gesture.
        /// </summary>
        UIGestures uiGestures;
        public GameObject removePanel;

        public LoadingPanel loadingPanel;
        public GameObject productNotAvailablePanel;
        public TextMeshProUGUI productNotAvailableText;

        /// <summary>
        /// Found in Awake by searching this object and its parents; Close and DestroyButton act on
        /// it.
        /// </summary>
        private Shelf parentShelf;

        public TMProStyle nameStyle;
        public TMProStyle productNumberStyle;
        public TMProStyle productNotAvailableTextStyle;

        public event Action<string, bool> OnToggleFavourite;
        public event Action<string> OnSetRemoved;

        /// <summary>
        /// Shared by all tiles: the tile whose remove panel was opened last, or null. It is cleared
        /// when that tile closes its panel, confirms removal or is destroyed.
        /// </summary>
        private static CategoryButton homeScreenSelectedItemToRemove;
        public GameObject DbixIndicator;

        public new void Awake()
        {
            hasContentLoaded = false;
            contentRequestInProgress = false;
            uiGestures = GetComponent<UIGestures>();
            parentShelf = GetComponentInParent<Shelf>();
            // Sound stays off until SetSprite loads an image.
            EnableSound(false);
        }

        private void OnEnable()
        {
            // Every enable starts with the remove panel hidden without animation.
            ShowRemovePanel(false, false);
            if (uiGestures != null)
            {
                uiGestures.OnGestureEvent += OnGestureEvent;
            }
        }

        private void OnDisable()
        {
            if (uiGestures != null)
            {
                uiGestures.OnGestureEvent -= OnGestureEvent;
            }
        }

        public void OnDestroy()
        {
            if (homeScreenSelectedItemToRemove == this)
                homeScreenSelectedItemToRemove = null;
        }

        void OnGestureEvent(UIGestures.GestureType gestureType)
        {
            switch (gestureType)
            {
                case UIGestures.GestureType.LongPress:
                    ShowRemovePanel(true, true);
                    // A tile already recorded as having its panel open is told to close it, and
                    // this tile becomes the recorded one.
                    if (homeScreenSelectedItemToRemove != null)
                    {
                        homeScreenSelectedItemToRemove.OnCloseRemovePanelButtonPressed();
                    }
                    homeScreenSelectedItemToRemove = this;
                    break;
            }
        }

        /// <summary>
        /// Trigger a show loading panel.
        /// </summary>
        public void ShowLoadingPanel(bool show, bool delayed = false)
        {
            if (loadingPanel)
            {
                // This overload always animates.
                loadingPanel.Show(show, true, delayed);
            }
        }

        public void ShowLoadingPanel(bool show, bool animated, bool delayed = false)
        {
            if (loadingPanel)
            {
                loadingPanel.Show(show, animated, delayed);
            }
        }

        /// <summary>
        /// Show the set not available panel.
        /// </summary>
        public void ShowProductNotAvailablePanel(bool show)
        {
            if(productNotAvailablePanel)
            {
                if(show == true)
                {
                    // Showing the panel marks content as not loaded, which blocks clicks through
                    // FireOnClick until a new sprite is set.
                    hasContentLoaded = false;
                }

                productNotAvailablePanel.SetActive(show);

                // Parse the not available text.
                if (productNotAvailableText)
                {
                    // The text is restyled on every call, whether the panel is being shown or
                    // hidden.
                    TMProUtils._SetTextWithStyle(productNotAvailableText, LEGO.Core.Localization.LocalizationManager.Instance.GetText("Product/SomethingWentWrong"), productNotAvailableTextStyle);
                }
            }
        }

        void ShowRemovePanel(bool show, bool animated, bool enableButton = true)
        {
            if (removePanel)
            {
                var canvasGroup = removePanel.GetComponent<CanvasGroup>();
                Button toggleButton = GetComponent<Button>();

                // Enable the panel
                if (show == true)
                {
                    // Disabling this component runs OnDisable, which unsubscribes the gesture
                    // handler while the panel is open; the Button is disabled as well.
                    this.enabled = false;

                    if (toggleButton != null)
                    {
                        toggleButton.enabled = false;
                    }

                    removePanel.SetActive(show);

                    if (animated == false)
                    {
                        canvasGroup.alpha = 1.0f;
                    }
                    else
                    {
                        canvasGroup.alpha = 0.0f;
                        // The panel fades from transparent to opaque over 0.25 seconds, and the
                        // high rendering profile is requested as the tween starts.
                        canvasGroup.DOFade(1.0f, 0.25f).Play();
                        OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
                    }
                }
                else
                {
                    // With enableButton false, the component and the Button stay disabled, as
                    // OnRemoveSetButtonPressed does for a tile being removed.
                    if (enableButton)
                    {
                        // Re-enabling runs OnEnable, which subscribes the gesture handler again.
                        this.enabled = true;
                    }

                    if (toggleButton != null && enableButton)
                    {
                        toggleButton.enabled = true;
                    }

                    if (animated == false)
                    {
                        canvasGroup.alpha = 0.0f;
                        removePanel.SetActive(false);
                    }
                    else
                    {
                        // The panel is deactivated only after the fade-out completes.
                        canvasGroup.DOFade(0.0f, 0.25f).OnComplete(() => {
                            removePanel.SetActive(false);
                        }).Play();

                        OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
                    }
                }
            }
        }

        public void OnCloseRemovePanelButtonPressed()
        {
            ShowRemovePanel(false, true);

            if (homeScreenSelectedItemToRemove == this)
                homeScreenSelectedItemToRemove = null;
        }

        public void OnRemoveSetButtonPressed()
        {
            ShowRemovePanel(false, true, false);

            // Removal goes ahead only for the tile recorded as having its panel open; otherwise
            // only the panel is hidden.
            if (homeScreenSelectedItemToRemove == this)
            {
                homeScreenSelectedItemToRemove = null;

                // The 0.25 second delay equals the panel's fade-out time, so the tile fades after
                // the panel has gone; then the tile is deactivated and its shelf is closed.
                GetComponent<CanvasGroup>().DOFade(0.0f, 0.25f).SetDelay(0.25f).OnComplete(() =>
                {
                    this.gameObject.SetActive(false);
                    this.parentShelf.Close();
                }).Play();

                Debug.Log("RemoveSet: " + this.id);
                // OnSetRemoved fires at once, before the tile's fade has finished.
                if(OnSetRemoved != null)
                    OnSetRemoved(this.id);
            }
        }


        public void DestroyButton()
        {
            // Destroys the shelf's whole GameObject, which takes this tile with it.
            Destroy(parentShelf.gameObject);
        }

        public bool HasContentLoaded
        {
            get { return hasContentLoaded; }
        }

        /// <summary>
        /// Trigger the activation of this button.
        /// </summary>
        public void Activate(bool active)
        {
            // ActiveGameObject and InactiveGameObject are set to opposite states, and a missing
            // one is skipped.
            this.active = active;

            // Is this image enabled and active?
            if (ActiveGameObject != null)
            {
                ActiveGameObject.SetActive(active);
            }

            // Is the inactive image enabled and active?
            if (InactiveGameObject != null)
            {
                InactiveGameObject.SetActive(!active);
            }
        }

        public void ToggleFavourite(bool active)
        {
            if(OnToggleFavourite != null)
            {
                // Forwards the toggle state with this tile's id; nothing happens when there are no
                // subscribers.
                OnToggleFavourite(this.id, active);
            }
        }

        /// <summary>
        /// Set the size and sprite for this image.
        /// </summary>
        public void SetSprite(Sprite sprite)
        {
            // A null sprite clears the image and marks content as not loaded, which blocks clicks.
            if (sprite == null)
            {
                this.image.sprite = null;
                this.hasContentLoaded = false;
                return;
            }

            if (image != null)
            {
                // Reset the size.
                AspectRatioFitter fitter = image.GetComponent<AspectRatioFitter>();

                // Without an AspectRatioFitter the sprite is not assigned and content stays not
                // loaded.
                if (fitter != null)
                {
                    // The aspect ratio is width over height, so a 400 by 300 sprite gives about
                    // 1.33.
                    fitter.aspectRatio = sprite.rect.width / sprite.rect.height;

                    // Assign the sprite.
                    image.sprite = sprite;
                    // The image starts fully transparent and fades in over 0.5 seconds.
                    image.color = new Color32(255, 255, 255, 0);
                    image.DOFade(1, 0.5f).Play();
                    OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);

                    // From here FireOnClick passes clicks on, and the sound player is enabled.
                    hasContentLoaded = true;
                    EnableSound(true);
                }
            }
        }

        void EnableSound(bool on)
        {
            GetComponent<SoundPlayer>().enabled = on;
        }

        protected override void FireOnClick()
        {
            // Clicks before the image has loaded are dropped; after that the base class raises
            // OnSelect with the id and product header.
            if (hasContentLoaded == true)
                base.FireOnClick();
        }

        /// <summary>
        /// Set the favourite active.
        /// </summary>
        public void ActivateFavourite(bool active)
        {
            favouriteToggle.Activate(active, true);
        }

        public void SetName(string value)
        {
            TMProUtils._SetTextWithStyle(productNameTextfield, value, nameStyle);
        }

        public void SetProductNumber(string value)
        {
            TMProUtils._SetTextWithStyle(productNumberTextfield, value, productNumberStyle);
        }

        public void SetDbixIndicator(bool on)
        {
            if (DbixIndicator == null) return;

            DbixIndicator.SetActive(on);
            if (on)
            {
                // From() makes the fade run from transparent up to the image's current alpha over
                // 0.5 seconds.
                DbixIndicator.GetComponent<Image>().DOFade(0, 0.5f).From().Play();
            }
        }

        public void EnableFavouriteButton(bool b)
        {
            favouriteToggle.Enable(b);
        }

        public void SetProductHeader(ProductHeader productHeader)
        {
            // Stored in the field that ButtonProductHeader sends with OnSelect.
            this.productHeader = productHeader;
        }
    }
}
