/*
 * Keeps the app's list of themes and fills in their logo, cover image and background sprites. Two
 * lists are used: `themes` is what callers get, and `tempThemes` is filled by a background server
 * fetch. GetThemesCo swaps that second list in once the fetch is finished. Themes are first read
 * from a per-culture JSON file in persistent storage, seeded from Resources pre-cached data, and
 * refreshed from the server when a theme reports it needs updating. Images, then logos, then
 * backgrounds are downloaded through ProductProvider, each step started from the previous one's
 * callback. The flags fetchingThemes, settingUpThemes and abortFetchAndClearData tie these
 * callback chains to Clear and GetThemes, and Init must run first because it sets the save path
 * and loads the save-date records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using LEGO.CollectAndBuild.RDS.AssetCache;

using LEGO.CollectAndBuild.RDS.ProductRegistration;
using Newtonsoft.Json.Linq;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild.RDS
{
    /// <summary>
    /// Awake reads the ProductProvider from this same GameObject, and this attribute makes sure it
    /// exists.
    /// </summary>
    [RequireComponent(typeof(ProductProvider))]
    public class ThemeManager : MonoBehaviour
    {
        /// <summary>
        /// List handed to callers. SwitchThemeBuffers and ReadSavedDataFromStorage replace it as a
        /// whole rather than editing it.
        /// </summary>
        private List<ThemeInfo> themes = new List<ThemeInfo>();
        /// <summary>
        /// Staging list filled by UpdateThemesAndRelatedImagesFromServer while `themes` stays in
        /// use. GetThemesCo swaps it in only when fetchingThemes is false and it is not empty.
        /// </summary>
        private List<ThemeInfo> tempThemes = new List<ThemeInfo>();
        /// <summary>
        /// Limit on requests in flight inside one image coroutine. Each coroutine counts only its
        /// own started downloads and waits a frame while that count is at this limit.
        /// </summary>
        [SerializeField]
        protected const int maxSimultaneousDownloads = 5;

        protected ProductProvider productProvider;
        /// <summary>
        /// Both service references are public and set from outside. The culture returned by the
        /// registration service decides which storage file is read and written.
        /// </summary>
        public ProductRegistrationService productRegistrationService;
        public RemoteDataService remoteDataService;

        /// <summary>
        /// True from the start of a server fetch until it completes or aborts. It blocks a second
        /// fetch and delays the buffer switch.
        /// </summary>
        private bool fetchingThemes = false;
        /// <summary>
        /// Raised by Clear while a fetch or setup is running. The running chain sees it at its next
        /// check, calls ThemeFetchAborted, which clears it, and GetThemesCo waits until it is
        /// false.
        /// </summary>
        private bool abortFetchAndClearData = false;
        public bool settingUpThemes = false;
        /// <summary>
        /// Set by RegisterThemes whenever a theme is added or changed. Callers reset it before
        /// registering, and UpdateThemesInfo saves to storage only when it ends up true.
        /// </summary>
        private bool themeInfoChanged = false;

        //path used for caching theme data in this device
        private string dataPath = "/cacheData";
        /// <summary>
        /// Full directory under Application.persistentDataPath, built in Init.
        /// </summary>
        private string saveLocation;
        // This is the path where the cache prefill of assets are located
        private string resourcesPreCachePath = "PreCachedData";
        private bool savingToStorage = false;
        /// <summary>
        /// Joined with the culture to make one key, for example "themes_zh-cn". That key names the
        /// storage file (plus ".json"), the Resources asset and the save-date entry.
        /// </summary>
        private string filePrefix = "themes_";

        /// <summary>
        /// Save-date records for the storage copy and the bundled Resources copy.
        /// ReadSavedDataFromStorage compares them per file to pick which JSON to read.
        /// </summary>
        private CacheFilesSaveDateInfo storageCacheFilesSaveDateInfo;
        private CacheFilesSaveDateInfo resourcesCacheFilesSaveDateInfo;

        private void Awake()
        {
            productProvider = GetComponent<ProductProvider>();
        }

        /// <summary>
        /// Call before ReadSavedDataFromStorage or SaveDataToStorage, since both depend on
        /// saveLocation and storageCacheFilesSaveDateInfo.
        /// </summary>
        public void Init()
        {
            saveLocation = Application.persistentDataPath + dataPath;
            if (!Directory.Exists(saveLocation)) { Directory.CreateDirectory(saveLocation); }

            storageCacheFilesSaveDateInfo = new CacheFilesSaveDateInfo();
            string filename = saveLocation + "/" + "ThemeFilesSaveDateInfo.json";
            storageCacheFilesSaveDateInfo.filePath = filename;
            RemoteDataService.LoadCacheFileSaveDateInfo(storageCacheFilesSaveDateInfo);
            // Assigned again after the load so that filePath holds the storage path even if the
            // load replaced it.
            storageCacheFilesSaveDateInfo.filePath = filename;

                resourcesCacheFilesSaveDateInfo = new CacheFilesSaveDateInfo();
            // No ".json" extension here, matching the Resources.Load paths this class uses for
            // pre-cached data.
            resourcesCacheFilesSaveDateInfo.filePath = resourcesPreCachePath + "/" + "ThemeFilesSaveDateInfo";
            RemoteDataService.LoadCacheFileSaveDateInfo(resourcesCacheFilesSaveDateInfo, true);
        }


        public int GetThemeCount(List<ThemeInfo> themeList = null)
        {
            if (themeList == null)
                themeList = themes;

            return themeList.Count;
        }

        /// <summary>
        /// A second Clear while the abort flag is already raised does nothing. If work is running,
        /// only the flag is raised, and the data is cleared later by the running chain.
        /// </summary>
        public void Clear()
        {
            if (abortFetchAndClearData)
                return;

            if (fetchingThemes || settingUpThemes)
            {
                abortFetchAndClearData = true;
                return;
            }

            ClearThemeData();
        }

        /// <summary>
        /// Resets all three flags. clearData is false on the paths where a server request returned
        /// null, so the current themes survive a failed request.
        /// </summary>
        private void ThemeFetchAborted(bool clearData = true)
        {
            Debug.Log("Theme fetch aborted.");

            if (clearData)
                ClearThemeData();

            abortFetchAndClearData = false;
            fetchingThemes = false;
            settingUpThemes = false;
        }

        /// <summary>
        /// Products are released only for themes in `themes`. Entries in tempThemes are dropped
        /// without that call.
        /// </summary>
        private void ClearThemeData()
        {
            foreach (var theme in themes)
            {
                theme.ClearProducts();
            }

            themes.Clear();
            tempThemes.Clear();
        }

        public bool CanFetchThemes()
        {
            return !fetchingThemes;
        }

        /// <summary>
        /// Merges by ThemeId. A known theme is updated in place, an unknown one is appended, and a
        /// theme absent from the response stays in the list. The list is then sorted by name. This
        /// method never resets themeInfoChanged; it only sets it.
        /// </summary>
        public void RegisterThemes(GetThemesResponse themesRoot, List<ThemeInfo> themeList = null)
        {
            if (themesRoot == null)
                return;

            if (themeList == null)
                themeList = themes;

            foreach (var data in themesRoot.themes)
            {
                var theme = GetTheme(data.ThemeId, themeList);

                if (theme != null)
                {
                    if (theme.UpdateData(data))
                        themeInfoChanged = true;
                }
                else
                {
                    themeList.Add(new ThemeInfo(data));
                    themeInfoChanged = true;
                }
            }

            SortThemes(themeList);
        }

        /// <summary>
        /// Linear search that returns the first theme with a matching id, or null when there is
        /// none.
        /// </summary>
        public ThemeInfo GetTheme(string themeID, List<ThemeInfo> themeList = null)
        {
            if (themeList == null)
                themeList = themes;

            foreach (var theme in themeList)
            {
                if (theme.id == themeID)
                    return theme;
            }

            return null;
        }

        public void GetThemeLogos(Action callback, List<ThemeInfo> themeList = null, bool triggerError = true)
        {
            StartCoroutine(GetThemeLogosCo(callback, themeList, triggerError));
        }

        /// <summary>
        /// Works in two passes. The first counts themes with a logo url and no logo yet. The second
        /// starts their downloads and then waits until every callback has lowered the count.
        /// onCompleted therefore runs only after GetImageAsync has called back once for each
        /// request.
        /// </summary>
        private IEnumerator<WaitForEndOfFrame> GetThemeLogosCo(Action onCompleted, List<ThemeInfo> themeList = null, bool triggerError = true)
        {
            if (themeList == null)
                themeList = themes;

            int requestedThemesCount = 0;
            int startedDownloads = 0;
            string imageUrl;
            foreach (var theme in themeList)
            {
                imageUrl = theme.logoUrl;

                if (string.IsNullOrEmpty(imageUrl) || theme.logo != null)
                    continue;

                requestedThemesCount++;
            }

            // No yield has happened yet, so in this case onCompleted runs inside the GetThemeLogos
            // call itself.
            if (requestedThemesCount == 0)
            {
                onCompleted();
                yield break;
            }

            foreach (var theme in themeList)
            {
                imageUrl = theme.logoUrl;

                if (string.IsNullOrEmpty(imageUrl) || theme.logo != null)
                    continue;

                while (startedDownloads >= maxSimultaneousDownloads)
                {
                    yield return null;
                }

                startedDownloads++;
                // Waiting for end of frame after each start means at most one new request is
                // started per frame.
                yield return new WaitForEndOfFrame();

                ResourcesToAssetCache.Instance.CheckURLAgainstCache(imageUrl );

                productProvider.GetImageAsync(theme.id, imageUrl, (string themeID, Sprite sprite) =>
                {
                    // Cleared even when the download fails, so a failed logo is not marked as
                    // changed any more.
                    theme.logoUrlChanged = false;
                    if (sprite != null && sprite.texture != null)
                    {
                        //we resize the logos to 330 pixels height
                        var width = Mathf.RoundToInt((330f / sprite.texture.height)*sprite.texture.width);
                        textureScaler(sprite.texture, width, 330);

                        // Apply(false, true) uploads the pixels without mipmaps and drops the
                        // CPU-side copy. The texture can no longer be read after this, so resizing
                        // has to happen before it.
                        sprite.texture.Compress(true);
                        sprite.texture.Apply(false, true);

                        // The new sprite covers the whole resized texture at 100 pixels per unit.
                        // Destroying the downloaded Sprite object leaves its texture alive for
                        // this new sprite.
                        theme.logo = Sprite.Create(sprite.texture, new Rect(0,0,width, 330), new Vector2(0.5f, 0.5f), 100, 1, SpriteMeshType.FullRect, Vector4.zero);
                        UnityEngine.Object.Destroy(sprite);

                    }
                    // Both counters drop whether or not a sprite arrived, which keeps the throttle
                    // and the final wait moving.
                    requestedThemesCount--;
                    startedDownloads--;
                }, false, triggerError);
            }

            while (requestedThemesCount > 0)
                yield return new WaitForEndOfFrame();

            onCompleted();
        }

        public void GetThemeBackgrounds(Action callback, List<ThemeInfo> themeList = null, bool triggerError = true)
        {
            StartCoroutine(GetThemeBackgroundsCo(callback, themeList, triggerError));
        }

        /// <summary>
        /// Same two-pass scheme as the logo coroutine. Backgrounds are not resized and use 50
        /// pixels per unit, and GetImageAsync gets true instead of false as its fourth argument.
        /// </summary>
        private IEnumerator<WaitForEndOfFrame> GetThemeBackgroundsCo(Action onCompleted, List<ThemeInfo> themeList = null, bool triggerError = true)
        {
            if (themeList == null)
                themeList = themes;

            int requestedThemesCount = 0;
            int startedDownloads = 0;
            string imageUrl;
            foreach (var theme in themeList)
            {
                imageUrl = theme.backgroundUrl;

                if (string.IsNullOrEmpty(imageUrl) || theme.background != null)
                    continue;

            // Under RemoteDataService.LowMemory, a theme is left out of the count, its background
            // is set to null and its changed flag is cleared.
            if (RemoteDataService.LowMemory)
                {
                    theme.backgroundUrlChanged = false;
                    theme.background = null;
                    continue;             
                }
                else
                {
                    requestedThemesCount++;
                }
            }

            if (requestedThemesCount == 0)
            {
                onCompleted();
                yield break;
            }

            foreach (var theme in themeList)
            {
                imageUrl = theme.backgroundUrl;

                if (string.IsNullOrEmpty(imageUrl) || theme.background != null)
                    continue;

                while (startedDownloads >= maxSimultaneousDownloads)
                {
                    yield return null;
                }

                startedDownloads++;
                yield return new WaitForEndOfFrame();
                ResourcesToAssetCache.Instance.CheckURLAgainstCache(imageUrl);


                productProvider.GetImageAsync(theme.id, imageUrl, (string themeID, Sprite sprite) =>
                {
                    if (sprite != null && sprite.texture != null)
                    {
                        // Unlike logos and images, the changed flag is cleared only on success, so
                        // a failed background stays flagged.
                        theme.backgroundUrlChanged = false;
                        sprite.texture.Compress(true);
                        sprite.texture.Apply(false, true);

                        theme.background = Sprite.Create(sprite.texture, new Rect(0, 0, sprite.texture.width, sprite.texture.height), new Vector2(0.5f, 0.5f), 50, 1, SpriteMeshType.FullRect, Vector4.zero);
                        UnityEngine.Object.Destroy(sprite);
                    }

                    startedDownloads--;
                    requestedThemesCount--;
                }, true, triggerError);
            }

            while (requestedThemesCount > 0)
                yield return new WaitForEndOfFrame();

            onCompleted();
        }

        public void GetThemeImages(Action callback, List<ThemeInfo> themeList = null, bool triggerError = true)
        {
            StartCoroutine(GetThemeImagesCo(callback, themeList, triggerError));
        }

        private IEnumerator<WaitForEndOfFrame> GetThemeImagesCo(Action onCompleted, List<ThemeInfo> themeList = null, bool triggerError = true)
        {
            if (themeList == null)
                themeList = themes;

            int requestedThemesCount = 0;
            int startedDownloads = 0;
            string imageUrl;
            foreach (var theme in themeList)
            {
                imageUrl = theme.imageUrl;

                if (string.IsNullOrEmpty(imageUrl) || theme.image != null)
                    continue;

                requestedThemesCount++;
            }

            // Total kept fixed for the progress callback while requestedThemesCount counts down.
            int imagesCount = requestedThemesCount;
            if (requestedThemesCount == 0)
            {
                onCompleted();
                yield break;
            }

            foreach (var theme in themeList)
            {
                imageUrl = theme.imageUrl;

                if (string.IsNullOrEmpty(imageUrl) || theme.image != null)
                    continue;

                while (startedDownloads >= maxSimultaneousDownloads)
                {
                    yield return null;
                }

                startedDownloads++;
                yield return new WaitForEndOfFrame();
                ResourcesToAssetCache.Instance.CheckURLAgainstCache(imageUrl);

                productProvider.GetImageAsync(theme.id, imageUrl, (string themeID, Sprite sprite) =>
                {
                    theme.imageUrlChanged = false;
                    if (sprite != null && sprite.texture != null)
                    {

                            //resize the theme texture to 336x448 if its width is not already 336
                            if (sprite.texture.width != 336)
                            {
                                textureScaler(sprite.texture, 336, 448);

                                sprite.texture.Compress(true);
                                sprite.texture.Apply(false, true);

                                theme.image = Sprite.Create(sprite.texture, new Rect(0, 0, 336, 448), new Vector2(0.5f, 0.5f), 100, 1, SpriteMeshType.FullRect, Vector4.zero);
                                UnityEngine.Object.Destroy(sprite);

                            }else{
                         
                                sprite.texture.Compress(true);
                                sprite.texture.Apply(false, true);

                                // Here the downloaded sprite itself becomes the theme image, so it
                                // is not destroyed as it is in the resize branch.
                                theme.image = sprite;
                            }
                    
                    }

                    requestedThemesCount--;
                    startedDownloads--;
                    // Reports finished and total counts. For example, with 4 images, the first
                    // callback sends (1, 4) and the last sends (4, 4).
                    remoteDataService.onLoadThemesProgress?.Invoke(imagesCount - requestedThemesCount, imagesCount);
                }, false, triggerError);
            }

            while (requestedThemesCount > 0)
                yield return new WaitForEndOfFrame();

            onCompleted();
        }
/// <summary>
/// Scales on the GPU. The source is blitted into a temporary render target of the target size, the
/// Texture2D is resized, and the pixels are read back. ReadPixels changes only the CPU copy, so
/// callers must call Apply afterwards.
/// </summary>
private void textureScaler(Texture2D texture, int targetWidth, int targetHeight){
           
        RenderTexture rt = RenderTexture.GetTemporary(targetWidth, targetHeight);
        Graphics.Blit(texture, rt);
        texture.Resize(targetWidth, targetHeight);
        // The previously active render target is saved and put back, so other rendering is not
        // left pointing at the temporary one.
        RenderTexture temp = RenderTexture.active;
        RenderTexture.active = rt;
        texture.ReadPixels(new Rect(0,0,targetWidth,targetHeight), 0,0);
        RenderTexture.active = temp;
        RenderTexture.ReleaseTemporary(rt);
    }
        /// <summary>
        /// One theme needing an update triggers a single UpdateThemesInfo for the whole list, and
        /// onComplete is still called exactly once. With an empty list it is called at once.
        /// </summary>
        private void MakeSureThemeInfoIsValid(Action onComplete)
        {
            foreach (var theme in themes)
            {
                if (theme.NeedsUpdating())
                {
                    UpdateThemesInfo(() => { onComplete?.Invoke(); });
                    return;
                }
            }

            onComplete?.Invoke();
        }

        /// <summary>
        /// Chain run once settingUpThemes is raised: read storage, refresh from the server if
        /// needed, then images, logos and backgrounds one after another. An abort raised meanwhile
        /// is handled only at the end, and only if no server fetch owns it. In that case onComplete
        /// receives the list after ThemeFetchAborted has emptied it.
        /// </summary>
        public void SetupThemesFromStorage(Action<List<ThemeInfo>> onComplete)
        {
            settingUpThemes = true;

            ReadSavedDataFromStorage();

            MakeSureThemeInfoIsValid(
            () => {
                if (GetThemeCount() > 0)
                    GetThemeImages(
                        () => {
                            GetThemeLogos(
                                () => {
                                    GetThemeBackgrounds(
                                        () => {
                                            settingUpThemes = false;
                                            if (abortFetchAndClearData && !fetchingThemes) ThemeFetchAborted();
                                            onComplete(themes);
                                        });
                                });
                        });
                else
                {
                    settingUpThemes = false;
                    if (abortFetchAndClearData && !fetchingThemes) ThemeFetchAborted();
                    onComplete(themes);
                }
            });
        }

        public void GetThemes(Action<List<ThemeInfo>> onComplete)
        {
            StartCoroutine(GetThemesCo(onComplete));
        }

        /// <summary>
        /// Waits out any pending abort and any setup in progress. It then adopts a finished server
        /// fetch before deciding what to return.
        /// </summary>
        private IEnumerator<WaitForEndOfFrame> GetThemesCo(Action<List<ThemeInfo>> onComplete)
        {
            while (abortFetchAndClearData)
            {
                yield return new WaitForEndOfFrame();
            }

            while (settingUpThemes)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!fetchingThemes && tempThemes.Count > 0)
                SwitchThemeBuffers();

            // One theme without an image is enough to discard the whole list and rebuild it from
            // storage. This also covers an empty list.
            if (GetThemeCount() > 0)
            {
                //make sure you have images before you use them in the UI
                bool haveAllImages = true;
                foreach (var theme in themes)
                {
                    if (theme.image == null)
                    {
                        haveAllImages = false;
                        break;
                    }
                }

                if (!haveAllImages)
                {
                    ClearThemeData();
                    SetupThemesFromStorage(onComplete);
                }
                else
                    onComplete?.Invoke(themes);
            }
            else
            {
                SetupThemesFromStorage(onComplete);
            }
        }

        /// <summary>
        /// Refreshes `themes` itself rather than the staging list, with error callbacks off. A null
        /// themes reply ends the step without changes. A null configuration only skips the
        /// background URLs.
        /// </summary>
        private void UpdateThemesInfo(Action onComplete, bool saveInStorage = true)
        {
            productRegistrationService.GetThemesInfo(response =>
            {
                if (response == null)
                {
                    onComplete?.Invoke();
                    return;
                }

                themeInfoChanged = false;

                RegisterThemes(response as GetThemesResponse);

                productRegistrationService.GetAppConfiguration(config =>
                {
                    SetThemeBackgroundUrls(config);

                    if (themeInfoChanged && saveInStorage)
                        SaveDataToStorage();

                    remoteDataService.MarkThemeDataAsUpdatedThisSession();

                    onComplete?.Invoke();
                }, false);
            }, false);
        }

        /// <summary>
        /// Matches by id. Images carried over here are skipped by the later download passes, which
        /// fetch only when the image is null.
        /// </summary>
        private void CopyImagesFromThemesToTempThemes()
        {
            foreach (var tempTheme in tempThemes)
            {
                var theme = GetTheme(tempTheme.id, themes);
                if (theme != null)
                    tempTheme.CopyImagesFrom(theme);
            }
        }

        /// <summary>
        /// Products move by id from the old list to the new one, so a theme missing from the new
        /// list loses them with the old list. The staging list becomes live, a fresh empty staging
        /// list is made, and the new list is written to storage.
        /// </summary>
        private void SwitchThemeBuffers()
        {
            foreach (var theme in themes)
            {
                var tempTheme = GetTheme(theme.id, tempThemes);
                if (tempTheme != null)
                    tempTheme.CopyProductsFrom(theme);
            }

            themes = tempThemes;
            tempThemes = new List<ThemeInfo>();

            System.GC.Collect();

            SaveDataToStorage();
        }

        /// <summary>
        /// Background refresh into tempThemes while `themes` keeps serving callers. Each async step
        /// checks the abort flag before going on. A null themes reply or a null configuration ends
        /// the fetch without clearing the data, leaving tempThemes with whatever was already
        /// registered.
        /// </summary>
        public void UpdateThemesAndRelatedImagesFromServer(ProductRegistrationService prodRegService)
        {
            if (fetchingThemes)
                return;

            if (tempThemes == null)
                tempThemes = new List<ThemeInfo>();
            else
                tempThemes.Clear();

            fetchingThemes = true;

            prodRegService.GetThemesInfo(response =>
             {
                 if (response == null)
                 {
                     ThemeFetchAborted(false);
                     return;
                 }

                 if ( abortFetchAndClearData)
                 {
                     ThemeFetchAborted(true);
                     return;
                 }

                 themeInfoChanged = false;

                 // themeInfoChanged was reset just above, so it now reflects only this response.
                 RegisterThemes(response as GetThemesResponse, tempThemes);
                 CopyImagesFromThemesToTempThemes();

                 // If the response gave no themes, no downloads start and tempThemes stays empty,
                 // so GetThemesCo will not switch buffers.
                 if (GetThemeCount(tempThemes) > 0)
                     GetThemeImages(
                         () =>
                         {
                             if (abortFetchAndClearData)
                             {
                                 ThemeFetchAborted(true);
                                 return;
                             }
                             GetThemeLogos(
                                () =>
                                {
                                    if (abortFetchAndClearData)
                                    {
                                        ThemeFetchAborted(true);
                                        return;
                                    }
                                    prodRegService.GetAppConfiguration(config =>
                                    {
                                        if (config == null)
                                        {
                                            ThemeFetchAborted(false);
                                            return;
                                        }

                                        if (abortFetchAndClearData)
                                        {
                                            ThemeFetchAborted();
                                            return;
                                        }

                                        // Background URLs arrive only in the app configuration, so
                                        // they are applied to the staging list just before its
                                        // backgrounds are downloaded.
                                        bool changed = SetThemeBackgroundUrls(config, tempThemes);
                                        if (changed)
                                            themeInfoChanged = true;

                                        GetThemeBackgrounds(
                                            () =>
                                            {
                                                if (abortFetchAndClearData)
                                                {
                                                    ThemeFetchAborted(true);
                                                    return;
                                                }

                                                remoteDataService.MarkThemeDataAsUpdatedThisSession();

                                                // Clearing this flag marks the staging list as
                                                // ready. GetThemesCo swaps it in on its next call.
                                                fetchingThemes = false;
                                            }, tempThemes, false);
                                    }, false);
                                }, tempThemes, false);
                        }, tempThemes, false);
                 else
                 {
                     if (abortFetchAndClearData)
                     {
                         ThemeFetchAborted(true);
                         return;
                     }
                     fetchingThemes = false;
                 }
             }, false);
        }

        private void SortThemes(List<ThemeInfo> themeList)
        {
            // Orders by name with string.CompareTo, a culture-sensitive comparison.
            themeList.Sort((t1, t2) => t1.name.CompareTo(t2.name));
        }

        /// <summary>
        /// Looks up "configuration" then "assets" in the config JSON, using a key made from the
        /// theme id. For example, id "ab-12-cd" gives "bg_ab12cd". Missing keys are skipped.
        /// Returns true if any SetBackgroundUrl call reported a change.
        /// </summary>
        public bool SetThemeBackgroundUrls(object appConfigObj, List<ThemeInfo> themesList = null)
        {
            if (appConfigObj == null)
                return false;

            if (themesList == null)
                themesList = themes;

            bool themeBackgroundUrlChanged = false;
            var appConfig = appConfigObj as JObject;
            var assetsJson = appConfig["configuration"]["assets"];
            foreach (var t in themesList)
            {
                //theme id's don't have '-' in the json
                var assetID = "bg_" + t.id.Replace("-", "");
                if (assetsJson[assetID] != null)
                {
                    var changed = t.SetBackgroundUrl(assetsJson[assetID].Value<string>());
                    if (changed) themeBackgroundUrlChanged = true;
                }
            }
            return themeBackgroundUrlChanged;
        }

        /// <summary>
        /// Overwrites the bundled-copy save dates with the storage ones, then saves them using the
        /// true flag.
        /// </summary>
        public void CopyCacheFilesSaveDataFromStorageToResources()
        {
            resourcesCacheFilesSaveDateInfo.CopyFrom(storageCacheFilesSaveDateInfo);

            RemoteDataService.SaveCacheFileSaveDateInfo(resourcesCacheFilesSaveDateInfo, true);
        }

        /// <summary>
        /// Seeds the storage file from the bundled asset when it is missing. If there is still no
        /// file, it returns and leaves `themes` unchanged.
        /// </summary>
        public void ReadSavedDataFromStorage()
        {
            var culture = productRegistrationService.GetCultureParam();

            if (!Directory.Exists(saveLocation))
            {
                Directory.CreateDirectory(saveLocation);
            }

            string languageFilePrefix = filePrefix + culture;
            string filename = saveLocation + "/" + languageFilePrefix + ".json";

            if (!File.Exists(filename))
            {
                TextAsset preCachedData = Resources.Load<TextAsset>(resourcesPreCachePath + "/" + languageFilePrefix);
                if (preCachedData != null) File.WriteAllText(filename, preCachedData.text);
            }

            if (!File.Exists(filename))
            {
                return;
            }

            string jsontext;
            // A result of zero or less reads the storage file. A positive result prefers the
            // bundled text and falls back to the storage file when no bundled asset exists.
            if (RemoteDataService.CompareCacheFilesEntry(storageCacheFilesSaveDateInfo, resourcesCacheFilesSaveDateInfo, languageFilePrefix) <= 0)
            {
                jsontext = File.ReadAllText(filename);
            }
            else
            {
                TextAsset preCachedData = Resources.Load<TextAsset>(resourcesPreCachePath + "/" + languageFilePrefix);
                
                if (preCachedData != null)
                {
                    jsontext = preCachedData.text;
                }
                else
                {
                    jsontext = File.ReadAllText(filename);
                }
            }
            ThemesListContainer themesList = new ThemesListContainer();

            bool failed = false;


            try
            {
                JsonUtility.FromJsonOverwrite(jsontext, themesList);
            }
            catch (Exception)
            {
                failed = true;
            }

            // This handles the overload where we fill the devices disk so the database never saves. In this case we revert back to the precom build prefilled database to retain functionality.
            if (failed)
            {
                TextAsset preCachedData = Resources.Load<TextAsset>(resourcesPreCachePath + "/" + languageFilePrefix);
                if (preCachedData == null)
                    return;
                File.WriteAllText(filename, preCachedData.text);
                jsontext = File.ReadAllText(filename); ;
                JsonUtility.FromJsonOverwrite(jsontext, themesList);
            }

            // Replaces the list reference outright. tempThemes is not touched.
            themes = themesList.themes;

            themesList = null;
            SortThemes(themes);
        }

        /// <summary>
        /// Synchronous write of `themes` to the culture's file, followed by a save-date entry under
        /// the same key. savingToStorage blocks a nested call made during the write.
        /// </summary>
        public void SaveDataToStorage()
        {
            if (savingToStorage)
                return;

            if (!Directory.Exists(saveLocation))
            {
                Directory.CreateDirectory(saveLocation);
            }

            savingToStorage = true;

            var culture = productRegistrationService.GetCultureParam();
            var containerJson = JsonUtility.ToJson(new ThemesListContainer() { themes = themes });
            File.WriteAllText(saveLocation + "/" + filePrefix + culture + ".json", containerJson);

            // Update the file's settings that we refreshed it now
            storageCacheFilesSaveDateInfo.SetFilenameSaveDate(filePrefix + culture, DateTime.Now.ToString(RemoteDataService.DateTimeSerializationCulture));

            RemoteDataService.SaveCacheFileSaveDateInfo(storageCacheFilesSaveDateInfo);
            savingToStorage = false;
        }


        /// <summary>
        /// Sums the counts each theme reports. If this leaves any theme image null, the next
        /// GetThemes rebuilds the list from storage.
        /// </summary>
        public int ReleaseImages()
        {
            int releasedCount = 0;

            foreach (var theme in themes)
            {
                releasedCount += theme.ReleaseImages();
            }

            return releasedCount;
        }

    }




     
}
