using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using LEGO.CollectAndBuild.RDS;
using LEGO.CollectAndBuild.RDS.AssetCache;

namespace LEGO.CollectAndBuild
{
    //*********************************************************************************************************************************
    public class CategoryScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        public RemoteDataService remoteDataService;

        // Shelves
        int productsPerShelf = 2;  // The number of products to create per shelf

        // Prefabs and references
        public Shelf shelfPrefab;
        public Transform shelfHolder;

        // Products
        public CategoryButton categoryButtonPrefab;

        // theme specific elements
        public CustomBackground customBackground;
        public Image regularBackground;
        public ScrollRect scrollRect;
        public Image themeLogo;
        public LoadingPanel loadingPanel;

        public Sprite defaultLogo;

        public List<Sprite> sprites;


        readonly int MAX_CONCURRENT_DATA_REQUESTS = 4;     // Number of hi-res pictures to download at the same time
        readonly float IMAGES_LOAD_MAX_SCROLL_SPEED = 3000f; // Do not load any hi-res pictures when scrolling faster than this speed

        readonly float WRITE_STORAGE_MAX_SCROLL_SPEED = 5f; // Do not write to storage when scrolling faster than this speed, only if static cache is null

        private VisibilityArea unloadImagesArea = new VisibilityArea();
        private int removeImagesVirtualScreenSizeMultiplier = 3;
        private VisibilityArea preloadImagesArea = new VisibilityArea();
        private int preloadImagesVirtualScreenSizeMultiplier = 2;

        public List<Shelf> shelves;
        Shelf shelf;

        List<CategoryButton> categoryButtons;

        //*************************
        //* Images pre-fetch/unload
        //*************************
        private int dataRequestsStartedCount;
        public bool removeOutOfViewImages;


        private void Awake()
        {
            shelves = new List<Shelf>();
        }

        private void OnEnable()
        {
            // Product images still held for the current product detail are freed when this screen
            // is entered.
            remoteDataService.FreeAllProductImages(dataManager.GetCurrentProductDetail());

            // NOTE: Screen can be disabled any time, so reset product list received flag
            productListRetryCount = 0;
            RemoveProducts(); // Remove any products that are already there
            loadingPanel.Show(true, true);

            productListReceived = false;

            exitingScreen = false;

            CheckResetScrollPosition();

            SetupVisibilityAreas(); // Setup visibility rects

            themeLogo.sprite = null;
            themeLogo.enabled = false;

            StartCoroutine(SetupScreen());

            goingToProductDetails = false;
        }

        private void OnDisable()
        {
            RemoveProducts();
            AssetCacher.EnableWriteToStorage(true);
        }

        private System.Collections.IEnumerator SetupScreen()
        {
            while (remoteDataService.IsSettingUpThemesAndProducts())
            {
                // Waits until themes and products are set up so GetTheme and GetThemeProducts read
                // finished data.
                yield return new WaitForEndOfFrame();
            }

            ThemeInfo currentTheme = remoteDataService.GetTheme(dataManager.CurrentThemeId);
            if (currentTheme != null)
            {
                SetBackground(currentTheme.background);
            }

            requestingThemeProducts = true;
            remoteDataService.GetThemeProducts(dataManager.CurrentThemeId, ProductsListReceived);
            remoteDataService.GetThemeLogo(dataManager.CurrentThemeId, OnCurrentThemeLogoAvailable);
        }

        void OnCurrentThemeLogoAvailable(string themeID, Sprite sprite)
        {
            // Replies for a theme other than the current one are stale and ignored.
            if (themeID != dataManager.CurrentThemeId) return;

            if (sprite != null)
            {
                themeLogo.sprite = sprite;
                themeLogo.GetComponent<AspectRatioFitter>().aspectRatio = sprite.rect.width / sprite.rect.height;
                themeLogo.enabled = true;
            }
            else
            {
                themeLogo.sprite = defaultLogo;
                themeLogo.GetComponent<AspectRatioFitter>().aspectRatio = defaultLogo.rect.width / defaultLogo.rect.height;
                themeLogo.enabled = true;
            }
        }

