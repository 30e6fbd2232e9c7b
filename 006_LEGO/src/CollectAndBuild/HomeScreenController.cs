using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using LEGO.CollectAndBuild.RDS;
using Screen = LEGO.CollectAndBuild.ScreenManagement.Screen;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Home screen: builds the owned-set shelves and the favourites gallery each time it is
    /// enabled, loads thumbnails as items enter a preload area and unloads them once they leave a
    /// larger area, capped by a loaded-image count.
    /// </summary>
    public class HomeScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        public AssetManager assetManager;
        public RemoteDataService remoteDataService;
        public DBIXIntegrationManager dbixIntegration;

        public RectTransform scrollImagePrefab;
        public RectTransform productHolder;
        public RectTransform favouriteHolder;
        public ScrollRect scrollRect;
        /// <summary>
        /// Share of screen height used as the drag threshold while the list sits at the bottom,
        /// e.g. 25% of a 2000 px screen gives 500 px.
        /// </summary>
        public float screenRatioForDragUnlockOnPhone = 25 / 100f;
        public float screenRatioForDragUnlockOnTablet = 10 / 100f;
        public EventSystem eventSystem;
        public Button NoFavouriteProductsButton;
        public Button NoMySetsProductsButton;

        // This is the log object that appears when we don't have any added or registered set
        public Shelf HomeShelf;
        public CategoryButton registeredProductButton;

        private int normalDragTreshold = 20;
        public FavouriteGallery FavouriteGalleryPrefab;
        private FavouriteGallery favouriteGallery;

        private int lockedDragTreshold;
        private bool goingToProductDetails = false;

        private UIGestures uiGestures;

        private List<ThemeInfo> themes;

        private bool showScreenAnimationComplete;

        /// <summary>
        /// The preload area is smaller than the unload area (1.5x2 against 2x2 of the scroll view),
        /// so an item just outside the preload area keeps its image and does not flip between
        /// loading and unloading.
        /// </summary>
        private VisibilityArea preloadImagesArea = new VisibilityArea();
        public Vector2 preloadAreaSizeMultiplier = new Vector2(1.5f, 2f);

        private VisibilityArea unloadImagesArea = new VisibilityArea();
        private Vector2 removeAreaSizeMultiplier = new Vector2(2f, 2f);

        // Optimalisation: maximum count of loaded images before unloading starts
        private readonly int MAX_LOADED_IMAGES_COUNT = 20;
        private readonly float IMAGES_LOAD_MAX_SCROLL_SPEED = 3000f;
        private readonly float WRITE_STORAGE_MAX_SCROLL_SPEED = 5f;
        // Remember registered CategoryButtons
        private List<CategoryButton> mySetsButtons = new List<CategoryButton>();

        /// <summary>
        /// Each button gets this many header requests; after the last failure it shows the
        /// not-available panel and is skipped in later frames.
        /// </summary>
        private int productLoadRetryMaxCount = 3;

        void Awake()
        {
            GetReferences();

            if (Singleton<DeviceTypeModifier>.instance.IsTablet())
            {
                // Computed once in Awake from the screen height at that time, so a later change in
                // resolution is not reflected.
                lockedDragTreshold = (int)(UnityEngine.Screen.height * screenRatioForDragUnlockOnTablet);
            }
            else
            {
                lockedDragTreshold = (int)(UnityEngine.Screen.height * screenRatioForDragUnlockOnPhone);
            }

            // Selection is ignored until this fires; OnEnable clears the flag each time the screen
            // is shown.
            GetComponent<Screen>().OnShowComplete += HandlerOnShowComplete;
        }

        void GetReferences()
        {
            if (uiGestures == null)
            {
                uiGestures = GetComponent<UIGestures>();
            }
        }

        private void HandlerOnShowComplete(ScreenManagement.IScreen scr)
        {
            showScreenAnimationComplete = true;
        }

        void OnEnable()
        {
            GetReferences();

            goingToProductDetails = false;

            showScreenAnimationComplete = false;

            // Remove whatever we had
            RemoveItems();

            SetupVisibilityAreas();

            // Add Products
            if (dataManager.GetRegisteredItemsCount() == 0)
            {
                ShowNoMySetsButton();
            }
            else
            {
                // The counter is reset only when at least one set is registered.
                dataManager.ResetRecentlyAddedProductCounter();
                AddProducts(dataManager.GetRegisteredProducts());
            }

            // Add Favourites
            if (dataManager.GetFavouriteItemsCount() == 0)
            {
                Instantiate(NoFavouriteProductsButton, favouriteHolder, false).onClick.AddListener(stateManager.GoToCatalog);
            } 
            else
            {
                AddFavourites();
            }

            // Track scrollrect
            scrollRect.onValueChanged.AddListener(onScrollValueChanged);

            // Set up UIGestures
            if (uiGestures != null)
            {
                uiGestures.OnGestureExEvent += OnUIGesture;
            }

            // Get the list of themes / product families
            // We'll need this later to filter their members in the catalog.
            remoteDataService.GetThemes((themeList) => {
                themes = themeList;
            });
        }

        void OnDisable()
        {
            GetReferences();

            // Restores the drag threshold, since onScrollValueChanged may have left the locked
            // value on the shared EventSystem.
            eventSystem.pixelDragThreshold = normalDragTreshold;

            if (uiGestures != null)
            {
                uiGestures.OnGestureExEvent -= OnUIGesture;
            }

            // Free memory
            themes = null;
        }

        void OnUIGesture(UIGestures.GestureType gestureType, bool pressedInsideIgnoredArea)
        {
            if (gestureType == UIGestures.GestureType.SwipeRight)
            {
                BackButtonFunctionality backButtonFunctionality = GetComponent<BackButtonFunctionality>();

                if (backButtonFunctionality != null && backButtonFunctionality.IsBackButtonFunctionalityActive())
                {
                    // A swipe that starts inside the favourites gallery goes back only if the
                    // gallery is not scrolled horizontally, so swipes meant for it do not leave
                    // the screen.
                    if ((pressedInsideIgnoredArea && !favouriteGallery.IsScrolledHorizontally()) || (!pressedInsideIgnoredArea)) {
                        stateManager.GoToWelcome();
                    }
                }
            }
        }


        void Update() {
            CheckForVisibleItems();

            if (Mathf.Abs(scrollRect.velocity.y) > 2) {  // detect scrolling
                OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, 1f);  // 1s = OptimizedRendering.PERFORMANCE_PROFILE_CHANGE_DELAY
            }
        }

        /// <summary>
        /// Called every frame. Storage writes are allowed only below 5 units per second of scroll
        /// speed, and image loading stops above 3000 so fast flicks do not start requests for items
        /// that pass by.
        /// </summary>
        void CheckForVisibleItems() {
            float scrollSpeed = Math.Abs(scrollRect.velocity.y);
            RDS.AssetCache.AssetCacher.EnableWriteToStorage(scrollSpeed < WRITE_STORAGE_MAX_SCROLL_SPEED);
            if (scrollSpeed > IMAGES_LOAD_MAX_SCROLL_SPEED) {
                // don't load images when scrolling too fast
                return;
            }

            if (remoteDataService.IsSettingUpThemesAndProducts() || (themes == null)) {
                return;
            }
            int loadedImagesCount = 0;
            foreach(CategoryButton productButton in mySetsButtons)
            {
                if(productButton == null) {
                    continue;
                }

                if (productButton.contentRequestInProgress) {
                    continue;
                }

                // Buttons already loaded are counted rather than loaded again; the count decides
                // whether unloading starts.
                if (!productButton.HasContentLoaded)
                {
                    if (productButton.contentLoadTryCount < productLoadRetryMaxCount && preloadImagesArea.ObjectInside(productButton.image.GetComponent<RectTransform>()))
                    {
                        LoadProduct(productButton, productLoadRetryMaxCount);
                    }
                }
                else {
                    loadedImagesCount++;
                }
            }
            // Without a favourites gallery only owned sets are counted against the cap.
            if (favouriteGallery == null) {
                CheckForItemsToUnload(loadedImagesCount);
                return;
            }
            foreach(CategoryButton productButton in favouriteGallery.GetProducts())
            {

                if(productButton == null) {
                    continue;
                }

                if (productButton.contentRequestInProgress) {
                    continue;
                }

                if (!productButton.HasContentLoaded)
                {
                    if (productButton.contentLoadTryCount < productLoadRetryMaxCount && preloadImagesArea.ObjectInside(productButton.image.GetComponent<RectTransform>()))
                    {
                        favouriteGallery.LoadProduct(productButton);
                    }
                }
                else {
                    loadedImagesCount++;
                }
            }
            CheckForItemsToUnload(loadedImagesCount);
        }

        /// <summary>
        /// Does nothing below 20 loaded images; beyond that every loaded image outside the unload
        /// area is dropped, not only the amount above the cap.
        /// </summary>
        private void CheckForItemsToUnload(int loadedImages) {
            if (loadedImages < MAX_LOADED_IMAGES_COUNT) {
                return;
            }
            int unloadImagesCount = 0;
            foreach(CategoryButton productButton in mySetsButtons)
            {
                if (productButton.contentRequestInProgress) {
                    continue;
                }
                if (!productButton.HasContentLoaded || unloadImagesArea.ObjectInside(productButton.image.GetComponent<RectTransform>()))
                {
                    continue;
                }
                if (DeleteProductImage(productButton)) {
                    unloadImagesCount++;
                }
            }
            if (favouriteGallery != null) {
                foreach(CategoryButton productButton in favouriteGallery.GetProducts())
                {
                    if (productButton.contentRequestInProgress) {
                        continue;
                    }
                    if (!productButton.HasContentLoaded || unloadImagesArea.ObjectInside(productButton.image.GetComponent<RectTransform>()))
                    {
                        continue;
                    }
                    if (DeleteProductImage(productButton)) {
                        unloadImagesCount++;
                    }
                }
            }
            if (unloadImagesCount > 0) {
                Debug.Log("Unloaded images count: " + unloadImagesCount);
                // Runs only when at least one image was freed, because both calls are costly and
                // would otherwise run every frame once the cap is reached.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }

        private bool DeleteProductImage(CategoryButton button) {
            if (!button.HasContentLoaded) { return false; }
            button.SetSprite(null);
            // The product number is read back from the button's text field, so it must still hold
            // the number SetProductNumber wrote.
            remoteDataService.FreeProductImages(button.productNumberTextfield.text); // remote data service is keeping internal cache so we need to call it to unload it
            return true;
        }

        private void SetupVisibilityAreas() {
            RectTransform scrollRectRectTransform = scrollRect.GetComponent<RectTransform>();
            // The areas are built once and kept across enables because the same objects are
            // reused.
            if (!preloadImagesArea.Initialized) {
                preloadImagesArea.Setup("Internal_PreloadImagesArea", scrollRectRectTransform, preloadAreaSizeMultiplier.x, preloadAreaSizeMultiplier.y);
            }
            if (!unloadImagesArea.Initialized) {
                unloadImagesArea.Setup("Internal_DeleteImagesArea", scrollRectRectTransform, removeAreaSizeMultiplier.x, removeAreaSizeMultiplier.y);
            }
        }

        private void onScrollValueChanged(Vector2 value)
        {
            // At the bottom of the list (normalized y under 0.01) the higher threshold makes small
            // drags count as taps instead of drags.
            if(value.y < 0.01)
            {
                eventSystem.pixelDragThreshold = lockedDragTreshold;
            }
            else
            {
                eventSystem.pixelDragThreshold = normalDragTreshold;
            }
        }

        private void ShowNoMySetsButton()
        {
            var noMySetsButton = Instantiate(NoMySetsProductsButton, productHolder, false);

            noMySetsButton.onClick.AddListener(stateManager.GoToCamera);
        }
 
        private void AddFavourites()
        {
            favouriteGallery = Instantiate(FavouriteGalleryPrefab, favouriteHolder, false);
            favouriteGallery.dataManager = dataManager;
            favouriteGallery.remoteDataService = remoteDataService;
            favouriteGallery.OnSelect += OnSelectFavourite;
            favouriteGallery.Init();

            // Make one-finger drag scroll instead of using more fingers
            if (uiGestures != null)
            {
                // The gallery area is excluded from gestures so a one-finger drag scrolls it;
                // OnUIGesture uses this when telling a swipe inside it apart.
                uiGestures.SetIgnoreArea(favouriteGallery.transform as RectTransform);

            }
            
        }

        private void AddProducts(List<string> registeredProducts)
        {
            for (int i = 0; i < registeredProducts.Count; i++)
            {
                string productNumber = registeredProducts[i];

                // Every registered set gets its own new shelf holding one button.
                CategoryButton productButton = CreateShelf().CreateThemeButton(productNumber, registeredProductButton);
                productButton.OnSelect += OnSelect;
                productButton.OnSetRemoved += OnSetRemoved;

                //DBIX Progress
                GameObject progressBar = productButton.transform.Find("ProgressBar").gameObject;
                GameObject buildingCompleteCheckmark = productButton.transform.Find("BuildingCompleteCheckmark").gameObject;

                progressBar.SetActive(false);
                buildingCompleteCheckmark.SetActive(false);

                mySetsButtons.Add(productButton);
            }
        }

        private void LoadProduct(CategoryButton productButton, int loadRetryMaxCount)
        {

            if(productButton == null)
            {
                return;
            }
            if(productButton.HasContentLoaded)
            {
                return;
            }
            if (productButton.contentRequestInProgress) {
                return;
            }

            // The loading panel is shown only on the first attempt, so retries do not flash it
            // again.
            if(productButton.contentLoadTryCount == 0)
            {
                productButton.ShowProductNotAvailablePanel(false);
                productButton.ShowLoadingPanel(true, true);
            }

            // Set before the request so the per-frame check does not send a second one for the
            // same button while this one is open.
            productButton.contentRequestInProgress = true;

            // Get product header information
            // and product thumbnail
            remoteDataService.GetProductHeader(
                productButton.id,
                (ProductHeader header) =>
                {
                    if (!gameObject.activeInHierarchy)
                    {
                        // Initial call returned, but previous HomeScreenController can
                        // try to request LoadProduct again in the next HomeScreenController.
                        // gameObject is inactive, so coroutine isn't running, so OnGetProductThumbnailComplete
                        // will be called after HomeScreenController:OnDisable, so it would be continue and
                        // never finish loading. Image will be empty.

                        // contentRequestInProgress will be false because HomeScreenController will be reset
                        return;
                    }
                    if(productButton == null)
                    {
                        // There is a known scenario where the buttons object is destroyed while this process
                        // Is awaiting. In this case we return corectly.
                        return;
                    }


                    if (header == null || header.productInfoModel == null)
                    {
                        // A missing header or info model counts as one failed attempt; the button
                        // stays unloaded and can be retried by the next frame's check.
                        productButton.contentLoadTryCount += 1;
                        if (productButton.contentLoadTryCount >= loadRetryMaxCount)
                        {
                            productButton.ShowLoadingPanel(false, false);
                            productButton.ShowProductNotAvailablePanel(true);
                        }
                        productButton.contentRequestInProgress = false;
                        return;
                    }
                    productButton.SetName(header.name);
                    productButton.SetProductNumber(header.productNumber);
                    productButton.SetProductHeader(header);


                    remoteDataService.GetProductThumbnail(
                        productButton.id,
                        (string productId, Sprite image, ProductData prod) =>
                        {
                            if (!gameObject.activeInHierarchy)
                            {
                                // Initial call returned, but previous HomeScreenController can
                                // try to request LoadProduct again in the next HomeScreenController.
                                // gameObject is inactive, so coroutine isn't running, so OnGetProductThumbnailComplete
                                // will be called after HomeScreenController:OnDisable, so it would be continue and
                                // never finish loading. Image will be empty.

                                // contentRequestInProgress will be false because HomeScreenController will be reset
                                return;
                            }

                            if (productButton == null)
                            {
                                // If product button as destroyed while we are here, the callback might not fire at all
                                // Just exit in case of such event
                                // contentRequestInProgress will be false because HomeScreenController will be reset
                                return;
                            }

                            productButton.SetSprite(image);
                            productButton.SetDbixIndicator(header.digitalBuildingInstructionAvailable);
                            productButton.ShowLoadingPanel(false, false);
                            productButton.contentRequestInProgress = false;
                        }
                    );

                    //---------------- DBIX Progress Animation-------------------
                    if (header.digitalBuildingInstructionAvailable)
                    {
                        // Clamping the progress for checking the root cause of DBIX progress overflow
                        float progress = Mathf.Clamp01(dbixIntegration.GetBuildingProgress(productButton.id));

                        //The progress can't be >= 100%, very small progress can look like floatin point edge case that couldn't be 0
                        const float DBIX_COMPLETE_TRESHOLD = 0.999f;
                        
                        // Values from 0.999 up count as complete and show the checkmark instead of
                        // the bar.
                        if (progress < DBIX_COMPLETE_TRESHOLD)
                        {
                            //DBIX IsInProgress
                            //Logic for DBIX Unreal.Banner Progress Bar
                            var ProgressBar = productButton.transform.Find("ProgressBar").gameObject;
                            ProgressBar.SetActive(true);

                            var ProgressImage = productButton.transform.Find("ProgressBar/Progress").GetComponent<Image>();

                            ProgressImage.fillAmount = progress;
                            ProgressImage.enabled = true;
                        }
                        else
                        {
                            //DBIX IsCompleted
                            var BuildingCompleteCheckmark = productButton.transform.Find("BuildingCompleteCheckmark").gameObject;
                            BuildingCompleteCheckmark.SetActive(true);
                        }
                    }
                },
                true
            );
        }


        private Shelf CreateShelf()
        {
            return Instantiate(HomeShelf, productHolder, false);
        }

        private void OnSelect(string id, ProductHeader productHeader)
        {
            // Stays true until the next OnEnable, so only the first tap while switching screens
            // goes through.
            if(goingToProductDetails)
            {
                // when clicking very fast, two or more clicks toggle state.
                // if state is already changing, lets ignore other click
                return;
            }
            if(!showScreenAnimationComplete)
            {
                // when clicking very fast before screen transition completed, then OnEnable OnDisable functions are call, but state stays on same screen.
                // if state is already changing, lets ignore other click
                return;
            }

            goingToProductDetails = true;
            dataManager.SetCurrentProductDetail(id, DataManager.ProductDetailSetter.MY_SETS, productHeader);
            stateManager.GoToProductDetails();

            // [Integration] Tell the integration hub
            IntegrationHubTracking.Instance.TrackStateProduct(id);
        }

        private void OnSetRemoved(string id)
        {
            // Unregisters the set but leaves its button; the list is rebuilt on the next enable.
            dataManager.RegisterProduct(id, false);

            if (dataManager.GetRegisteredItemsCount() == 0)
            {
                ShowNoMySetsButton();
            }

            // [Integration] Tell the integration hub
            IntegrationHubTracking.Instance.TrackCustomRemoveProduct(id, dataManager.GetRegisteredItemsCount());
        }

        private void OnSelectFavourite(string id, ProductHeader productHeader)
        {
            if(goingToProductDetails)
            {
                // when clicking very fast, two or more clicks toggle state.
                // if state is already changing, lets ignore other click
                return;
            }
            if(!showScreenAnimationComplete)
            {
                // when clicking very fast before screen transition completed, then OnEnable OnDisable functions are call, but state stays on same screen.
                // if state is already changing, lets ignore other click
                return;
            }

            goingToProductDetails = true;
            dataManager.SetCurrentProductDetail(id, DataManager.ProductDetailSetter.FAVOURITES, productHeader);
            stateManager.GoToProductDetails();

            // [Integration] Tell the integration hub
            IntegrationHubTracking.Instance.TrackStateProduct(id);
        }

        /// <summary>
        /// Clearing the list first stops the per-frame check from touching buttons that Destroy
        /// removes only at the end of the frame.
        /// </summary>
        private void RemoveItems()
        {
            mySetsButtons.Clear();
            foreach(Transform shelf in productHolder)
            {
                Destroy(shelf.gameObject);
            }

            foreach(Transform fav in favouriteHolder)
            {
                Destroy(fav.gameObject);
            }
        }        
    }
}
