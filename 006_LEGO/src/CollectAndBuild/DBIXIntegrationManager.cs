/*
 * Hands the app's screen over to the DBIX building-guide module for one SKU, hands it back
 * afterwards, and reads saved building progress for the app's own use. Start waits until
 * IntegrationHubManager reports Initialized, then downloads a configuration text that DBIXManager
 * later pulls through its two configuration events. StartDBIX creates or reuses a DBIXManager,
 * hides the app's UI and rotates to landscape. After a fixed wait it calls LoadSku, and
 * DbixInitializationDone then opens either one submodel path directly or the guide's own start.
 * OnDBIXExit reverses this in ExitDBIXCo, disposing the manager so the next start builds a new
 * one, and raises OnDBIXExitEvent last.
 */
using LEGO.Core;
using LEGO.Core.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LEGO.Core.Utilities;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.DBIX;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LEGO.DBIX.UI;
using LEGO.Core.ProductRegistration;
using LEGO.DBIX.Model;

namespace LEGO.CollectAndBuild
{
    using DBIX;
    using UnityEngine.EventSystems;

    public class DBIXIntegrationManager : MonoBehaviour
    {
        /// <summary>
        /// Raised at the very end of ExitDBIXCo, after the app's camera, UI and bottom strip are
        /// back; the delegate is static, so its listeners outlive any one instance.
        /// </summary>
        public static Action OnDBIXExitEvent;

        [SerializeField] protected BottomStrip bottomStrip = null;
        /// <summary>
        /// StartDBIXCo passes this one value as the config, model and resources load method.
        /// </summary>
        [SerializeField] protected LoadMethod LoadMethod;
        [SerializeField] protected WebBackend environment;
        [SerializeField] protected DBIXAppSettings dbixAppConfig = null;
        /// <summary>
        /// Overwritten in SetupDBIX with the parent of the manager's loading screen, or with null
        /// when that chain is missing a link.
        /// </summary>
        [SerializeField] GameObject dbixLoadingCanvas = null;
        [SerializeField] LoadingScreen dbixLoadingScreen = null;
        [SerializeField] GameObject llcCamera = null;
        [SerializeField] GameObject llcEventSystem = null;
        [SerializeField] GraphicRaycaster llcUIRaycaster = null;
        [SerializeField] GameObject llcDbixStartScreen = null;
        [SerializeField] Texture2D dbixLoadingBackgroundImage = null;

        /// <summary>
        /// isStartingDBIX drops StartDBIX calls until StartDBIXCo has called LoadSku; isExitingDBIX
        /// lets only one ExitDBIXCo run at a time.
        /// </summary>
        bool isStartingDBIX = false;
        bool isExitingDBIX = false;
        /// <summary>
        /// jumpToSubmodelBuilding, dbixSubmodel and dbixPath carry the request from StartDBIX to
        /// DbixInitializationDone, which runs later as LoadSku's callback.
        /// </summary>
        bool jumpToSubmodelBuilding = false;
        string dbixSubmodel = string.Empty;
        string dbixPath = string.Empty;

        protected DBIXManager dbixManager;

        /// <summary>
        /// Null until GetDBIXConfigJSON succeeds; until then DBIX receives null through
        /// GetDBIXConfig.
        /// </summary>
        protected string configurationText;

        /// <summary>
        /// Seconds waited after each orientation change, on start and on exit, before work
        /// continues.
        /// </summary>
        private float timeToWaitForScreenRotation = 1.5f;

        private static DBIXIntegrationManager instance;

        public static DBIXIntegrationManager Instance
        {
            get
            {
                // Falls back to a scene search when Awake has not run yet or the stored object was
                // destroyed, since Unity's null check treats destroyed objects as null.
                if (instance == null)
                {
                    instance = FindObjectOfType<DBIXIntegrationManager>();
                }

                return instance;
            }
        }

        private void Awake()
        {
            // Only the first instance to wake is stored; a later one leaves the stored reference
            // unchanged.
            if (instance == null)
            {
                instance = this;
            }

            // The app itself runs in portrait; only DBIX sessions switch to landscape.
            Screen.orientation = ScreenOrientation.Portrait;
        }

