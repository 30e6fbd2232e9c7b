/*
 * Serves as the entry point, exposed through the static Instance, for theme and product data,
 * images and connection status. Awake adds and wires the theme, product, registration, provider,
 * connectivity and resource-cache components on this game object. Start calls Init, whose
 * coroutine waits for IntegrationHubManager and then loads themes followed by products before
 * raising onInitialized. Product requests look in ProductManager first and fall back to
 * ProductProvider or the registration service, storing what comes back. Connection problems from
 * the service and the downloader all arrive in WebRequestError. Per-culture maps limit theme and
 * product-list refreshes to once per session for each language, and static helpers read, write and
 * compare cache save-date files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DG.Tweening;
using LEGO.CollectAndBuild.RDS.AssetCache;
using LEGO.CollectAndBuild.RDS.ProductRegistration;
using LEGO.Core.Localization;
using LEGO.Core.ProductRegistration.Models;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace LEGO.CollectAndBuild.RDS
{
    public class RemoteDataService : MonoBehaviour
    {
        public static float ExpirePeriodMultiplier = 0.7f;

        public static RemoteDataService Instance;

        /// <summary>
        /// Becomes true only when an initialization completes while online. Initialize then skips
        /// the full theme and product load on later calls.
        /// </summary>
        protected bool initialized;

        /// <summary>
        /// Raised every time initialization completes, whether online or offline, not just the
        /// first time.
        /// </summary>
        public Action onInitialized;

        public Action<int, int> onLoadThemesProgress;

        /// <summary>
        /// Raised from WebRequestError; before the first online initialization it can fire twice
        /// for one error.
        /// </summary>
        public Action onNetworkConnectionError;

        /// <summary>
        /// Copied from IntegrationHubManager on each Initialize. While it is set, GetProductHeader
        /// answers null without making a request.
        /// </summary>
        public bool Offline { get; protected set; }


        /// <summary>
        /// Keyed by the service's culture parameter, so switching language allows one more theme
        /// refresh for the new culture.
        /// </summary>
        private Dictionary<string, bool> themesUpdated = new Dictionary<string, bool>();
        /// <summary>
        /// For each culture parameter, holds the comma-terminated IDs of the themes whose product
        /// list was fetched this session.
        /// </summary>
        private Dictionary<string, string> themeProductsUpdated = new Dictionary<string, string>();
        /// <summary>
        /// Set once by OnLowMemory and never cleared in this class.
        /// </summary>
        public static bool LowMemory = false;
        private const int LOW_MEMORY_LIMIT = 1024; //devices with no more than LOW_MEMORY_LIMIT MB of system memory are treated as low memory
        
        private ThemeManager themeManager;
        private ProductManager productManager;
        private ProductRegistrationService productRegistrationService;
        private AssetCacher assetCacher;
        private ProductProvider productProvider;
        private ConnectionChecker connectionChecker;
        private string currentThemeID;
        protected IntegrationHubManager ihManager;

        /// <summary>
        /// Stops Init from starting a second initialization coroutine. WebRequestError also sets
        /// it, and only InitializedComplete clears it.
        /// </summary>
        protected bool initializing;

        public void Awake()
        {
            Application.lowMemory += OnLowMemory;
            ihManager = IntegrationHubManager.Instance;
            LocalizationManager.Instance.OnLanguageChangedEvent += OnLanguageChanged;

            productProvider = gameObject.AddComponent<ProductProvider>();
            connectionChecker = gameObject.AddComponent<ConnectionChecker>();

            themeManager = gameObject.AddComponent<ThemeManager>();
            themeManager.Init();
            productManager = gameObject.AddComponent<ProductManager>();
            productManager.Init();

            productRegistrationService = gameObject.AddComponent<ProductRegistrationService>();
            productRegistrationService.onConnectionProblem += WebRequestError;

            // Both managers share one registration service instance, and ThemeManager also gets a
            // reference back to this object.
            themeManager.productRegistrationService = productRegistrationService;
            themeManager.remoteDataService = this;
            productManager.productRegistrationService = productRegistrationService;
            // AssetDownloader is not added here. It must already be attached, or this lookup
            // returns null and the subscription below cannot be made.
            AssetDownloader downloader = gameObject.GetComponent<AssetDownloader>();
            downloader.OnConnectionProblem += WebRequestError;

            gameObject.AddComponent<ResourcesToAssetCache>();

            // Instance is assigned only after all components are wired, so static callers such as
            // CheckNetworkConnection depend on this Awake having run.
            Instance = this;
            // Fixes the culture used to parse cache save dates in CompareCacheFilesEntry,
            // independent of the device locale.
            DateTimeSerializationCulture = new CultureInfo("en-US");
            // Devices reporting 1024 MB or less start in low-memory mode without waiting for the
            // system event.
            if (SystemInfo.systemMemorySize <= LOW_MEMORY_LIMIT)
                OnLowMemory();
        }

        public void OnDestroy()
        {
            Application.lowMemory -= OnLowMemory;
        }

        // Use this for initialization
        protected void Start()
        {
            Init();
        }

        public void Init()
        {
            // While an initialization is pending, or after WebRequestError has set the flag,
            // further calls do nothing until InitializedComplete clears it.
            if (!initializing)
            {
                initializing = true;
                StartCoroutine(BeginInitialize());
            }
        }

        private void OnLowMemory()
        {
            // Repeated low-memory events leave the flag as it is.
            if (LowMemory)
                return;
            LowMemory = true;
        }

        protected IEnumerator BeginInitialize()
        {
            // Polls once per frame with no timeout, so initialization waits for as long as the hub
            // is not ready.
            while (!ihManager.Initialized)
            {
                yield return null;
            }

            // Skipped once an online initialization has completed.
            if (!initialized)
            {
                Initialize();
            }
        }
        
        public void OnLanguageChanged(Locale locale)
        {
            // Builds a language-region tag such as "en-US" from the locale, in the same form
            // Initialize uses.
            productRegistrationService.SetLanguage(locale.Language + "-" + locale.Region);
            // Cached themes, products and their images belong to the old language, so they are
            // dropped and later requests fetch them again.
            StartCoroutine(FreeImagesAndDataCo());
        }

        IEnumerator FreeImagesAndDataCo()
        {
            // All release steps run in the first frame; the coroutine then yields once and ends.
            themeManager.ReleaseImages();
            FreeAllProductImages();
            ClearData();
            GC.Collect();
            Resources.UnloadUnusedAssets();
            yield return null;
        }

        public void ClearData()
        {
            themeManager.Clear();
            productManager.ClearProductData();
        }

        public void Initialize()
        {
            // The connectivity probe always requests the app configuration with fixed android and
            // en-US parameters, whatever the current locale is.
            connectionChecker.SetCheckUrl(ihManager.AppConfigurationURL+ "?platform=android&culture=en-US");
            productRegistrationService.SetServiceUrl(ihManager.ProductRegistrationURL);
            Offline = ihManager.Offline;
            // After a successful online start, later calls only refresh the URLs and the offline
            // flag and then report completion, without reloading themes.
            if (initialized)
            {
                InitializedComplete();
                return;
            }

            //The following are only done at startup...
            //We need to set the language for the web request 
            Locale currentLocale = LocalizationManager.Instance.CurrentLocale;
            productRegistrationService.SetLanguage(currentLocale.Language + "-" + currentLocale.Region);

            // Loads themes and then products; the themes list passed in is not used here.
            GetThemes(themes =>
            {
  
                InitializedComplete();
            });
        }

        private void InitializedComplete()
        {
            initializing = false;
            //once RDS initializes while online, we should be ready to follow the status of isoffline
            if (!Offline)
            {
                // An offline start leaves initialized false, so the next Initialize repeats the
                // full theme and product load.
                initialized = true;
            }
            if (onInitialized != null)
            {
                onInitialized();
            }
        }

        public bool IsSettingUpThemesAndProducts()
        {
            if (themeManager.settingUpThemes || productManager.settingUpProducts)
            {
                return true;
            }

            return false;
        }

        public void GetThemes(Action<List<ThemeInfo>> onComplete)
        {
            // Products are requested only after the themes arrive. onComplete receives the themes,
            // and the loaded products are reached through GetAllProducts.
            themeManager.GetThemes(themes =>
            {
                productManager.GetProducts(products =>
                {
                    onComplete(themes);
                });
            });
        }

        public ProductDictionary GetAllProducts()
        {
            return productManager.GetProducts();
        }

        public ProductManager GetProductManager()
        {
            return productManager;
        }

        public ThemeManager GetThemeManager()
        {
            return themeManager;
        }

        public ProductProvider GetProductProvider()
        {
            return productProvider;
        }
        
        public ThemeInfo GetTheme(string themeId)
        {
            return themeManager.GetTheme(themeId);
        }

        public void UpdateThemesAndRelatedImagesFromServer()
        {
            // Theme data refreshes at most once per culture per session. This method does not set
            // the mark, so MarkThemeDataAsUpdatedThisSession must be called for the skip to take
            // effect.
            if (ThemeDataUpdatedThisSession())
            {
                return;
            }

            themeManager.UpdateThemesAndRelatedImagesFromServer(productRegistrationService);
        }

        public void MarkThemeDataAsUpdatedThisSession()
        {
            // Uses the service's current culture parameter as the key, so each language keeps its
            // own mark.
            string cultureParam = productRegistrationService.GetCultureParam();
            if (themesUpdated.ContainsKey(cultureParam))
            {
                themesUpdated[cultureParam] = true;
                return;
            }

            themesUpdated.Add(cultureParam, true);
        }

        public bool ThemeDataUpdatedThisSession()
        {
            string cultureParam = productRegistrationService.GetCultureParam();
            // A culture with no entry counts as not updated.
            if (themesUpdated.ContainsKey(cultureParam) && themesUpdated[cultureParam])
            {
                return true;
            }

            return false;
        }
        
        public void GetThemesCount(Action<int> onCompleted)
        {
            productRegistrationService.GetThemesInfo((response) =>
            {
                // A null response, such as one from a failed request, reports zero themes instead
                // of an error.
                if (response != null)
                {
                    BackendThemeData[] themesInformation = (response as GetThemesResponse).themes;
                    onCompleted(themesInformation.Length);
                }
                else
                {
                    onCompleted(0);
                }
            },true);
        }
        
        public void GetThemeProducts(string themeID, Action<string, List<string>> callback, bool noStorageSave = false)
        {
            // Without a callback there is nothing to answer, so no lookup or request is made.
            if (callback == null)
            {
                return;
            }

            ThemeInfo theme = themeManager.GetTheme(themeID);
            // An unknown theme is answered with null, synchronously.
            if (theme == null)
            {
                callback(themeID, null);
                return;
            }

            var products = theme.GetProducts();
            // A theme that already holds products is answered from memory. An empty list counts as
            // not loaded and triggers a fetch.
            if (products.Count > 0)
            {
                callback(themeID, products);
                return;
            }

            productRegistrationService.GetProductList(themeID, delegate(object getProductsResponse)
            {
                // The theme is looked up again because it may have been cleared while the request
                // was pending, for example by a language change.
                theme = themeManager.GetTheme(themeID);
                if (theme == null)
                {
                    callback(themeID, null);
                    return;
                }
                GetProductsResponse response = getProductsResponse as GetProductsResponse;
                // Storage is written only when UpdateProducts reports a change and the caller did
                // not ask to skip saving; the in-memory update happens either way.
                if ((theme.UpdateProducts(response, productManager)) && (!noStorageSave))
                {
                    themeManager.SaveDataToStorage();
                    productManager.SaveDataToStorage();
                }

                // Only a real response marks the list as fetched, so after a failed request
                // UpdateThemeProductsFromServer can still try again.
                if (getProductsResponse != null)
                {
                    MarkProductListUpdatedForTheme(themeID);
                }
                theme = themeManager.GetTheme(themeID);
                // The theme is read once more so the callback gets the updated list, or null if
                // the theme disappeared in the meantime.
                callback(themeID, theme != null ? theme.GetProducts() : null);
            }, true);
        }

        bool IsProductListUpdatedForTheme(string themeId)
        {
            string cultureParam = productRegistrationService.GetCultureParam();
            // Checks whether the theme ID occurs in the culture's comma-joined string of fetched
            // themes.
            if (themeProductsUpdated.ContainsKey(cultureParam) && themeProductsUpdated[cultureParam].Contains(themeId))
            {
                return true;
            }

            return false;
        }
        void MarkProductListUpdatedForTheme(string themeId)
        {
            string cultureParam = productRegistrationService.GetCultureParam();
            // Appends "id," to the culture's string, or starts a new one, so fetching themes 12
            // and then 34 gives "12,34,".
            string subStr = themeId + ",";
            if (themeProductsUpdated.ContainsKey(cultureParam))
            {
                string newStr = themeProductsUpdated[cultureParam];
                newStr += subStr;
                themeProductsUpdated[cultureParam] = newStr;
                return;
            }
            themeProductsUpdated.Add(cultureParam, subStr);
        }
        // Get the list of products directly from the server - instead of waiting for the new data to be populated on the client device.
        // Unfortunately there is a delay potentially in getting the new products updated on the client device, so this is used to force the update
        public void UpdateThemeProductsFromServer(string themeID)
        {
            // only want to do this once per session
            if (IsProductListUpdatedForTheme( themeID))
            {
                return;
            }
            
            // Unlike GetThemeProducts, this passes no callback, ignores any products already
            // cached and sends false instead of true as the last argument.
            productRegistrationService.GetProductList(themeID, delegate (object getProductsResponse)
            {
                ThemeInfo theme = themeManager.GetTheme(themeID);
                // If the theme was removed while waiting, or the request failed, the data is left
                // untouched and the theme is not marked.
                if(theme == null)
                {
                    return;
                }

                if (getProductsResponse == null)
                {
                    return;
                }
                if (theme.UpdateProducts(getProductsResponse as GetProductsResponse, productManager))
                {
                    productManager.SaveDataToStorage();
                    themeManager.SaveDataToStorage();
                }
                if (getProductsResponse != null)
                {
                    MarkProductListUpdatedForTheme(themeID);
                }
            }, false);
        }

        public void GetThemeLogo(string id, Action<string, Sprite> callback)
        {
            ThemeInfo theme = themeManager.GetTheme(id);
            if (theme == null)
            {
                // The callback may be null here; a missing theme then just returns.
                if (callback != null)
                {
                    callback(id, null);
                }

                return;
            }

            // Loading the logo is left to the theme, which is given ProductProvider to download
            // with.
            theme.GetLogo(productProvider, callback);
        }

        public void GetProductHeader(string productNumber, Action<ProductHeader> callback, bool isNumber = true)
        {
            if (callback == null)
            {
                return;
            }

            ProductData product = null;
            // Only a product number can be looked up locally; a scanned code always goes to the
            // service.
            if (isNumber)
            {
                product = productManager.GetProduct(productNumber);
            }

            if (product != null)
            {
                // A header counts as complete once it carries a product info model, and it is then
                // served from memory with no request.
                if (product.info.header.productInfoModel != null)
                {
                    callback(product.info.header);
                    return;
                }
            }
            else if (isNumber)
            {
                // An unknown number gets a placeholder entry registered before the service is
                // asked.
                product = productManager.AddProduct(productNumber);
            }

            // Offline, nothing is requested and the callback gets null, even when a placeholder
            // was just added.
            if (Offline)
            {
                callback(null);
                return;
            }

            productProvider.GetProductInfoModelAsync(productNumber, (productNumberValue, pim) =>
            {
                if (pim == null)
                {
                    // A failed lookup reports a connection problem. A lookup by code has no entry
                    // to fill, so it answers null.
                    WebRequestError();
                    if (product == null)
                    {
                        callback(null);
                        return;
                    }
                }
                else if (pim.ProductNumber != null)
                {
                    // The model's own number decides which entry is filled. A scanned code
                    // therefore resolves to that number's entry, and an unknown number gets a new
                    // ProductData.
                    product = productManager.GetProduct(pim.ProductNumber);
                    if (product == null)
                    {
                        product = new ProductData();
                    }
                }
                else
                {
                    // A model with no product number cannot be stored, so it is answered with
                    // null.
                    callback(null);
                    return;
                }
                // Also reached for a failed lookup by number, with pim null and the entry that
                // existed before the request.
                product.Setup(pim);
                productManager.AddProduct(product);
                callback(product.info.header);
            }, isNumber);
        }

        /// <summary>
        /// 获取产品文本数据
        /// </summary>
        /// <param name="productNumber">产品编号</param>
        /// <param name="callback">回调方法</param>
        public void GetProductTextData(string productNumber, Action<string, ProductInformation> callback)
        {
            if (callback == null)
            {
                return;
            }

            // Answers synchronously, from memory only; no request is made for unknown products.
            ProductData product = productManager.GetProduct(productNumber);
            if (product != null)
            {
                callback(productNumber, product.info);
            }
            else
            {
                callback(productNumber, null);
            }
        }

        /// <summary>
        /// 获取产品缩略图
        /// </summary>
        /// <param name="productNumber">产品编号</param>
        /// <param name="callback">回调方法</param>
        public void GetProductThumbnail(string productNumber, Action<string, Sprite, ProductData> callback)
        {
            ProductData product = productManager.GetProduct(productNumber);
            if (product == null)
            {
                callback(productNumber, null, null);
                return;
            }

            // Getting the thumbnail, including any download, is left to ProductData, which is
            // handed this service.
            product.GetProductThumbnail(callback,this);
        }

        /// <summary>
        /// 获取产品图标
        /// </summary>
        /// <param name="productNumber">产品编号</param>
        /// <param name="callback">回调方法</param>
        public void GetProductIcon(string productNumber, Action<string, Sprite> callback)
        {
            if (callback == null)
            {
                return;
            }
            productManager.GetProductIcon(productNumber, callback,this);

        }

        /// <summary>
        /// 获取产品主图
        /// </summary>
        /// <param name="productNumber">产品编号</param>
        /// <param name="callback">回调方法</param>
        public void GetProductPrimaryImage(string productNumber, Action<string, Sprite> callback)
        {
            // The primary image is image index 0; the index argument of the inner callback is
            // dropped.
            GetProductImage(productNumber, 0, (id, index, image) => { callback(id, image); });
        }

        public void GetProductImage(string productNumber, int index, Action<string, int, Sprite> callback)
        {
            if (callback == null)
            {
                return;
            }
            productManager.GetProductImage(productNumber, index, callback,this);
        }
        
        //check if the image urls are correct, since some might have changed after a content refresh.
        public void MakeSureProductDataAreValid(string productNumber, Action<bool> callback)
        {
            // An unknown product reports false, the same answer as a product whose URLs need no
            // refresh.
            ProductData product = productManager.GetProduct(productNumber);
            if (product == null)
            {
                callback(false);
                return;
            }

            MakeSureImageUrlsAreValid(product, refreshed => { callback(refreshed); });
        }

        public void MakeSureImageUrlsAreValid(ProductData product, Action<bool> onComplete)
        {
            // Valid URLs are answered false at once, without any request.
            if (product.info.header.ImageUrlsAreValid())
            {
                onComplete(false);
                return;
            }

            //refresh inspirational builds and building instructions
            product.ClearData();
            // Cached builds and instructions have just been dropped, and the header is now fetched
            // again by product number.
            GetProductHeader(product.info.header.productNumber, header =>
            {
                // True means a refresh was attempted; it is reported even when the header comes
                // back null.
                onComplete(true);
            });

        }

        public void GetProductInspirationalBuild(string productNumber, int index,
            Action<string, int, InspirationalBuild> callback)
        {
            ProductData product = productManager.GetProduct(productNumber);
            if (product == null)
            {
                callback(productNumber, index, null);
                return;
            }

            // Returned as stored; no download or URL check happens here.
            InspirationalBuild insp = product.GetInspirationalBuild(index);
            callback(productNumber, index, insp);
            return;
        }

        public void GetProductInspirationalBuildImage(string productNumber, int buildIndex, int imageIndex,
            Action<string, int, int, Sprite> callback)
        {
            if (callback == null)
            {
                return;
            }

            ProductData product = productManager.GetProduct(productNumber);
            if (product == null)
            {
                callback(productNumber, buildIndex, imageIndex, null);
                return;
            }

            InspirationalBuild inspBuild = product.GetInspirationalBuild(buildIndex);
            if (inspBuild == null)
            {
                callback(productNumber, buildIndex, imageIndex, null);
                return;
            }
            
            Sprite image = inspBuild.GetImage(imageIndex);
            // A cached image is returned directly; only a missing one triggers the URL check and a
            // download.
            if (image != null)
            {
                callback(productNumber, buildIndex, imageIndex, image);
                return;
            }

            MakeSureImageUrlsAreValid(product, refreshed =>
            {
                // Read after the refresh so the new URL is used; buildIndex counts only the builds
                // with images, as the packed header counts do. Indices are not range-checked here.
                InspirationBuildModel inspirationBuild = Array.FindAll(product.info.header.productInfoModel.InspirationalBuilds,
                    build => build.Images != null && build.Images.Length > 0)[buildIndex];
                productProvider.GetImageAsync(productNumber,inspirationBuild.Images[imageIndex].Url, (id, img) =>
                {
                    // The downloaded sprite, which may be null, is cached on the build object that
                    // was obtained before the refresh.
                    inspBuild.SetImage(imageIndex, img);
                    callback(id, buildIndex, imageIndex,img);
                },false);
            });

        }

        public void GetProductBuildingInstructions(string productNumber, int index,
            Action<string, int, BuildingInstructions> callback)
        {
            if (callback == null)
            {
                return;
            }

            ProductData product = productManager.GetProduct(productNumber);
            if (product == null)
            {
                callback(productNumber, index, null);
                return;
            }

            BuildingInstructions buildInstr = product.GetBuildingInstructions(index);
            if (buildInstr == null)
            {
                callback(productNumber, index, null);
                return;
            }

            if (buildInstr.image == null)
            {
                // Only indices within the header's instruction count can have a thumbnail to
                // fetch; any other index is answered with null.
                if (index < product.info.header.buildingInstructionsCount)
                {
                    // This URL is read after the refresh, so the download uses the updated URL.
                    MakeSureImageUrlsAreValid(product, refreshed =>
                    {
                        // A failed refresh leaves the count at 0.
                        if (index >= product.info.header.buildingInstructionsCount)
                        {
                            callback(productNumber, index, null);
                            return;
                        }
                        string buildInstrImageUrl = product.info.header.productInfoModel.BuildingInstructions[index].Thumbnail.Url;
                        productProvider.GetImageAsync(productNumber, buildInstrImageUrl, (id, image) =>
                        {
                            // Stored on the instructions object obtained before the refresh, so
                            // later calls find the image cached.
                            buildInstr.image = image;
                            callback(id, index, buildInstr);
                        },false);
                    });
                    return;
                }

                callback(productNumber, index, null);
                return;
            }

            // An image that is already present is returned without any request.
            callback(productNumber, index, buildInstr);
        }

        /// <summary>
        /// 清楚所有产品图片资源
        /// </summary>
        /// <param name="productNumber">产品编号</param>
        /// <returns></returns>
        public int FreeProductImages(string productNumber)
        {
            ProductData product = productManager.GetProduct(productNumber);
            if (product == null)
            {
                // Returns how many images were released; an unknown product releases none.
                return 0;

            }
            return product.ReleaseImages();
        }

        public void FreeAllProductImages(string exceptProduct = "")
        {
            int cnt = productManager.ReleaseProductImages(exceptProduct);
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // nothing more is started after destruction. The release above has still run.
            if (this == null)
                return;

            // Assets are unloaded only when at least one image was released and the component is
            // enabled.
            if (cnt > 0 && this.enabled)
            {
                StartCoroutine(ReleaseUnusedAssets());
            }
        }

        IEnumerator ReleaseUnusedAssets()
        {
            GC.Collect();
            // Waits for the unload operation to finish before the coroutine ends.
            yield return Resources.UnloadUnusedAssets();
        }

        public static void CheckNetworkConnection()
        {
            // A static entry point for other code; it needs Instance, which Awake sets.
            Instance.WebRequestError();
        }

        private void WebRequestError()
        {
            //if we are not initializing, it means we were using the stored data, and we got a request error. We are going offline again
            initializing = true;

            // Before the first online initialization, listeners are told at once, and the
            // connectivity check below may tell them a second time for the same error.
            if (!initialized && onNetworkConnectionError != null)
            {
                onNetworkConnectionError();
            }

            // After initialization, listeners are told only when the check finds the connection
            // inactive.
            connectionChecker.CheckConnectivity(active =>
            {
                if (!active)
                {
                    if (onNetworkConnectionError != null)
                    {
                        onNetworkConnectionError();
                    }
                }
            });
        }

        /// <summary>
        /// 获取资源缓存对象
        /// </summary>
        public AssetCacher GetAssetCacher()
        {
            // Looked up lazily. If no AssetCacher is attached, null is returned and the lookup
            // repeats on the next call.
            if (assetCacher == null)
            {
                assetCacher = GetComponent<AssetCacher>();
            }

            return assetCacher;
        }

        public static string GetFilename(string path)
        {
            // The later of the last backslash and last slash wins: with a backslash at index 3 and
            // a slash at index 1, the name starts at index 4. With neither separator both are -1,
            // and the whole path is returned.
            int lastIndex = path.LastIndexOf("\\");
            int lastIndex2 = path.LastIndexOf("/");
            if (lastIndex2 > lastIndex)
            {
                lastIndex = lastIndex2;
            }
            //get only the file name
            return path.Substring(lastIndex + 1);
        }

        public static string ImageResizeUrl(string url, int imageWidth)
        {
            string resizedUrl = "https://image-resizer.example/resize?";
            // Appends the width and the original URL as query parameters, so a width of 256 gives
            // width=256 followed by &imageUrl= and the URL.
            return resizedUrl + "width=" + imageWidth + "&imageUrl=" + url;
        }
        public static void SaveCacheFileSaveDateInfo(CacheFilesSaveDateInfo data, bool saveToResources = false)
        {
            
            // A null record writes nothing.
            if (data == null)
            {
                return;
            }

            string filedata = JsonUtility.ToJson(data);
            if (saveToResources)
            {
                // The ".." cancels PreCachedData, so the file lands at Resources/filePath.json
                // under the data path. That is where Resources.Load(data.filePath) in
                // LoadCacheFileSaveDateInfo reads it.
                File.WriteAllText(Application.dataPath + "/FendaNor/Resources/PreCachedData/" +"../"+ data.filePath + ".json", filedata);
                return;
            }
            // Otherwise filePath is used as a full file path, with no extension added.
            File.WriteAllText(data.filePath, filedata);
        }

        public static bool LoadCacheFileSaveDateInfo(CacheFilesSaveDateInfo data, bool loadFromResources = false)
        {

            if (data == null)
            {
                return false;
            }

            string filedata;
            if (loadFromResources)
            {
                // Resources paths take no extension, which matches the ".json" added when saving
                // to resources.
                TextAsset rDatatAsset = Resources.Load<TextAsset>(data.filePath);
                if (rDatatAsset != null)
                {
                    filedata = rDatatAsset.text;

                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!File.Exists(data.filePath))
                {
                    return false;
                }
                filedata = File.ReadAllText(data.filePath);
            }
            // Fields present in the JSON replace those of the passed object, so data is filled in
            // place rather than returned as a new object.
            JsonUtility.FromJsonOverwrite(filedata, data);
            return true;
        }

        /// <summary>
        /// Assigned in Awake and null until then.
        /// </summary>
        public static CultureInfo DateTimeSerializationCulture;

        public static int CompareCacheFilesEntry(
            CacheFilesSaveDateInfo data1,
            CacheFilesSaveDateInfo data2,
            string key)
        {
            string val1 = data1.GetSaveDate(key);
            string val2 = data2.GetSaveDate(key);

            // Equal strings, including two nulls, compare as equal without any parsing.
            if (val1 == val2)
            {
                return 0;
            }

            // A record that has a date sorts before one that has none.
            if (!string.IsNullOrEmpty(val1) && string.IsNullOrEmpty(val2))
            {
                return -1;
            }

            if (string.IsNullOrEmpty(val1) && !string.IsNullOrEmpty(val2))
            {
                return 1;
            }


            DateTime dt1;
            DateTime dt2;
            // Newer dates sort first, so a later dt1 gives -1.
            if (DateTime.TryParse(val1, DateTimeSerializationCulture, DateTimeStyles.None, out dt1) &&
                DateTime.TryParse(val2, DateTimeSerializationCulture, DateTimeStyles.None, out dt2))
            {
                if (dt1 > dt2)
                {
                    return -1;
                }

                if (dt1 < dt2)
                {
                    return 1;
                }
            }

            // Equal dates, or a value that fails to parse, give 0.
            return 0;
        }

    }
}