        int productListRetryCount;
        readonly int productListRetryCountMax = 2;
        /// <summary>
        /// Null or empty lists are requested again; productListRetryCountMax is 2, so one refetch
        /// happens before an empty theme is accepted.
        /// </summary>
        void ProductsListReceived(string themeID, List<string> productsList)
        {
            requestingThemeProducts = false;

            // Stale or duplicate replies end here; requestingThemeProducts was already cleared
            // above.
            if (themeID != dataManager.CurrentThemeId) return;

            if (productListReceived)
            {
                // Product list has been already filled, return
                return;
            }

            bool fetchProductsCorrectly = false;
            if (productsList == null)
            {
                // Sometimes if no internet connection is available, productsList will be null
                fetchProductsCorrectly = true;
            }
            else if (productsList.Count == 0)
            {
                // Empty 
                fetchProductsCorrectly = true;
            }

            if (fetchProductsCorrectly)
            {
                productListRetryCount++;
                if (productListRetryCount < productListRetryCountMax)
                {
                    // If productsList is null or empty, refetch the product list
                    requestingThemeProducts = true;
                    remoteDataService.GetThemeProducts(dataManager.CurrentThemeId, ProductsListReceived);
                    return;
                }
                else
                {
                    // This could be the case where a theme really has 0 products, to prevent endless refetch we accept it after retryCount
                    loadingPanel.Show(false);
                    productListReceived = true;
                    return;
                }
            }

            ProductManager productManager = remoteDataService.GetProductManager();
            AssetCacher assetCacher = remoteDataService.GetAssetCacher();
            // Products are shown right away if every thumbnail is cached or every product has a
            // valid thumbnail URL; a product missing from the manager fails both checks.
            bool productsFullyCached = true;
            bool hasUrl = true;
            foreach (var productNumber in productsList)
            {
                var productData = productManager.GetProduct(productNumber);
                if (productData == null)
                {
                    productsFullyCached = false;
                    hasUrl = false;
                    continue;
                }
                if (!assetCacher.IsInCache(productData.info.header.thumbnailUrl))
                {
                    productsFullyCached = false;
                }
                if (!productData.info.header.ThumbUrlIsValid())
                {
                    hasUrl = false;
                }
            }
            if (productsFullyCached)
            {
                ProductListFetchComplete(themeID, productsList);
                return;
            }

            if (hasUrl)
            {
                ProductListFetchComplete(themeID, productsList);
                return;
            }

            // The product list has been retrieved from the RDS (local cache), but no thumbnail images of the products are in the cache
            // We need to fetch the product list again
            // But first remove all products from the ProductList
            productListRetryCount++;
            if (productListRetryCount >= productListRetryCountMax)
            {
                // Stop refetching after retryCount and show the list as it is
                ProductListFetchComplete(themeID, productsList);
                return;
            }
            remoteDataService.GetTheme(themeID).ClearProducts();
            requestingThemeProducts = true;
            remoteDataService.GetThemeProducts(dataManager.CurrentThemeId, ProductsListReceived);
        }

        void ProductListFetchComplete(string themeID, List<string> productsList)
        {
            loadingPanel.Show(false);
            AddProducts(productsList);
            productListReceived = true;
            // The list is shown from local data first, then refreshed from the server.
            remoteDataService.UpdateThemeProductsFromServer(themeID);
        }

        void Update()
        {
            // No visibility checks before products exist, which also skips the storage-write
            // toggling.
            if (!productListReceived) return;

            CheckForVisibleItems();
            if (Mathf.Abs(scrollRect.velocity.y) > 2.0f) OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
        }

