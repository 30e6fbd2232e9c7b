/*
 * Shows one product's details, fetched in sequence: header, then text, then the first image, then
 * the images beside whichever gallery image is shown. Each reply is checked against the current
 * product number, so replies for an earlier product are dropped. Two flag properties rerun a
 * shared check on every set, and only when both the description and the first image have arrived
 * are the areas filled and the loading panel hidden. Browsing from a category or favourites offers
 * favouriting and adding to My Sets, while My Sets offers build progress and instruction buttons.
 * Returning from the PDF, building-ideas or DBIX screens skips the reload.
 */
using UnityEngine;
using LEGO.ModelSDK;
using UnityEngine.UI;
using LEGO.CollectAndBuild.RDS;
using System.Collections;
using System;
using TMPro;
using LEGO.DBIX;

namespace LEGO.CollectAndBuild
{
    using ScreenManagement;

    public class ProductDetailsScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        /// <summary>
        /// FormerlySerializedAs binds values serialized under the name AssetManager to this field.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("AssetManager")]
        public AssetManager assetManager;

		public RemoteDataService remoteDataService;
        public ProductImageGallery productImageGallery;
        public TextMeshProUGUI productNameText;
        public TextMeshProUGUI productNumberText;
        public TextMeshProUGUI productDescriptionText;
        public LikeButton favouriteButton;
        public BuildButton buildButton;
        public Button addToMySetsButton;
        public GameObject registerProductResultImage;
        public TextMeshProUGUI registerProductResultText;
        public Button buildingIdeasButton;
        public Button pdfInstructionsButton;
        public GameObject progressBar;
        public GameObject buildingCompleteCheckmark;
        public Image progressImage;
        public VerticalLayoutGroup middleVerticalLayout;
        public GameObject topArea;
        public GameObject middleArea;
        public GameObject bottomArea;
        public LoadingPanel loadingPanel;
        public Button backButton;

		private ProductHeader productHeader;
        private ProductInformation productInfo;
        private string currentProductNumber;
        public ScrollRect scrollRect;
		public DBIXIntegrationManager dbixIntegration;

        private UIGestures imageGalleryUIGestures;
        
        public GameObject inputBlockerOverlay;
        private bool leftAndStartedDBIX = false; // Used to determine if we have returned from DBIX. If we have, we'll show the DBIX button.

        /// <summary>
        /// Failed image fetches are retried against this limit. The count is shared by every image
        /// index and reset only in OnEnable, so seven null replies in total, whatever their
        /// indices, use up the budget. Later failures are then accepted without a retry.
        /// </summary>
        private const int MAX_RETRIES_NUM = 7;
        private int retriesCount = 0;

        /// <summary>
        /// Compared with SystemInfo.systemMemorySize, which Unity reports in megabytes, so devices
        /// with 2048 MB or less also release theme images before building.
        /// </summary>
        private const int FORCE_ASSETS_RELEASE_SYSTEM_MEMORY_SIZE = 2048;

        /// <summary>
        /// Stops a second Back call, whether from repeated presses or from a null header arriving
        /// while the screen is already leaving. It is reset on each enable.
        /// </summary>
        private bool exitingScreen = false;

        private bool productDescriptionReceived;
        /// <summary>
        /// Write-only. Every assignment, including a reset to false, reruns
        /// CheckIfAllDetailsReceived, so the UI appears as soon as the second of the two flags
        /// turns true, in whichever order they arrive.
        /// </summary>
        private bool ProductDescriptionReceived {
            set { productDescriptionReceived = value; CheckIfAllDetailsReceived(); }
        }
        private bool primaryImageReceived;
        private bool PrimaryImageReceived {
            set { primaryImageReceived = value; CheckIfAllDetailsReceived(); }
        }

        private void Awake()
        {
            // Cached here, and again in OnEnable if missing, because OnEnable subscribes to its
            // gesture events.
            imageGalleryUIGestures = productImageGallery.GetComponent<UIGestures>();
            // Subscribed once in Awake with no matching removal, so the back button is re-enabled
            // after every show, not only the first.
            GetComponent<Screen>().OnShowComplete += HandlerOnShowComplete;
        }

