/*
 * Shows a gallery of building-idea images for the product currently chosen in the DataManager and
 * records swipe and button navigation for tracking. On enable it subscribes to the gallery's
 * gesture and navigation events, clears the gallery, reads the product number and information, and
 * asks the remote data service to validate the product data before requesting every image. Each
 * image answer comes back through BuildingIdeasImageReceived, which retries failed images before
 * adding them to the gallery. Landscape is allowed only while the no-internet popup is hidden, and
 * this is rechecked every frame. Disabling or closing the screen returns it to portrait.
 */
using System.Collections;
using LEGO.CollectAndBuild;
using LEGO.CollectAndBuild.RDS;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class BuildingIdeasScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        public RemoteDataService remoteDataService;

        public ProductImageGallery imageGallery;

        /// <summary>
        /// Product number of the current product; image callbacks carrying any other product number
        /// are ignored.
        /// </summary>
        private string id;
        private ProductInformation productInfo;
        private readonly float pdfScreenCanvasMatchValue = 0.5f;
        /// <summary>
        /// Count of failed attempts per image index, rebuilt with zeros each time
        /// RetrieveBuildingIdeasImages runs.
        /// </summary>
        private int[] retryCounter;

        private UIGestures imageGalleryUIGestures;

        /// <summary>
        /// Recomputed from the no-internet popup in OnEnable and every Update, and set false on
        /// disable and close.
        /// </summary>
        private bool allowLandscapeMode = true;
        private readonly float appCanvasMatchValue;
        private ScreenOrientation currentOrientation;

        public GameObject noInternetConnectionPopup;

        void Awake()
        {
            imageGalleryUIGestures = imageGallery.GetComponent<UIGestures>();
        }

        void OnEnable()
        {
            allowLandscapeMode = true;
            CheckNetworkConnection();
            SetupDeviceOrientation();

            if (imageGalleryUIGestures == null)
            {
                // Awake may have found no UIGestures, so it is looked up again before subscribing.
                imageGalleryUIGestures = imageGallery.GetComponent<UIGestures>();
            }

            // These handlers are removed in OnDisable, so repeated enables do not stack them.
            imageGalleryUIGestures.OnGestureEvent += OnGalleryGestureEvent;
            imageGallery.OnNavigationButtonPressedEvent += OnNavigationButtonPressedEvent;
            
            imageGallery.ClearImages();

            id = dataManager.GetCurrentProductDetail();
            productInfo = dataManager.GetCurrentProductInformation();

            // Images are requested only after the product data has been checked; the callback's
            // flag is not used, and only the first entry of the image-count array is read.
            remoteDataService.MakeSureProductDataAreValid(id, refreshed =>
            {
                int imageCount = productInfo.header.inspirationalBuildsImageCount[0];
                // With zero images the gallery is left uninitialized and no image requests are
                // made.
                if (imageCount == 0) return;
                imageGallery.Init(imageCount);
                RetrieveBuildingIdeasImages();
            });
        }

        void OnDisable()
        {
            imageGalleryUIGestures.OnGestureEvent -= OnGalleryGestureEvent;
            imageGallery.OnNavigationButtonPressedEvent -= OnNavigationButtonPressedEvent;

            allowLandscapeMode = false;
            SetupDeviceOrientation();
        }

        public void Update()
    	{
            CheckNetworkConnection();
            CheckOrientationChanges();
        }

        private void  CheckNetworkConnection()
        {
            // Landscape is allowed only while the no-internet popup is hidden.
            allowLandscapeMode = !noInternetConnectionPopup.activeSelf;
        }

        private void CheckOrientationChanges()
        {
            // While landscape is not allowed, portrait is reapplied every frame, so a rotation
            // does not stick.
            if (allowLandscapeMode == false)
            {
                SetupDeviceOrientation();
                return;
            }
            if (UnityEngine.Screen.orientation == currentOrientation) return;

            currentOrientation = UnityEngine.Screen.orientation;
        }

        private void SetupDeviceOrientation()
        {
            if (allowLandscapeMode == true)
                UnityEngine.Screen.orientation = ScreenOrientation.AutoRotation;
            else
            {
                UnityEngine.Screen.orientation = ScreenOrientation.Portrait;
            }

            currentOrientation = UnityEngine.Screen.orientation;
        }

        void OnGalleryGestureEvent(UIGestures.GestureType gestureType)
        {
            switch (gestureType)
            {
                case UIGestures.GestureType.SwipeLeft:
                case UIGestures.GestureType.SwipeRight:
                    // Left and right swipes are tracked the same way; other gesture types are
                    // ignored.
                    IntegrationHubTracking.Instance.TrackCustomBuildingIdeasNavigatedSwipe();
                    break;
            }
        }

        void OnNavigationButtonPressedEvent()
        {
            IntegrationHubTracking.Instance.TrackCustomBuildingIdeasNavigatedButton();
        }

        void RetrieveBuildingIdeasImages()
        {
            int imageCount = productInfo.header.inspirationalBuildsImageCount[0];
            retryCounter = new int[imageCount];

            for (var i = 0; i < imageCount; i++)
            {
                // Every image is requested for build index 0, and each answer is placed in the
                // gallery by its image index.
                remoteDataService.GetProductInspirationalBuildImage(id, 0, i, BuildingIdeasImageReceived);
            }
        }

        void BuildingIdeasImageReceived(string productNumber, int buildIndex, int imageIndex, Sprite image)
        {
            if (this.id == productNumber)
            {
                if (image == null)
                {
                    retryCounter[imageIndex]++;

                    // A null image is retried while fewer than three attempts have failed.
                    // Failures one and two each request again, and the third falls through and
                    // passes the null image to the gallery, so each image gets at most three
                    // requests.
                    if (retryCounter[imageIndex] < 3)
                    {
                        remoteDataService.GetProductInspirationalBuildImage(productNumber, buildIndex, imageIndex, BuildingIdeasImageReceived);
                        return;
                    }
                }
                imageGallery.AddProductImage(imageIndex, image);
            }
        }

        public void CloseScreen()
        {
            StartCoroutine(CloseScreenCo());
        }

        IEnumerator CloseScreenCo()
        {
            // Portrait is requested before leaving, and waiting for the end of the frame lets that
            // request be issued before stateManager.Back changes the screen.
            if (UnityEngine.Screen.orientation != ScreenOrientation.Portrait)
            {
                allowLandscapeMode = false;
                SetupDeviceOrientation();
            }
            yield return new WaitForEndOfFrame();
            stateManager.Back();
        }
    }
}
