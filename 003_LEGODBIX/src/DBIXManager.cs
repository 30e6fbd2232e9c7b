/*
 * Connects a host app to the DBIX building-instructions application: it creates or reuses the
 * shared DbixApplication object, relays tracking, audio, step, celebration and UI events from it
 * to the host, and drives SKU and submodel loading. The expected order is constructor, then Init,
 * then LoadSku; once its callback reports success, the submodel and path queries and
 * LoadPathFromSubmodel work against the loaded draft. Sound preference is kept in PlayerPrefs and
 * mirrored into the stored DBIXArgs. Dispose detaches this manager and its handlers from the
 * shared objects and destroys the application object only if this manager created it.
 */
using System;
using System.Collections.Generic;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.DBIX
{
    public class DBIXManager
    {
        public DBIXAppSettings DBIXAppConfig { get; private set; }
        /// <summary>
        /// Draft handed over by the last successful SkuDraftLoadedEvent; null before loading, after
        /// a failed load and after Dispose.
        /// </summary>
        private SkuDraft             _loadedSkuDraft;
        /// <summary>
        /// Arguments from the latest LoadSku call; their SoundEnabled flag is rewritten from the
        /// persisted sound setting.
        /// </summary>
        private DBIXArgs             _dbixArgs;
        /// <summary>
        /// Set only when this manager instantiated the application prefab, so Dispose and the
        /// finalizer destroy only an object this instance owns.
        /// </summary>
        private GameObject           _dbixAppObject;
        /// <summary>
        /// One-shot callback for the pending LoadSku; SkuLoaded clears it after invoking it.
        /// </summary>
        private Action< bool >       _skuLoadedCallback;
        /// <summary>
        /// Only the constructor sets this false; SkuLoaded sets it true once a non-null draft
        /// arrives.
        /// </summary>
        public bool DbixManagerInitialized{ get; private set; }
        
        /// <summary>
        /// Comes from the application prefab's children, or from the object passed to Init;
        /// LoadDbix and ShowLoadingScreen use it without a null check.
        /// </summary>
        public LoadingScreen LoadingScreen { get; private set; }

        public delegate void DBIXSceneReadyHandler();
        public event DBIXSceneReadyHandler OnDBIXSceneLoadedEvent;
        
        public delegate void OnDBIXExitHandler();
        public event OnDBIXExitHandler DBIXExitEvent;
        
        public delegate void DBIXPlayerSetupFinishedHandler();
        public event DBIXPlayerSetupFinishedHandler DBIXPlayerSetupFinishedEvent;

        public delegate void DBIXAudioStateChangedHandler(bool soundOn);
        public event DBIXAudioStateChangedHandler OnDBIXAudioStateChangedEvent;

        /// <summary>
        /// The host gets the onComplete action along with the index and is handed the same action
        /// the application supplied.
        /// </summary>
        public delegate void DBIXPlayerEntersStep(int chronologicalIndex, Action onComplete);
        public event DBIXPlayerEntersStep OnDBIXPlayerStepChanged;
        
        public delegate void DBIXPlayerPostStepHandler(int stepNumber);
        public event DBIXPlayerPostStepHandler DBIXPlayerPostStepEvent;
        
        public delegate void CustomCelebrationStartedHandler();
        public event CustomCelebrationStartedHandler OnCustomCelebrationAnimationStarted;
        
        public delegate void UiStateChangedHandler( bool visible );
        public event UiStateChangedHandler UiStateChangedEvent;
        
        
        // Action to deal with the track events
        // It informs the platform of the state in which is happening the event
        public Action<string> TrackStateAction { get; set; }
        // Action to deal with the track events
        // It informs the platform of the state in which is happening the event
        // It also sends other information back to the platform
        public Action<string, Dictionary<string,string>> TrackCustomAction { get; set; }
        

        /// <summary>
        /// With no subscriber the matching Get…Xml method returns null; with several, C# multicast
        /// invocation returns the last subscriber's string.
        /// </summary>
        public delegate string GetBundleManifestXmlHandler();
        public delegate string GetDBIXConfigurationXmlHandler();
        public delegate string GetDBIXSKUExceptionXmlHandler();

        public event GetBundleManifestXmlHandler      GetBundleManifestXmlEvent;
        public event GetDBIXConfigurationXmlHandler      GetDBIXConfigurationXmlEvent;
        public event GetDBIXSKUExceptionXmlHandler      GetDBIXSKUExceptionXmlEvent;

        /// <summary>
        /// When a DbixApplication already exists, it is reused and _dbixAppObject stays null, so
        /// this manager never destroys it.
        /// </summary>
        public DBIXManager( DBIXAppSettings appConfig )
        {
            DBIXAppConfig            = appConfig;
            DbixManagerInitialized = false;
            
            if (DbixApplication.Instance == null)
            {
                CreateDbixApplicationObject(DBIXAppConfig.DbixApplicationPrefab);
            }

            // Registers this manager on the shared application instance; Dispose clears the
            // reference again.
            DbixApplication.Instance.Manager = this;
            
            //status , there are now two different sets of tracking callbacks 
            // for any internal to DIBX code running up level, use these 
            Asset.Tracking                = TrackingDBIX.Instance;
            // Tracking raised inside DBIX goes to these two handlers, which forward it to
            // TrackStateAction and TrackCustomAction if the host set them.
            TrackingDBIX.Instance.TrackStateEvent += TrackState;
            TrackingDBIX.Instance.TrackCustomEvent += TrackCustom;
            //any one time flags that need to be allowed use a different way of to track
            TrackingDBIX.Instance.BlockOneTimeFlags();
            
            LEGOLogger.SetLogLevel(appConfig.LogLevel);
            
            // Debug popups appear only while the popup manager has a Debug instance, because of
            // the null-conditional call.
            LEGOLogger.ShowDebugPopupAction = message =>
            {
                DbixApplication.PopupManager.Debug?.ShowDebugPopup(message);
            };

        }

        ~DBIXManager()
        {
            if (_dbixAppObject != null)
            {
                UnityEngine.Object.Destroy(_dbixAppObject);
            }
        }

        /// <summary>
        /// Clears every host-facing event and action so that nothing the host subscribed is called
        /// after teardown, then unhooks the handlers attached in the constructor and SkuLoaded.
        /// </summary>
        public void Dispose()
        {
            if (DbixApplication.Instance)
            {
                DbixApplication.Instance.Manager = null;
            }
            
            LEGOLogger.ShowDebugPopupAction = null;
            OnDBIXSceneLoadedEvent = null;
            DBIXExitEvent = null;
            DBIXPlayerSetupFinishedEvent = null;
            OnDBIXAudioStateChangedEvent = null;
            OnDBIXPlayerStepChanged = null;
            DBIXPlayerPostStepEvent = null;
            OnCustomCelebrationAnimationStarted = null;
            UiStateChangedEvent = null;
            TrackStateAction = null;
            TrackCustomAction = null;
            TrackingDBIX.Instance.TrackStateEvent -= TrackState;
            TrackingDBIX.Instance.TrackCustomEvent -= TrackCustom;
            DbixApplication.Instance.AudioManager.OnAudioStateChangedEvent -= AudioStateChanged;
            DbixApplication.Instance.PlayerStepChangedEvent -= PlayerStepChanged;

            if (_dbixAppObject != null)
            {
                UnityEngine.Object.Destroy(_dbixAppObject);
                _dbixAppObject = null;
            }
            _loadedSkuDraft = null;
            LoadingScreen = null;
        }

        /// <summary>
        /// The instance is kept across scene loads, and inactive children are searched too so that
        /// a hidden loading screen is still found.
        /// </summary>
        private void CreateDbixApplicationObject(GameObject prefab)
        {
            _dbixAppObject = UnityEngine.Object.Instantiate(prefab);
            UnityEngine.Object.DontDestroyOnLoad(_dbixAppObject);

            LoadingScreen = _dbixAppObject.GetComponentInChildren<LoadingScreen>(true);
        }

        /// <summary>
        /// Copies three settings into static DbixApplication flags; a given loading screen object
        /// replaces the one taken from the prefab.
        /// </summary>
        public void Init( GameObject loadingScreenGo = null )
        {
            if ( loadingScreenGo != null )
            {
                LoadingScreen = loadingScreenGo.GetComponentInChildren<LoadingScreen>( true );
            }

            DbixApplication.InterruptProgressOnFail = DBIXAppConfig.InterruptProgressOnFail;
            DbixApplication.CleanupOnExit = DBIXAppConfig.CleanupOnExit;
            DbixApplication.HasChooseYourPath = DBIXAppConfig.HasChooseYourPath;
        }
        
        /// <summary>
        /// Disables the loading screen's back button before asking the application to load its
        /// scene; doneCallback runs when that load finishes.
        /// </summary>
        public void LoadDbix( Action doneCallback )
        {
            LoadingScreen.BackButtonInteractable(false);
            DbixApplication.Instance.LoadDbixScene( doneCallback );
        }
        
        private void ShowLoadingScreen()
        {
            if ( DBIXAppConfig.ShowLoadingScreen )
            {
                LoadingScreen.ShowLogoScreen();
            }
        }
        
        /// <summary>
        /// Steps run in order: the args are stored before LoadAudioState because it reads and
        /// rewrites their SoundEnabled, and the previous draft is unloaded before InitializeDBIX
        /// starts the new one. The result comes back later through SkuLoaded, which calls
        /// skuLoadedCallback with true or false.
        /// </summary>
        public void LoadSku( DBIXArgs args, Action< bool > skuLoadedCallback )
        {
            // SKU Loading Workflow
            ShowLoadingScreen();
            
            _dbixArgs             = args;
            _skuLoadedCallback = skuLoadedCallback;

            LoadAudioState();
            
            // Each handler is removed before being added, so repeated LoadSku calls leave exactly
            // one subscription per event instead of stacking duplicates.
            DbixApplication.Instance.SkuDraftLoadedEvent     -= SkuLoaded;
            DbixApplication.Instance.DBIXReadyEvent          -= DBIXSceneLoaded;
            DbixApplication.Instance.CustomCelebrationStartedEvent -= OnCustomCelebrationStarted;
            DbixApplication.Instance.PlayerPostStepEvent -= PlayerPostStep;
            DbixApplication.Instance.PlayerSetupFinishedEvent -= PlayerSetupFinished;
            DbixApplication.Instance.UiStateChangedEvent -= UiStateChanged;

            DbixApplication.Instance.SkuDraftLoadedEvent     += SkuLoaded;
            DbixApplication.Instance.DBIXReadyEvent          += DBIXSceneLoaded;
            DbixApplication.Instance.CustomCelebrationStartedEvent += OnCustomCelebrationStarted;
            DbixApplication.Instance.PlayerPostStepEvent += PlayerPostStep;
            DbixApplication.Instance.PlayerSetupFinishedEvent += PlayerSetupFinished;
            DbixApplication.Instance.UiStateChangedEvent += UiStateChanged;

            UnloadSkuDraftAndAssetCache();

            // Call on the application
            DbixApplication.Instance.InitializeDBIX( _dbixArgs, DBIXAppConfig );
        }

        /// <summary>
        /// Unsubscribes itself first, so each LoadSku receives one draft notification.
        /// </summary>
        private void SkuLoaded( SkuDraft skuDraft )
        {
            DbixApplication.Instance.SkuDraftLoadedEvent -= SkuLoaded;

            _loadedSkuDraft = skuDraft;
            // A null draft is a failure: the loading screen is closed and an error popup chosen by
            // whether an internet connection exists.
            if ( _loadedSkuDraft != null )
			{
				DbixManagerInitialized = true;
			}
			else
			{
				if (!LEGOApplication.HasInternetConnection())
				{
					LoadingScreen.CloseLoadingScreen(true);
					DbixApplication.PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.SkuNoInternet, true);

					LEGOLogger.LogWarning("Lost internet connection");
					TrackingDBIX.Instance.TrackCustomMissingInternetConnection("_", "_");
					// In the no-internet branch this return skips hooking the audio and step
					// handlers and does not invoke _skuLoadedCallback.
					return;
				}
				else
				{
					LoadingScreen.CloseLoadingScreen(true);
					DbixApplication.PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.SkuLoadFailed, true);

					LEGOLogger.LogError<Exception>("Something wrong happened with the Sku Draft!!!");	
				}
			}

            // Removed then re-added so that repeated loads keep a single subscription to audio and
            // step changes.
            DbixApplication.Instance.AudioManager.OnAudioStateChangedEvent -= AudioStateChanged;
            DbixApplication.Instance.PlayerStepChangedEvent -= PlayerStepChanged;
            DbixApplication.Instance.AudioManager.OnAudioStateChangedEvent += AudioStateChanged;
            DbixApplication.Instance.PlayerStepChangedEvent += PlayerStepChanged;

            // Reports success as whether a draft was stored, then drops the callback so a later
            // notification cannot call it again.
            _skuLoadedCallback?.Invoke( _loadedSkuDraft != null );
            _skuLoadedCallback = null;
        }

        /// <summary>
        /// Returns a list of SubmodelNames available to load in the SKU loaded
        /// </summary>
        /// <returns></returns>
        public List<string> GetSubmodelsNames()
        {
            // Returns an empty list, not null, when no draft is loaded.
            List<string> submodelsNames = new List<string>();

            if (_loadedSkuDraft != null)
            {
                foreach (Submodel submodel in _loadedSkuDraft.Submodels)
                {
                    submodelsNames.Add(submodel.Name);
                }
            }

            return submodelsNames;
        }
        
        /// <summary>
        /// Returns a list of PathsNames available to load in the ModelName submodel loaded
        /// </summary>
        /// <returns></returns>
        public List<string> GetPathsNames( string submodelName )
        {
            List<string> pathsNames = new List<string>();
            // Name matching uses string.Equals, so it is case-sensitive; with no draft or no
            // submodel of that name the result is an empty list.
            Submodel submodel = _loadedSkuDraft?.Submodels.Find(x => x.Name.Equals(submodelName));

            if (_loadedSkuDraft != null && submodel != null)
            {
                foreach (Submodel.Path path in submodel.Paths)
                {
                    pathsNames.Add(path.PathName);
                }
            }

            return pathsNames;
        }

        private void DBIXSceneLoaded()
        {
            OnDBIXSceneLoadedEvent?.Invoke();
        }

        /// <summary>
        /// Loads the submodel selected in the folder and loads the path selected
        /// If path is empty or null loads the first path in the submodel
        /// </summary>
        public void LoadPathFromSubmodel( string pathName, string modelName, bool soundOn )
        {
            // Persists the sound choice and updates the args before any loading starts.
            SetAudioState(soundOn);

            // Looks in the application's current SkuDraft rather than _loadedSkuDraft; modelName
            // must match a submodel name exactly.
            Submodel submodelToLoad = DbixApplication.Instance.SkuDraft.Submodels.Find(x => x.Name.Equals(modelName));
            Submodel.Path pathToLoad = null;
            // A null or empty pathName selects Paths[0], e.g. "" on a submodel with paths A and B
            // loads A; otherwise the path whose name matches exactly.
            if (string.IsNullOrEmpty(pathName))
            {
                pathToLoad = submodelToLoad.Paths[0];
            }
            else
            {
                pathToLoad = submodelToLoad.Paths.Find(x => x.PathName.Equals(pathName));
            }

            // Submodel and path are picked before the scene load, and are loaded only inside the
            // callback after the scene is ready.
            LoadDbix(delegate ()
            {
                // Inline models load straight away; in any other mode the LXFML asset is fetched
                // first and loading continues only when its status is Ready.
                if (_dbixArgs.ModelLoadMethod == LoadMethod.Inline)
                {
                    // LoadPath runs only when LoadSubModel reports success.
                    if (DbixApplication.Instance.LoadSubModel(submodelToLoad))
                    {
                        DbixApplication.Instance.LoadPath(pathToLoad);
                    }
                }
                else
                {
                    LoadSubmodelLXFML(submodelToLoad, (EntityStatus status, Entity caller) =>
                    {
                        if (status == EntityStatus.Ready)
                        {
                            if (DbixApplication.Instance.LoadSubModel(submodelToLoad))
                            {
                                DbixApplication.Instance.LoadPath(pathToLoad);
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Get a xml submodel and submits it to the workflow
        /// </summary>
        /// <param name="submodel"></param>
        /// <param name="finishAction"></param>
        private void LoadSubmodelLXFML(Submodel submodel, EntityResultHandler finishAction)
        {
            // Named as the SKU draft names it: by file in bundles, else by the recipe's URL.
            string lxfml = DbixApplication.Instance.Provider.RecipesMethod == LoadMethod.ASSETBUNDLE ? _loadedSkuDraft.SkuId + "_" + submodel.Name + ".lxfml" : submodel.LxfmlURL;
            // For asset bundles the name is the SKU id, an underscore, the submodel name and
            // ".lxfml"; for SKU "S" and submodel "Wing" that gives "S_Wing.lxfml". The asset is
            // also stored on the submodel before being scheduled.
            submodel.LxfmlAsset = DbixApplication.Instance.Provider.SubmodelAsset(lxfml, _loadedSkuDraft.SkuId ) as XmlAsset;
            // finishAction is called by the request operator with the entity's status, which
            // LoadPathFromSubmodel checks for Ready.
            RequestOperator.Instance.ScheduleSingle(submodel.LxfmlAsset, finishAction, 1);
        }
        
        /// <summary>
        /// Unloads all the resources from the SKU draft and forces a memory clean
        /// </summary>
        private void UnloadSkuDraftAndAssetCache()
        {
            // Does nothing on the first load, when no draft is held yet; otherwise it releases the
            // draft's resources and asks Unity to unload assets left unreferenced.
            if (_loadedSkuDraft != null)
            {
                _loadedSkuDraft.UnloadResources();
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Returns the progress of a submodel as a percentage of its model paths completeness, from 0 to 1
        /// </summary>
        /// <param name="submodelName"></param>
        /// <returns></returns>
        public float GetSubmodelProgress( string submodelName )
        {
            // The result is the mean of the per-path progress values; for two paths at 1 and 0.5
            // the sum 1.5 divided by 2 gives 0.75.
            int totalPaths = 0;
            float accumulatedProgress = 0f;
            
            // The submodel is found by exact name in the application's current draft.
            SubmodelProgress submodelProgress = DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(
                DbixApplication.Instance.SkuDraft.Submodels.Find(x => x.Name.Equals(submodelName)));

            for (int i = 0; i < submodelProgress.pathsProgressList.Count; i++)
            {
                accumulatedProgress += submodelProgress.pathsProgressList[i].Progress;
                totalPaths++;
            }

            return accumulatedProgress / totalPaths;
        }
        
        /// <summary>
        /// Resets all paths progress of the submodel for the current sku loaded
        /// </summary>
        /// <param name="submodelName"></param>
        public void ResetSubmodelProgress( string submodelName )
        {
            // The loop below runs over the submodel's path count and indexes the progress list
            // with it, so the progress list must hold at least as many entries as the submodel has
            // paths.
            Submodel currentSubmodel = DbixApplication.Instance.SkuDraft.Submodels.Find(x => x.Name.Equals(submodelName));
            SubmodelProgress submodelProgress = DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(currentSubmodel);

            for (int i = 0; i < currentSubmodel.Paths.Count; i++)
            {
                submodelProgress.pathsProgressList[i].ResetProgress();
            }

            // The progress reset is written to storage straight away, as ResetAllSkuProgress also
            // does.
            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress("");
        }

        /// <summary>
        /// Resets all of the current loaded SKU progress and clears all bags
        /// </summary>
        public void ResetAllSkuProgress()
        {
            // Resets every path of every submodel in the current draft, fetching each submodel's
            // progress inside the inner loop.
            for (int i = 0; i < DbixApplication.Instance.SkuDraft.Submodels.Count; i++)
            {
                for (int j = 0; j < DbixApplication.Instance.SkuDraft.Submodels[i].Paths.Count; j++)
                {
                    DbixApplication.Instance.BiProgressTracker.
                        GetSubmodelProgress(DbixApplication.Instance.SkuDraft.Submodels[i])
                        .pathsProgressList[j].ResetProgress();
                }
            }

            // Bag progress is cleared after the path resets and before the single save.
            DbixApplication.Instance.BiProgressTracker.ClearBagsProgress();
            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress("");
        }

        /// <summary>
        /// Deletes SKU Progress
        /// </summary>
        public void DeletesSkuProgress(string skuId, string guid)
        {
            // Calls a static method with the given ids, so it does not need a loaded SKU or
            // application state.
            BiProgressTracker.DeleteSkuProgress(skuId,guid);
        }

        /// <summary>
        /// Gets the info panel RectTransform to use it on other apps as reference to place theirs
        /// </summary>
        /// <returns>A rect transform with the info panel</returns>
        public RectTransform GetPlayerSliderPanel()
        {
            // Returns null while the DBIX UI or its step panel does not exist, so callers must
            // handle a missing panel.
            if(DbixApplication.Instance.DbixUI != null && DbixApplication.Instance.DbixUI.StepPanelUI != null)
            {
                return DbixApplication.Instance.DbixUI.StepPanelUI.SliderRectTransform;
            }

            return null;
        }
        
        private void OnCustomCelebrationStarted()
        {
            OnCustomCelebrationAnimationStarted?.Invoke();
        }

        /// <summary>
        /// Host side of the custom celebration: after handling OnCustomCelebrationAnimationStarted,
        /// the host calls this to let the application continue.
        /// </summary>
        public void NotifyCelebrationAnimationFinished()
        {
            DbixApplication.Instance.NotifyCustomCelebrationAnimationFinished();
        }
        
        private void PlayerStepChanged( int chronologicalIndex, Action onComplete )
        {
            OnDBIXPlayerStepChanged?.Invoke( chronologicalIndex, onComplete );
        }

        private void PlayerPostStep( int stepNumber )
        {
            DBIXPlayerPostStepEvent?.Invoke( stepNumber );
        }

        /// <summary>
        /// The path info from the application is dropped; host subscribers get only the
        /// notification.
        /// </summary>
        private void PlayerSetupFinished( PathInfo pathInfo )
        {
            DBIXPlayerSetupFinishedEvent?.Invoke();
        }

        private void UiStateChanged( bool visible )
        {
            UiStateChangedEvent?.Invoke( visible );
        }

        private void AudioStateChanged( bool soundOn )
        {
            OnDBIXAudioStateChangedEvent?.Invoke( soundOn );
        }
        
        /// <summary>
        /// A stored setting wins over the args; only when nothing is stored is the args value saved
        /// as the first setting. E.g. args with sound on and a stored setting with sound off end up
        /// with SoundEnabled false.
        /// </summary>
        private void LoadAudioState()
        {
            UserSettings soundSettings = PlayerPrefsSerializer.Load<UserSettings>( SoundSetting.FeaturePath );

            if ( soundSettings == null )
            {
                soundSettings = new SoundSetting();
                soundSettings.featureOn = _dbixArgs.SoundEnabled;
                PlayerPrefsSerializer.Save( SoundSetting.FeaturePath, soundSettings );
            }

            _dbixArgs.SoundEnabled = soundSettings.featureOn;
        }

        /// <summary>
        /// Unlike LoadAudioState, the given value always overwrites the stored setting, creating
        /// one if none exists.
        /// </summary>
        private void SetAudioState( bool soundOn )
        {
            UserSettings soundSettings = PlayerPrefsSerializer.Load<UserSettings>( SoundSetting.FeaturePath );

            if ( soundSettings == null )
            {
                soundSettings = new SoundSetting();
            }

            soundSettings.SetFeatureOn( soundOn );
            PlayerPrefsSerializer.Save( SoundSetting.FeaturePath, soundSettings );
            // Reads the value back from the setting object rather than from soundOn, so the args
            // follow whatever SetFeatureOn stored.
            _dbixArgs.SoundEnabled = soundSettings.featureOn;
        }

        public string GetBundleManifestXml()
        {
            return GetBundleManifestXmlEvent?.Invoke();
        }
        
        public string GetDBIXConfigurationXml()
        {
            return GetDBIXConfigurationXmlEvent?.Invoke();
        }

        /// <summary>
        /// Will call the external trackers with the state of the app
        /// </summary>
        /// <param name="state">app state description</param>
        public void TrackState( string state )
        {
            TrackStateAction?.Invoke(state);
        }
        /// <summary>
        /// Will call the external trackers with the state of the app, and information about the sku/model selected, and the attempt
        /// </summary>
        /// <param name="state">app state description</param>
        /// <param name="map">key-value dictionary containing: skuID, .. </param>
        public void TrackCustom( string state, Dictionary<string,string> map )
        {
            TrackCustomAction?.Invoke( state, map );
        }

        public void OnDBIXExit()
        {
            DBIXExitEvent?.Invoke();
        }

        /// <summary>
        /// Options for LoadSku: load methods for configuration, models and resources, backend
        /// environment, locale and sound, the SKU and user identity, and two progress flags.
        /// </summary>
        public class DBIXArgs
        {
            public LoadMethod ConfigLoadMethod;
            public LoadMethod ModelLoadMethod;
            public LoadMethod ResourcesLoadMethod;
            
            public WebBackend Environment;
            public string     Locale;
            public bool       SoundEnabled;
            
            public string SkuId;
            public string Franchise;
            public string LegoUserGuid;

            public bool Continue;
            public bool IgnoreProgress;
            
            /// <summary>
            /// Takes the first two characters of the locale, e.g. "en-us" gives "en"; a null locale
            /// gives null.
            /// </summary>
            public string GetLanguage()
            {
                return Locale?.Substring(0, 2);
            }

            /// <summary>
            /// Defaults: production backend, locale "en-us", sound on, a preset SKU id, franchise
            /// "Default" and an all-zero GUID string as user id.
            /// </summary>
            public DBIXArgs()
            {
                Environment      = WebBackend.Prod;
                Locale           = "en-us";
                SoundEnabled     = true;
                SkuId            = "75253";
                Franchise        = "Default";
                LegoUserGuid = Guid.Empty.ToString();
            }
        }
        
        public string GetDBIXSKUExceptionXml()
        {
            return GetDBIXSKUExceptionXmlEvent?.Invoke();
        }
    }
}