        public void OnEnable()
        {
            // The back button stays disabled until two frame ends after the show completes, or is
            // enabled immediately when returning from DBIX.
            backButton.interactable = false;

            exitingScreen = false;
            retriesCount = 0;
            inputBlockerOverlay.SetActive(false);

            if (imageGalleryUIGestures == null)
            {
                imageGalleryUIGestures = productImageGallery.GetComponent<UIGestures>();
            }
            imageGalleryUIGestures.OnGestureEvent += OnGalleryGestureEvent;
            productImageGallery.OnTransitionStartedEvent += GalleryTransitionStarted;
            productImageGallery.OnNavigationButtonPressedEvent += OnGalleryNavigationButtonPressed;

            currentProductNumber = dataManager.GetCurrentProductDetail();

            if (!leftAndStartedDBIX)
            {
                // Coming back from the PDF instructions or building-ideas screens keeps the loaded
                // content and scroll position. Any other entry scrolls to the top and reloads.
                if (!stateManager.StateComingFromIs("Base Layer.PdfInstructions") && !stateManager.StateComingFromIs("Base Layer.BuildingIdeas"))
                {
                    scrollRect.verticalNormalizedPosition = 1;
                    Init();
                }
            }
            else
            {
                // After returning from DBIX only the build section is refreshed, which picks up
                // the new building progress. The flag is cleared so the next entry reloads
                // normally.
                leftAndStartedDBIX = false;
                ShowBuildSection(true);
                backButton.interactable = true;
            }
        }

        public void OnDisable()
        {
            imageGalleryUIGestures.OnGestureEvent -= OnGalleryGestureEvent;
            productImageGallery.OnTransitionStartedEvent -= GalleryTransitionStarted;
            productImageGallery.OnNavigationButtonPressedEvent -= OnGalleryNavigationButtonPressed;
        }

        private void HandlerOnShowComplete(IScreen obj)
        {
            StartCoroutine(ActivateBackButton());
        }

        private IEnumerator ActivateBackButton()
        {
            // The button is enabled after two frame ends rather than inside the completion
            // callback itself.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            backButton.interactable = true;
        }

        private void Init()
        {
            // Hides every area and resets both flags before requesting data. With both flags
            // false, the check does nothing until the replies arrive.
            ShowTopArea(false);
            ShowMiddleArea(false);
            ShowBottomArea(false);

            ProductDescriptionReceived = false;
            PrimaryImageReceived = false;

            loadingPanel.Show(true, true, true);

            productImageGallery.ClearImages();
            productNameText.text = "";
            productNumberText.text = "";
            productDescriptionText.text = "";

            // The header fetch passes true as its last argument. A null header sends the screen
            // back, while a header carrying a different product number is ignored.
            remoteDataService.GetProductHeader(currentProductNumber, (header) => 
            {
                if (header != null)
                {
                    if (currentProductNumber == header.productNumber)
                    {
                        productHeader = header;
                        productImageGallery.Init(header.productImageCount);

                        // Text data arrives with its product number, so a late reply for a
                        // previous product is ignored. On a match the text is styled and the
                        // layout is rebuilt so the scroll content fits the new text. Only then is
                        // the first image requested.
                        remoteDataService.GetProductTextData(currentProductNumber, (productNumber, data) =>
                        {
                            if (currentProductNumber == productNumber)
                            {
                                productInfo = data;
                                dataManager.SetCurrentProductInformation(productInfo);
                                
                                TMProUtils._SetTextWithStyle(productNameText, data.header.name, LocalizeAndStyle.TMProStyle.TitleLarge);
                                TMProUtils._SetTextWithStyle(productNumberText, data.header.productNumber, LocalizeAndStyle.TMProStyle.NumberLarge);
                                TMProUtils._SetTextWithStyle(productDescriptionText, data.description, LocalizeAndStyle.TMProStyle.Body);
                                
                                ForceScreenLayoutRefresh();

                                ProductDescriptionReceived = true;
                                remoteDataService.GetProductImage(currentProductNumber, 0, ProductImageReceived);
                            }
                        });
                    }
                }
                else
                {
                    OnBackButtonPressed();
                }
            }, true);
        }