        void CheckForVisibleItems()
        {
            float desiredVelocity = System.Math.Abs(scrollRect.velocity.y);

            // Write to disk instantly only if we are not scrolling
            // This ensures we are writing I/O operations when we are having a break in scrolling (and pictures fetched during this time when a list in in full view
            // We still read from disk even when scrolling
            AssetCacher.EnableWriteToStorage(desiredVelocity < WRITE_STORAGE_MAX_SCROLL_SPEED);

            // Only check for images to load/unload if not scrolling too fast
            if (desiredVelocity > IMAGES_LOAD_MAX_SCROLL_SPEED) return;

            // Reached only after a real product list; accepting an empty theme leaves this null.
            if (categoryButtons == null) return;

            //*************************
            //* Images pre-fetch/unload
            //*************************

            foreach (CategoryButton categoryButton in categoryButtons)
            {
                if (categoryButton == null) continue;
                if (categoryButton.image == null) continue;

                // Buttons with a thumbnail request in flight are skipped so it is neither
                // requested twice nor unloaded early.
                if (categoryButton.contentRequestInProgress) continue;

                if (categoryButton.HasContentLoaded)
                {
                    // Scroll velocity is not too high --> check if current image is still visible --> if not, unload
                    if (removeOutOfViewImages && !unloadImagesArea.ObjectInside(categoryButton.image.GetComponent<RectTransform>()))
                        DeleteProductImage(categoryButton);
                }
                else
                {
                    // No image loaded yet, scroll velocity is not too high --> check if product is visible
                    if (preloadImagesArea.ObjectInside(categoryButton.image.GetComponent<RectTransform>()))
                        LoadProduct(categoryButton);
                }
            }

        }

        private void SetupVisibilityAreas()
        {
            // Setup visibility rects
            RectTransform scrollRectTransform = scrollRect.GetComponent<RectTransform>();
            // Areas are set up only once per component and reused on later enables.
            if (!preloadImagesArea.Initialized)
                preloadImagesArea.Setup("Internal_PreloadImagesArea", scrollRectTransform, 1f, preloadImagesVirtualScreenSizeMultiplier);
            if (!unloadImagesArea.Initialized)
                unloadImagesArea.Setup("Internal_DeleteImagesArea", scrollRectTransform, 1f, removeImagesVirtualScreenSizeMultiplier);

        }


        //*************************
        //* Misc
        //*************************

        private void CheckResetScrollPosition()
        {
            // Only reset the scroll position (up) if we are coming from the catalog, so that the topmost entry is visible

            if (stateManager.StateComingFromIs("Base Layer.Catalog")) scrollRect.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Goes backwards because Shelf.Destroy may change the list; a fresh list is assigned
        /// afterwards.
        /// </summary>
        private void RemoveProducts()
        {
            for (int i = shelves.Count - 1; i >= 0; i--)
            {
                shelves[i].Destroy();
            }
            shelves = new List<Shelf>();
        }

        private void AddProducts(List<string> productNumbers)
        {
            RemoveProducts();

            shelf = CreateShelf();
            // ProductButtonList
            categoryButtons = new List<CategoryButton>();

            // Create the buttons
            CreatePlaceholders(productNumbers);
        }

        void OnSelect(string id, ProductHeader productHeader)
        {
            // Guards against a second tap starting another transition; cleared in OnEnable.
            if (goingToProductDetails) return;
            goingToProductDetails = true;

            dataManager.SetCurrentProductDetail(id, DataManager.ProductDetailSetter.CATEGORY, productHeader);
            stateManager.GoToProductDetails();
            IntegrationHubTracking.Instance.TrackStateCatalogProduct(id);
        }

        void OnToggleFavourite(string id, bool favourite)
        {
            dataManager.FavouriteProduct(id, favourite);
        }

        public void BackButtonPressed()
        {
            // Only one back navigation per screen visit.
            if (exitingScreen) return;
            exitingScreen = true;

            stateManager.Back();
        }

        //*************************
        //* Shelves and Products
        //*************************

        void CreatePlaceholders(List<string> productNumbers)
        {
            // Go through the products and instantiate buttons for each one

            int productNumbersCount = productNumbers.Count;

            for (int j = 0; j < productNumbersCount; j++)
            {
                // Is the shelf full?  Create a new shelf then.
                if (shelf == null || !shelf.CanHoldMoreElements(productsPerShelf))
                {
                    shelf = CreateShelf();
                }
                // Create the button and place in list
                CategoryButton categoryButton = shelf.CreateThemeButton(productNumbers[j], categoryButtonPrefab);
                categoryButton.OnSelect += OnSelect;
                categoryButton.OnToggleFavourite += OnToggleFavourite;
                // Already enable - the fav button is not interactable until delayed
                categoryButton.EnableFavouriteButton(false);

                if (dataManager.IsFavouriteProduct(productNumbers[j]))
                {
                    categoryButton.ActivateFavourite(true);
                }

                categoryButtons.Add(categoryButton);

                // The proper sprite will be set asynchronously once it is downloaded
            }
        }

        void StartShowUpAnimation(CategoryButton categoryButton, bool on)
        {
            float animStrength = 2.0f; // Rotation angle

            if (on)
            {
                categoryButton.gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);
                categoryButton.gameObject.transform.Rotate(0, 0, -animStrength);
                categoryButton.gameObject.transform.DORotate(new Vector3(0, 0, animStrength), 0.5f, RotateMode.Fast).SetEase(Ease.InOutBounce).SetLoops(-1, LoopType.Yoyo).Play();
            }
            else
            {
                categoryButton.gameObject.transform.DOKill(); // no loop allowed here
                categoryButton.gameObject.transform.DORotate(new Vector3(0, 0, 0), 0.3f, RotateMode.Fast).SetEase(Ease.InOutBounce).Play();
            }
        }