        protected void Start()
        {
            // DBIX is told it runs inside a host app before the configuration download starts.
            ModelSDK.LEGOApplication.StandaloneMode = false;
            StartCoroutine(BeginConfigXMLDownload());
        }

        // Make sure that all dependencies are met before we try to download configurations
        protected IEnumerator BeginConfigXMLDownload()
        {
            // Polls once per frame until IntegrationHubManager's Init has finished, so the locale
            // used by GetDBIXConfigJSON is set up by then.
            while (!IntegrationHubManager.Instance.Initialized)
            {
                yield return null;
            }

            StartCoroutine(GetDBIXConfigJSON("https://api.services.example/prod/api/v1/componentconfiguration"));
        }

        /// <summary>
        /// Handed to DBIX for both the configuration request and the SKU-exception request, so both
        /// get the same downloaded text.
        /// </summary>
        protected string GetDBIXConfig()
        {
            return this.configurationText;
        }

        protected string CollectExceptions(string configuration)
        {
            // Here you could implement a logic for custom SKU exception if needed
            return configuration;
        }

        #region DBIX

        /// <summary>
        /// Called on every StartDBIX. The manager is built only when none exists, because
        /// ExitDBIXCo disposes and clears it, but the event wiring is redone each time.
        /// </summary>
        private void SetupDBIX()
        {
            // Create DBIXManager instance
            if (this.dbixManager == null)
            {
                this.dbixManager = new DBIXManager(this.dbixAppConfig);
                this.dbixManager.Init(null);

                // The loading canvas is taken from the manager's own loading screen and replaces
                // any value set in the Inspector.
                this.dbixLoadingCanvas = this.dbixManager.LoadingScreen?.transform?.parent?.gameObject;
                this.dbixLoadingScreen = this.dbixManager.LoadingScreen;
                if (this.dbixLoadingScreen != null)
                {
                    // The franchise color component on the starting background is turned off;
                    // StartDBIX then sets that background's texture and a white color itself.
                    LEGO.DBIX.UI.FranchisableImageColor imageColor = this.dbixLoadingScreen.StartingBackgroundImage.GetComponent<LEGO.DBIX.UI.FranchisableImageColor>();
                    if (imageColor != null)
                    {
                        imageColor.enabled = false;
                    }
                }
            }

            this.InitDbixEvents();
        }

        /// <summary> Sets all nessecary events from DBIX. 1.) Tracking 2.) Exit 3.) Get DBIX Config </summary>
        private void InitDbixEvents()
        {
            if (this.dbixManager != null)
            {
                //Unsubscribe first to keep uniquness
                TrackingDBIX.Instance.TrackStateEvent -= this.TrackState;
                TrackingDBIX.Instance.TrackCustomEvent -= this.TrackCustom;
                this.dbixManager.DBIXExitEvent -= this.OnDBIXExit;
                this.dbixManager.GetDBIXConfigurationXmlEvent -= this.GetDBIXConfig;
                this.dbixManager.GetDBIXSKUExceptionXmlEvent -= this.GetDBIXConfig;
                // Removing a handler that is not attached does nothing in C#, so the first pass is
                // harmless. TrackingDBIX is a singleton that outlives each DBIXManager, so without
                // this step its handlers would pile up across sessions.
                this.dbixManager.OnDBIXAudioStateChangedEvent -= SoundManager.Instance.SetSoundState;

                //Subscribe to events
                TrackingDBIX.Instance.TrackStateEvent += this.TrackState;
                TrackingDBIX.Instance.TrackCustomEvent += this.TrackCustom;
                this.dbixManager.DBIXExitEvent += this.OnDBIXExit;
                this.dbixManager.GetDBIXConfigurationXmlEvent += this.GetDBIXConfig;
                this.dbixManager.GetDBIXSKUExceptionXmlEvent += this.GetDBIXConfig;
                // The sound turned on or off in the guide is the app's sound too.
                this.dbixManager.OnDBIXAudioStateChangedEvent += SoundManager.Instance.SetSoundState;
            }
            else
            {
                Debug.LogError("DBIX Manager not initialized");
            }
        }