        public void Update()
        {
            // Vertical scroll speed above 2 switches to the high rendering profile.
            if (Mathf.Abs(scrollRect.velocity.y) > 2)
            {
                OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
            }
        }

        public void OnBackButtonPressed()
        {
            if (exitingScreen)
                return;

            exitingScreen = true;
            stateManager.Back();
        }

        private void CheckIfAllDetailsReceived()
        {
            // Runs on each flag set. When both flags are true, the text and first image are in, so
            // button visibility is set and the top and middle areas replace the loading panel. The
            // bottom area is decided inside UpdateUIElements.
            if (productDescriptionReceived && primaryImageReceived)
            {
                UpdateUIElements();
                ShowTopArea(true);
                ShowMiddleArea(true);
                loadingPanel.Show(false, true, false);
            }
        }

        private void UpdateUIElements()
        {
            DataManager.ProductDetailSetter detailSetter = dataManager.GetLastProductDetailSetter();
            // The layout depends on which screen selected the product. Setters other than these
            // three leave the buttons and the bottom area as they were.
            if (detailSetter == DataManager.ProductDetailSetter.CATEGORY || detailSetter == DataManager.ProductDetailSetter.FAVOURITES)
            {
                ShowFavouriteButton(true);
                ShowBuildSection(false);
                ShowAddToMySetsSection(true);
                ShowBottomArea(false);
            }
            else if (detailSetter == DataManager.ProductDetailSetter.MY_SETS)
            {
                ShowFavouriteButton(false);
                // From My Sets, the build button shows only if digital building instructions
                // exist. The bottom area shows only if there is at least one inspirational build
                // or PDF instruction set.
                ShowBuildSection(productHeader.digitalBuildingInstructionAvailable);
                ShowAddToMySetsSection(false);
                if (productHeader.inspirationalBuildsCount > 0 || productHeader.buildingInstructionsCount > 0)
                {
                    ShowBottomArea(true);
                }
                else
                {
                    ShowBottomArea(false);
                }
            }
        }