        void LoadProduct(CategoryButton categoryButton)
        {
            // Limits concurrent requests to MAX_CONCURRENT_DATA_REQUESTS. The counter is
            // decremented again before the async call, so it only stays raised when a button was
            // already loaded or loading.
            if (dataRequestsStartedCount >= MAX_CONCURRENT_DATA_REQUESTS) return;

            dataRequestsStartedCount++;

            if (!categoryButton.HasContentLoaded && !categoryButton.contentRequestInProgress)
            {
                // Marked in progress before the active check, so a button that returns early here
                // stays marked.
                categoryButton.contentRequestInProgress = true;
                categoryButton.ShowLoadingPanel(true, false);

                dataRequestsStartedCount--;

                if (!gameObject.activeInHierarchy) return;

                remoteDataService.GetProductThumbnail(categoryButton.id, (string id, Sprite image, ProductData product) =>
                {
                    categoryButton.contentRequestInProgress = false;
                    // The sprite is set even when null; HasContentLoaded then decides whether the
                    // favourite button is unlocked and the loading panel hidden.
                    categoryButton.SetSprite(image);
                    if (product != null) categoryButton.SetDbixIndicator(product.info.header.digitalBuildingInstructionAvailable);

                    if (categoryButton.HasContentLoaded)
                    {
                        categoryButton.EnableFavouriteButton(true);
                        categoryButton.ShowLoadingPanel(false);
                    }

                    // Set extra button data to make it easier to send to detail page later
                    if (product != null)
                    {
                        ProductHeader productHeader = product.info.header;
                        categoryButton.SetName(productHeader.name);
                        categoryButton.SetProductNumber(productHeader.productNumber);
                        categoryButton.SetProductHeader(productHeader);
                    }
                    else
                    {
                        Debug.Log("Product not found: " + id);
                    }
                });
            }
        }

        void DeleteProductImage(CategoryButton categoryButton)
        {
            // Images are freed by the product number text shown on the button, which is set only
            // once the product header arrived.
            if (!categoryButton.HasContentLoaded) return;

            Debug.Log("Deleting UI image for product: " + categoryButton.productNumberTextfield.text);
            categoryButton.SetSprite(null);
            remoteDataService.FreeProductImages(categoryButton.productNumberTextfield.text);
        }

        void SetBackground(Sprite bg = null)
        {
            customBackground.SetSprite(bg);
            // If custom cached background exist don't show regular background
            regularBackground.gameObject.SetActive(bg == null);
        }

        private Shelf CreateShelf()
        {
            Shelf shelfInstance = Instantiate<Shelf>(shelfPrefab, shelfHolder, false);
            shelves.Add(shelfInstance);
            return (shelfInstance);
        }

        // These functions are needed to wait after input animations have completed (or else transition to next screen looks choppy
        private bool exitingScreen;
        private bool productListReceived;
        private bool requestingThemeProducts;
        private bool goingToProductDetails;
    }
}