        /// <summary>
        /// Unity stops coroutines when the object is disabled, so both guards are cleared here;
        /// otherwise a start or exit cut short would block later calls.
        /// </summary>
        private void OnEnable()
        {
            isStartingDBIX = false;
            isExitingDBIX = false;
        }

        /// <summary>
        /// Uses the average over the most recent submodel while it is strictly between 0.001 and
        /// 0.99, and otherwise the average over all paths. Example: a recent value of 0.5 gives
        /// 0.5; a recent value of 1.0 with three paths at 1.0, 0.0 and 0.5 gives 0.5 overall.
        /// </summary>
        public float GetBuildingProgress(string skuNumber)
        {
            float progress = 0f;

            float recentProgress = GetRecentBuildingProgress(skuNumber);
            if (recentProgress > 0.001f && recentProgress < 0.99f)
            {
                progress = recentProgress;
            }
            else
            {
                progress = GetTotalBuildingProgress(skuNumber);
            }

            return progress;
        }

        /// <summary>
        /// Averages the saved Progress of every path across all submodels, weighting each path
        /// equally; returns 0 when nothing is saved or no path is listed.
        /// </summary>
        public float GetTotalBuildingProgress(string skuNumber)
        {
            SkuProgress skuProgress = this.GetSkuProgress(skuNumber);
            if (skuProgress == null)
            {
                return 0f;
            }
            
            int totalPaths = 0;
            float accumulateProgress = 0;
            foreach (SubmodelProgress submodelsProgress in skuProgress.submodelsProgressList)
            {
                foreach (PathProgress pathProgress in submodelsProgress.pathsProgressList)
                {
                    accumulateProgress += pathProgress.Progress;
                    totalPaths++;
                }
            }

            if (totalPaths == 0)
            {
                return 0f;
            }

            return accumulateProgress / totalPaths;
        }