        /// <summary>
        /// Disabling the ContentSizeFitter, sizing vertically and forcing an immediate rebuild
        /// before re-enabling it makes the scroll content take the new text height within this
        /// frame rather than at the next layout pass.
        /// </summary>
        private void ForceScreenLayoutRefresh()
        {
            var contentSizeFitter = scrollRect.content.gameObject.GetComponent<ContentSizeFitter>();
            contentSizeFitter.enabled = false;
            contentSizeFitter.SetLayoutVertical();
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentSizeFitter.transform as RectTransform);
            contentSizeFitter.enabled = true;
        }


        private void OnGalleryGestureEvent(UIGestures.GestureType gestureType)
        {
            if (gestureType == UIGestures.GestureType.SwipeLeft || gestureType == UIGestures.GestureType.SwipeRight)
            {
                IntegrationHubTracking.Instance.TrackCustomImageNavigationSwipe();
            }
        }

        private void OnGalleryNavigationButtonPressed()
        {
            IntegrationHubTracking.Instance.TrackCustomImageNavigationButton();
        }

        /// <summary>
        /// Each gallery transition preloads the images on either side of the one being moved to.
        /// </summary>
        private void GalleryTransitionStarted(int nextImageIndex, int maxImagesCount)
        {
            GetAdjacentImages(nextImageIndex);
        }

        private void ProductImageReceived(String productNumber, int index, Sprite image)
        {
            if (currentProductNumber != productNumber)
                return;

            // Nothing is added when there is no header or the product has no images.
            if (productHeader == null || (productHeader != null && productHeader.productImageCount == 0))
                return;

            // For a null image, the same index is retried while the shared budget lasts. Once the
            // budget is spent, null is handed to the gallery, and index 0 still counts as received
            // so the loading panel can close.
            if (image == null)
            {
                if (retriesCount < MAX_RETRIES_NUM)
                {
                    retriesCount++;
                    remoteDataService.GetProductImage(productNumber, index, ProductImageReceived);
                }
                else
                {
                    productImageGallery.AddProductImage(index, image);
                    if (index == 0)
                    {
                        PrimaryImageReceived = true;
                    }
                }
            }
            else
            {
                productImageGallery.AddProductImage(index, image);

                // Only index 0 gates the reveal of the screen.
                if (index == 0)
                {
                    PrimaryImageReceived = true;
                    // Start preloading adjacent images
                    GetAdjacentImages(0);
                }
            }
        }


        /// <summary>
        /// Requests the neighbours on both sides, with wraparound, once MakeSureProductDataAreValid
        /// calls back. For example, with 5 images, index 0 requests 1 and 4, and index 4 requests 0
        /// and 3. With 2 images both neighbours are the same image, so it is requested twice; with
        /// fewer than 2 nothing is requested. Each reply goes through ProductImageReceived, so it
        /// is filtered and retried like the first image.
        /// </summary>
        private void GetAdjacentImages(int index)
        {
            if (productHeader.productImageCount < 2)
                return;

            remoteDataService.MakeSureProductDataAreValid(currentProductNumber, refreshed => {
                // Quickly grab the next images
                int nextImageIndex = index + 1;
                if (nextImageIndex >= productHeader.productImageCount)
                {
                    nextImageIndex = 0;
                }
                remoteDataService.GetProductImage(currentProductNumber, nextImageIndex, ProductImageReceived);

                // Quickly grab the previous images
                int previousImageIndex = index - 1;
                if (previousImageIndex < 0)
                {
                    previousImageIndex = productHeader.productImageCount - 1;
                }
                remoteDataService.GetProductImage(currentProductNumber, previousImageIndex, ProductImageReceived);
            });
        }


        public void ToggleFavourite()
        {
            // Sends the opposite of the button's current state. ShowFavouriteButton sets that
            // state from the data manager, so a tap flips the stored favourite.
            dataManager.FavouriteProduct(currentProductNumber, !favouriteButton.active);
        }

        private void ShowFavouriteButton(bool show)
        {
            favouriteButton.gameObject.SetActive(show);
            if (show)
            {
                favouriteButton.Activate(dataManager.IsFavouriteProduct(currentProductNumber));
            }
        }

        private void ShowTopArea(bool show)
        {
            topArea.SetActive(show);
        }

        private void ShowMiddleArea(bool show)
        {
            middleArea.SetActive(show);
        }

        /// <summary>
        /// The bottom padding of the middle layout is 100 when the bottom area is visible and 200
        /// when it is hidden. Showing the area also shows each of its buttons only when the
        /// header's matching count is above 0.
        /// </summary>
        private void ShowBottomArea(bool show)
        {
            bottomArea.SetActive(show);
            if (show)
            {
                ShowBuildingIdeasButton(productHeader.inspirationalBuildsCount > 0);
                ShowPDFBuildingInstructionsButton(productHeader.buildingInstructionsCount > 0);
                middleVerticalLayout.padding = new RectOffset(
                    middleVerticalLayout.padding.left,
                    middleVerticalLayout.padding.right,
                    middleVerticalLayout.padding.top,
                    100);
            }
            else
            {
                middleVerticalLayout.padding = new RectOffset(
                    middleVerticalLayout.padding.left,
                    middleVerticalLayout.padding.right,
                    middleVerticalLayout.padding.top,
                    200);
            }
        }

        private void ShowBuildSection(bool show)
        {
            buildButton.Show(show);
            if (show)
            {
                // Progress below 0.999 counts as unfinished: 0.85 shows an 85% filled bar, while
                // 0.9995 shows the checkmark instead. The build button gets the raw value either
                // way.
                var progress = dbixIntegration.GetBuildingProgress(currentProductNumber);

                if (progress < 0.999f)
                {
                    ShowBuildProgress(true);
                    ShowBuildCompleteCheckmark(false);
                    SetProgress(progress);
                }
                else
                {
                    ShowBuildProgress(false);
                    ShowBuildCompleteCheckmark(true);
                }
                buildButton.UpdateButtonForProgress(progress);
            }
            else
            {
                ShowBuildProgress(false);
                ShowBuildCompleteCheckmark(false);
            }
        }

        private void ShowAddToMySetsSection(bool show)
        {
            if (show)
            {
                if (dataManager.IsRegisteredProduct(currentProductNumber))
                {
                    ShowAddToMySetsButton(false);
                    ShowRegisterProductResult(true);
                }
                else
                {
                    ShowAddToMySetsButton(true);
                    ShowRegisterProductResult(false);
                }
            }
            else
            {
                ShowAddToMySetsButton(false);
                ShowRegisterProductResult(false);
            }
        }


        private void ShowAddToMySetsButton(bool show)
        {
            addToMySetsButton.gameObject.SetActive(show);
        }

        private void ShowRegisterProductResult(bool show)
        {
            registerProductResultImage.SetActive(show);
            registerProductResultText.gameObject.SetActive(show);
        }


        private void ShowBuildProgress(bool show)
        {
            progressBar.gameObject.SetActive(show);
        }

        private void SetProgress(float progress)
        {
            // Clamping keeps the fill between 0 and 1 whatever progress value arrives.
            progressImage.fillAmount = Mathf.Clamp01(progress);
        }

        private void ShowBuildCompleteCheckmark(bool show)
        {
            buildingCompleteCheckmark.SetActive(show);
        }

        /// <summary>
        /// On devices at or below 2048 MB, theme images are released first. Then this product's
        /// images are freed, input is blocked, and the DBIX flag is set so the next OnEnable only
        /// refreshes the build section instead of reloading.
        /// </summary>
        public void BuildProduct()
        {
            // Free up some ram space if this is an older device
            if (SystemInfo.systemMemorySize <= FORCE_ASSETS_RELEASE_SYSTEM_MEMORY_SIZE)
            {
                remoteDataService.GetThemeManager().ReleaseImages();
            }
            remoteDataService.FreeAllProductImages(currentProductNumber);
            inputBlockerOverlay.SetActive(true);

            Debug.Log("Start DBIX for id: " + currentProductNumber);
            leftAndStartedDBIX = true;

            dbixIntegration.StartDBIX(currentProductNumber, productHeader.themeID, null, null, false);
        }

        private void ShowBuildingIdeasButton(bool show)
        {
            buildingIdeasButton.gameObject.SetActive(show);
        }

        private void ShowPDFBuildingInstructionsButton(bool show)
        {
            pdfInstructionsButton.gameObject.SetActive(show);
        }

        private void EnableBuildingIdeasButton(bool enable)
        {
            buildingIdeasButton.interactable = enable;
        }

        private void EnablePDFBuildingInstructionsButton(bool enable)
        {
            pdfInstructionsButton.interactable = enable;
        }

        /// <summary>
        /// The input blocker stays active until the next OnEnable hides it, which happens when this
        /// screen is shown again.
        /// </summary>
        public void OnPdfInstructionsButtonPressed()
        {
            inputBlockerOverlay.SetActive(true);
            stateManager.GoToPdfInstructions();
            IntegrationHubTracking.Instance.TrackStatePdfInstructions(currentProductNumber);
        }

        public void OnBuildingIdeasButtonPressed()
        {
            inputBlockerOverlay.SetActive(true);
            stateManager.GoToBuildingIdeas();
            IntegrationHubTracking.Instance.TrackStateBuildingIdeas(currentProductNumber, 1);
        }
        
        /// <summary>
        /// Registers the product and updates the buttons directly, without waiting for a reload,
        /// then tracks the new total of registered items.
        /// </summary>
        public void OnAddToMySetsButtonPressed()
        {
            dataManager.RegisterProduct(currentProductNumber, true);
            dataManager.IncreaseRecentlyAddedProductCounter();
            ShowRegisterProductResult(true);
            ShowAddToMySetsButton(false);
            IntegrationHubTracking.Instance.TrackCustomAddProduct(currentProductNumber, dataManager.GetRegisteredItemsCount());
        }
    }
}