        /// <summary>
        /// Averages over the paths of the submodel named in recentSubmodel, matched ignoring case.
        /// isFound is set only inside the path loop, so the division never runs with zero paths.
        /// Submodels sharing that name add into one average.
        /// </summary>
        public float GetRecentBuildingProgress(string skuNumber)
        {
            SkuProgress skuProgress = this.GetSkuProgress(skuNumber);
            if (skuProgress == null)
            {
                return 0f;
            }

            string recentSubmodelName = string.Empty;
            recentSubmodelName = skuProgress.recentSubmodel;

            float accumulateProgress = 0;
            int totalPaths = 0;

            bool isFound = false;
            foreach (SubmodelProgress submodelsProgress in skuProgress.submodelsProgressList)
            {
                if (submodelsProgress.submodelName.Equals(recentSubmodelName, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (PathProgress pathProgress in submodelsProgress.pathsProgressList)
                    {
                        accumulateProgress += pathProgress.Progress;
                        totalPaths++;

                        isFound = true;
                    }
                }
            }

            if (isFound)
            {
                return accumulateProgress / totalPaths;
            }

            return 0f;
        }

        /// <summary>
        /// Progress is stored per SKU in PlayerPrefs under a key ending in the SKU id; callers
        /// treat a null result as no saved progress.
        /// </summary>
        private SkuProgress GetSkuProgress(string skuId)
        {
            return PlayerPrefsSerializer.Load<SkuProgress>($"DBIX_BIPROGRESS_SKU_{skuId}");
        }

        private void ResetSkuProgress(string skuId)
        {
            // Overwrites the SKU's entry with an empty string rather than deleting the key.
            PlayerPrefsSerializer.Save<string>($"DBIX_BIPROGRESS_SKU_{skuId}", "");
        }

        /// <summary>
        /// Resolves a submodel (the given name, else the saved recent one) and a path (the given
        /// name, else the first path) against DbixApplication's current SKU draft, returning null
        /// when either is not found. The result carries the matching saved path's step and total,
        /// each raised by one; if no saved path matches, both keep their defaults.
        /// </summary>
        public PathProgress GetSubmodelBuildProgress(string skuNumber, string submodelName = null, string pathName = null)
        {
            LEGO.DBIX.SkuProgress skuProgress = this.GetSkuProgress(skuNumber);
            if (skuProgress == null)
            {
                return null;
            }

            string recentSubmodel = string.Empty;
            if (!String.IsNullOrEmpty(submodelName))
            {
                recentSubmodel = submodelName;
            }
            else
            {
                recentSubmodel = skuProgress.recentSubmodel;
            }

            // Matching against the draft is case-sensitive, unlike the case-insensitive matching
            // against saved progress below.
            Submodel targetSubmodel = DbixApplication.Instance.SkuDraft.Submodels.Find(x => x.Name.Equals(recentSubmodel));
            if (targetSubmodel == null)
            {
                return null;
            }

            Submodel.Path targetPath = null;
            if (String.IsNullOrEmpty(pathName))
            {
                targetPath = targetSubmodel.Paths[0];
            }
            else
            {
                targetPath = targetSubmodel.Paths.Find(x => x.PathName.Equals(pathName));
                if (targetPath == null)
                {
                    return null;
                }
            }

            //clone from sku defintion
            PathProgress pathProgressFromDefinition = new PathProgress();
            pathProgressFromDefinition.pathName = pathName;

            foreach (SubmodelProgress submodelsProgress in skuProgress.submodelsProgressList)
            {
                if (submodelsProgress.submodelName.Equals(recentSubmodel, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (PathProgress pathProgress in submodelsProgress.pathsProgressList)
                    {
                        if (pathProgress.pathName.Equals(targetPath.PathName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            pathProgressFromDefinition.savedStep = pathProgress.savedStep+1;
                            pathProgressFromDefinition.totalSteps = pathProgress.totalSteps+1;
                        }
                    }
                }
            }

            return pathProgressFromDefinition;
        }

        public void ResetBuildingProgress(string skuNumber)
        {
            this.ResetSkuProgress(skuNumber);
        }

        /// <summary>
        /// Entry for URL-scheme launches: it always jumps straight to building a submodel instead
        /// of showing the path choice.
        /// </summary>
        public void StartDBIXFromUrlScheme(string skuNumber, string franchise, string submodelName, string pathName)
        {
            StartDBIX(skuNumber, franchise, submodelName, pathName, true);
        }

        public void StartDBIX(string skuNumber, string franchise, string submodelName = null, string pathName = null, bool goStraightToSubmodelBuilding = false)
        {
            if (this.isStartingDBIX)
            {
                return;
            }

            this.isStartingDBIX = true;

            this.SetupDBIX();
            
            // Optimized rendering stays off until ExitDBIXCo turns it back on.
            OptimizedRendering.Instance.Enabled = false;

            this.jumpToSubmodelBuilding = goStraightToSubmodelBuilding;
            // The path choice is offered only when the start does not jump straight to a submodel.
            this.dbixManager.DBIXAppConfig.HasChooseYourPath = !goStraightToSubmodelBuilding;

            this.bottomStrip?.ShowHide(false);

            // Show loading screen while doing DBIX initialization and rotate screen orientation to landscape mode
            if (this.dbixLoadingScreen != null)
            {
                this.dbixLoadingScreen.SetStartingBackgroundTex(this.dbixLoadingBackgroundImage);
                this.dbixLoadingScreen.SetStartingBackgroundColor(Color.white);
            }

            if (this.dbixLoadingCanvas != null)
            {
                this.dbixLoadingCanvas.SetActive(true);
            }
            if (this.dbixLoadingScreen != null)
            {
                this.dbixLoadingScreen.gameObject.SetActive(true);
            }

            this.EnableLLCUI(false); // Enable after exiting DBIX

            if (this.llcUIRaycaster)
            {
                this.llcUIRaycaster.enabled = false;
            }

            // Enabling DBIX main thread workings
            Input.multiTouchEnabled = true;

            StartCoroutine(StartDBIXCo(skuNumber, franchise, submodelName, pathName));
        }

        private IEnumerator StartDBIXCo(string skuNumber, string franchise, string submodelName = null, string pathName = null)
        {
            // A null franchise is passed to DBIX as an empty string.
            if (franchise == null)
                franchise = string.Empty;

            // Rotation is requested and then waited out before the locale, sound state and SKU are
            // handed over.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            yield return new WaitForSeconds(this.timeToWaitForScreenRotation);

            bool soundState = this.GetSoundState();
            // DBIX gets hyphenated locale codes, so en_US becomes en-US.
            string localeString = LocalizationManager.Instance.CurrentLocale.FullLocale.Replace('_', '-');

            // Notify DBIX about which SKU we want to open
            DBIXManager.DBIXArgs dbixArgs = new DBIXManager.DBIXArgs()
            {
                ConfigLoadMethod = this.LoadMethod,
                ModelLoadMethod = this.LoadMethod,
                ResourcesLoadMethod = this.LoadMethod,
                Environment = this.environment,
                Locale = localeString,
                SkuId = skuNumber,
                Franchise = franchise,
                SoundEnabled = soundState,
                // A set the build button offers to continue reopens the path left last.
                Continue = GetBuildingProgress(skuNumber) >= 0.001f
            };

            this.dbixSubmodel = submodelName;
            this.dbixPath = pathName;

            this.dbixManager.LoadSku(dbixArgs, DbixInitializationDone);
            // Cleared as soon as LoadSku has been called, not when its callback arrives, so a
            // second StartDBIX is accepted from that point on.
            this.isStartingDBIX = false;
        }

        //Forwarding DBIX events to CB
        public void TrackState(string stateName)
        {
            IntegrationHubTracking.Instance.TrackState(stateName);
        }

        public void TrackCustom(string stateName, Dictionary<string, string> dict)
        {
            IntegrationHubTracking.Instance.TrackCustom(stateName, dict);
        }

        /// <summary> DBIX Initialization callback function </summary>
        private void DbixInitializationDone(bool success)
        {
            // The app camera is turned off; a failed load stops here, where the guide's error pop-up
            // leads back to the app.
            Debug.Log("DbixInitialization success: " + success);

            if (this.llcCamera)
            {
                this.llcCamera.SetActive(false);
            }

            if (!success)
            {
                return;
            }

            // For a direct jump, the submodel is the requested one, else the first name the
            // manager reports. That submodel, and any requested path, must exist in the SKU draft,
            // or the session exits straight back to the app.
            if (this.jumpToSubmodelBuilding)
            {
                List<string> submodelsNames = this.dbixManager.GetSubmodelsNames();
                string actualModelName = string.Empty;
                if (!String.IsNullOrEmpty(this.dbixSubmodel))
                {
                    actualModelName = this.dbixSubmodel;
                }
                else
                {
                    if (submodelsNames.Count > 0)
                    {
                        actualModelName = submodelsNames[0];
                    }
                }

                //check if submodels name and path name are valid
                Submodel submodelEditDraft = DbixApplication.Instance.SkuDraft.Submodels.Find(x => x.Name.Equals(actualModelName));
                if (submodelEditDraft == null
                    || (!String.IsNullOrEmpty(this.dbixPath) && submodelEditDraft.Paths.Find(x => x.PathName.Equals(this.dbixPath)) == null))
                {
                    OnDBIXExit();
                    return;
                }

                // An empty or null dbixPath is passed on as it is.
                this.dbixManager.LoadPathFromSubmodel(this.dbixPath, actualModelName, this.GetSoundState());
            }
            else
            {
                // Otherwise the guide opens its normal start; OnDbixLoaded only logs.
                this.dbixManager.LoadDbix(OnDbixLoaded);
            }
        }

        private void OnDbixLoaded()
        {
            Debug.Log("Dbix loaded");
        }

        /// <summary> Exit function that gets called either when DBIX exit button is pressed or App is Backgrounded </summary>
        private void OnDBIXExit()
        {
            // The loading screen is shown before the guard check, so a repeated exit call still
            // shows the logo screen but starts no second ExitDBIXCo.
            DbixApplication.PopupManager.DismissActivePopup();
            if (this.dbixLoadingCanvas != null)
            {
                this.dbixLoadingCanvas.SetActive(true);
            }
            if (this.dbixLoadingScreen != null)
            {
                this.dbixLoadingScreen.gameObject.SetActive(true);
                this.dbixLoadingScreen.ShowLogoScreen();
            }

            if (this.isExitingDBIX)
            {
                return;
            }

            this.isExitingDBIX = true;

            //Disabling DBIX main thread workings
            Input.multiTouchEnabled = false;

            StartCoroutine(ExitDBIXCo());
        }
        
        private IEnumerator ExitDBIXCo()
        {
            // Waits one frame before rotating back to portrait.
            yield return null;

            Screen.orientation = ScreenOrientation.Portrait;
            yield return new WaitForSeconds(this.timeToWaitForScreenRotation);

            if (this.dbixLoadingCanvas != null)
            {
                this.dbixLoadingCanvas.SetActive(false);
            }

            if (this.dbixManager != null)
            {
                // Disposed and cleared so the next SetupDBIX builds a fresh manager and takes the
                // loading canvas and screen from it again.
                this.dbixManager.Dispose();
                this.dbixManager = null;
            }

            this.EnableLLCUI(true);
            if (this.bottomStrip)
            {
                this.bottomStrip.ShowHide(true);
            }

            // The exit guard is cleared before the camera returns and the exit event fires.
            this.isExitingDBIX = false;
            OptimizedRendering.Instance.Enabled = true;

            if (this.llcCamera)
            {
                this.llcCamera.SetActive(true);
            }

            OnDBIXExitEvent?.Invoke();
        }

        /// <summary>
        /// Sound counts as on when no settings are saved or the saved sound feature is on; it is
        /// off only when a saved setting says so.
        /// </summary>
        private bool GetSoundState()
        {
            SoundSetting soundSettings = new SoundSetting();
            UserSettings settings = PlayerPrefsSerializer.Load<UserSettings>(soundSettings.featurePath);

            if (settings == null)
                return true;

            if (settings.IsFeatureOn())
                return true;

            return false;
        }

        /// <summary>
        /// Toggles the app's UI raycaster and the DBIX start screen together; StartDBIX turns them
        /// off and ExitDBIXCo turns them back on.
        /// </summary>
        private void EnableLLCUI(bool enabled)
        {
            if (this.llcUIRaycaster)
            {
                this.llcUIRaycaster.enabled = enabled;
            }
            if (this.llcDbixStartScreen)
            {
                this.llcDbixStartScreen.gameObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Destroys two scene objects found by name, each only if present.
        /// </summary>
        private void CleanDBIXLeftovers()
        {
            GameObject go = GameObject.Find("CurveTween TargetTransform");
            if (go != null)
            {
                Destroy(go);
            }

            go = GameObject.Find("RenderingManager");
            if (go != null)
            {
                Destroy(go);
            }
        }
        #endregion DBIX

        #region EXCEPTIONS XML
        /// <summary>
        /// Requests the configuration with the platform and the normalized locale as query
        /// parameters. A network error only logs and leaves configurationText as it was; any other
        /// outcome stores the response body unchanged.
        /// </summary>
        protected IEnumerator GetDBIXConfigJSON(string url)
        {
            string platformName = CurrentPlatform();

            string countryCode = ProductRegistrationChinaService.NormalizeLocale(LocalizationManager.Instance.CurrentLocale.SiteCoreLocale);
            
            string urlWithParams = url + "?platform=" + platformName + "&culture=" + countryCode;

            using (UnityWebRequest request = UnityWebRequest.Get(urlWithParams))
            {
                yield return request.SendWebRequest();

                if (request.isNetworkError)
                {
                    Debug.Log(": Error: " + request.error);
                }
                else
                {
                    this.configurationText = request.downloadHandler.text;
                    Debug.Log("test - received dbix config from url: " + request.url + " content: " + this.configurationText);
                }
            }
        }

        /// <summary>
        /// Any platform other than Android or iOS, the editor included, gets the Android
        /// configuration along with a warning.
        /// </summary>
        private string CurrentPlatform()
        {
            string currentPlatform = "";

            if (Application.platform == RuntimePlatform.Android)
                currentPlatform = "android";
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
                currentPlatform = "ios";
            else
            {
                Debug.LogWarning("unsupported platform, using Android configuration");
                currentPlatform = "android";
            }

            return currentPlatform;
        }
        #endregion
    }
}
