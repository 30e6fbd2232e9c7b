/*
 * Sets up the app behind a single shared instance and drives a session from start to exit.
 * InitializeDBIX builds the asset provider and wires tracking. It can first load a remote or
 * bundled configuration, which fills endpoints, franchise names, SKU lists, sticker rotations and
 * optional extra data. It then loads the SKU draft. Callers next load a submodel (parsing its
 * LXFML into BuildingInstruction), then a path, whose draft is downloaded before BiPlayer is set
 * up. LoadDbixScene must finish before paths play, because Setup creates the player and finds the
 * UI by object name. ExitToParentApp tears everything down and unloads the scenes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using I2.Loc;
using LEGO.DBILib;
using LEGO.DBIX.AlignmentElements;
using LEGO.DBIX.ConflictingElements;
using LEGO.DBIX.MiscStepsData;
using LEGO.DBIX.Model;
using LEGO.DBIX.Providers;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using Scene = UnityEngine.SceneManagement.Scene;

namespace LEGO.DBIX
{
    /// <summary>
    /// Only the first instance becomes Instance, and other code reaches the session through
    /// Instance and the static PopupManager, so one object owns all session state between
    /// InitializeDBIX and ExitToParentApp.
    /// </summary>
    public class DbixApplication : LEGOApplication
    {
        /// <summary>
        /// Supplies loading-bar colours for the current franchise; SetFranchise selects which
        /// franchise it reports.
        /// </summary>
        [Space(10f)]
        [Header("DBIX APPLICATION")]
        [Space(10f)]
        [SerializeField]
        private FranchiseData franchiseData;
        
        [SerializeField]
        private StepCameraSO stepCameraSO;

        /// <summary>
        /// Instantiated on first use of AudioManager, not at startup.
        /// </summary>
        [SerializeField]
        private DBIXAudioManager audioManagerPrefab;

        /// <summary>
        /// Used as a fallback target for loadingScreenLink in Awake, and shown or closed around SKU
        /// loading and exit.
        /// </summary>
        [SerializeField]
        private LoadingScreen loadingScreen;
        [SerializeField]
        private GameObjectLink loadingScreenLink;

        /// <summary>
        /// Must point at an object carrying an ElementListController; GetBrickDrafts,
        /// LoadElementsList and CleanElementsList all fetch that component through it.
        /// </summary>
        [SerializeField]
        private GameObjectLink elementListLink;

        /// <summary>
        /// Filled in SetupDependencies from stepCameraSO when still null, then handed to the
        /// player.
        /// </summary>
        [HideInInspector]
        public StepCamera StepCamera;
        /// <summary>
        /// Looked up by the object name "DbixUI" in SetupDependencies when not already assigned.
        /// </summary>
        [HideInInspector]
        public DbixUI DbixUI;
        
        /// <summary>
        /// Maps a franchise key from the launch arguments to a franchise name. ReadConfiguration
        /// fills it with overwriting writes and AddFranchise adds only missing keys. It is cleared
        /// on exit, so each session rebuilds it.
        /// </summary>
        private readonly Dictionary<string, string> _franchiseMapping = new Dictionary<string, string>();
        /// <summary>
        /// Sheet id to sticker number to rotation value, filled by ReadStickerRotations and read by
        /// GetStickerDiecutOrientationDelta.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, int>> _stickerRotations = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Delay in seconds between a path draft finishing its download and the player being set up
        /// with it.
        /// </summary>
        private readonly float _waitFinishLoadingTime = 0.5f;

        public static bool InterruptProgressOnFail = true;

        public static bool CleanupOnExit = true;
        
        public static bool HasChooseYourPath = true;

        /// <summary>
        /// Comma-split SKU id lists from the configuration's custom values. They stay empty when no
        /// configuration asset is loaded, so IsFourPlusSku and IsModularSku then return false.
        /// </summary>
        private List<string> _fourPlusSkus = new List<string>();
        private List<string> _modularSkus = new List<string>();

        /// <summary>
        /// Launch arguments kept from InitializeDBIX; later read for user id, locale, progress
        /// flags, sound and language.
        /// </summary>
        private DBIXManager.DBIXArgs _dbixArgs;

        /// <summary>
        /// Name of the scene active before the main scene was loaded; UnloadDbixScene uses it to
        /// return there.
        /// </summary>
        private string _lastActiveScene;
        private string _franchiseName;

        private DBIXAudioManager _audioManagerInstance;

        private TextureAsset _npsCardFreeAsset;
        private TextureAsset _npsCardTakenAsset;

        public event SkuDraftLoadedHandler SkuDraftLoadedEvent;

        public event PathLoadedHandler PathLoadedEvent;

        public event DBIXReadyHandler DBIXReadyEvent;

        public event PlayerSetupFinishedHandler PlayerSetupFinishedEvent;

        /// <summary>
        /// Raised through PlayerStepChangedCallback with input locked; handlers must call the
        /// supplied action to unlock all input zones again.
        /// </summary>
        public event PlayerStepChangedHandler PlayerStepChangedEvent;
        public event PlayerPostStepHandler PlayerPostStepEvent;
        public event ExitToParentAppHandler ExitToParentAppEvent;
        public event ExitPlayerHandler ExitPlayerEvent;
        public event CustomCelebrationStartedHandler CustomCelebrationStartedEvent;
        public event UiStateChangedHandler UiStateChangedEvent;

        public delegate void SkuDraftLoadedHandler(SkuDraft skuDraft);

        public delegate void PathLoadedHandler();

        public delegate void DBIXReadyHandler();

        public delegate void PlayerSetupFinishedHandler(PathInfo pathInfo);

        public delegate void PlayerStepChangedHandler(int chronologicalIndex, Action onComplete);
        public delegate void PlayerPostStepHandler(int stepNumber);
        public delegate void ExitToParentAppHandler();
        public delegate void ExitPlayerHandler();
        public delegate void CustomCelebrationStartedHandler();
        public delegate void UiStateChangedHandler(bool visible);

        /// <summary>
        /// Holds NPS settings parsed from configuration strings. The NpsEnabled flag comes from
        /// Utils.ConvertStringToBool, the threshold from int.Parse, and the two card textures are
        /// taken from already loaded texture assets.
        /// </summary>
        public struct NPSConfiguration
        {
            public readonly bool NpsEnabled;
            public readonly int NpsCompletionCondition;
            public readonly Texture2D AvailableNPSCard;
            public readonly Texture2D TaknNPSCard;

            /// <summary>
            /// Both texture assets must already be loaded when this runs, since only their Texture
            /// values are copied; LoadConfiguration builds it after the asset batch succeeds.
            /// </summary>
            public NPSConfiguration(string npsCompletionCondition, TextureAsset availableNPSCard, TextureAsset taknNPSCard, string npsEnabled)
            {
                NpsEnabled = Utils.ConvertStringToBool(npsEnabled);
                NpsCompletionCondition = int.Parse(npsCompletionCondition);
                AvailableNPSCard = availableNPSCard.Texture;
                TaknNPSCard = taknNPSCard.Texture;
            }
        }

        public NPSConfiguration NpsConfiguration { get; private set; }

        protected override string AppName => "DBIX";

        /// <summary>
        /// Both values come from the stored launch arguments, so they are only meaningful after
        /// InitializeDBIX.
        /// </summary>
        public string LegoUserGuid => _dbixArgs.LegoUserGuid;
        public string Locale => _dbixArgs.Locale;

        public DBIXManager Manager { get; set; }

        /// <summary>
        /// Null if provider is not a DbixAssetProvider; InitializeDBIX always assigns one.
        /// </summary>
        public DbixAssetProvider Provider => provider as DbixAssetProvider;

        /// <summary>
        ///     This script manages the user transition entre BI states.
        /// </summary>
        public BiPlayer Player { get; private set; }
        
        /// <summary>
        ///     This is the asset that represents a submodel and holds the data for alle the paths.
        /// </summary>
        public SkuDraft SkuDraft { get; private set; }
        
        /// <summary>
        ///     This is a representation of the selected path.
        /// </summary>
        public Submodel Submodel { get; private set; }

        public AlignmentElementsModel AlignmentElements { get; private set; }
        
        public ConflictingElementsModel ConflictingElements { get; private set; }

        public BuildingInstruction BuildingInstruction { get; private set; }

        /// <summary>
        /// The LXFML version reported by BuildingInstructionFactory.Create in LoadSubModel; it is
        /// passed into every PathConfiguration.
        /// </summary>
        public Tuple<int, int> BiLxfmLVersion { get; private set; }

        public DBIXAudioManager AudioManager
        {
            get
            {
                // Lazy creation parents the audio manager under this object, so it shares this
                // object's lifetime.
                if (_audioManagerInstance == null)
                {
                    _audioManagerInstance = Instantiate(audioManagerPrefab, transform);
                }

                return _audioManagerInstance;
            }
        }

        public BiProgressTracker BiProgressTracker { get; private set; }

        public DBIXAppSettings DbixAppConfig { get; private set; }

        public bool EditMode { get; set; }

        public bool QuickAccessMode { get; set; }

        public static DbixApplication Instance { get; private set; }
        public static PopupManager PopupManager { get; protected set; }

        /// <summary>
        /// Needs SkuDraft loaded; the list comes from the configuration, so without a configuration
        /// asset this is false.
        /// </summary>
        public bool IsFourPlusSku()
        {
            return _fourPlusSkus.Contains(SkuDraft.SkuId);
        }

        public bool IsModularSku() {
            return _modularSkus.Contains(SkuDraft.SkuId);
        }

        /// <summary>
        /// _franchiseName is set in SetFranchise, so this is only usable after initialization has
        /// selected a franchise.
        /// </summary>
        public bool IsXmasFranchise() {
            return _franchiseName.Equals("Xmas");
        }

        /// <summary>
        /// Compares the loaded SKU id against one fixed SKU id string.
        /// </summary>
        public bool IsOcelot()
        {
            return SkuDraft.SkuId.Equals("4002020");
        }

        /// <summary>
        /// Later instances return before base.Awake, so only the first instance runs the base setup
        /// and the loading-screen link fallback.
        /// </summary>
        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                return;
            }

            base.Awake();

            // Without an object set on the link, the serialized loadingScreen's object becomes its
            // target.
            if (loadingScreenLink.gameObject == null)
            {
                loadingScreenLink.gameObject = loadingScreen.gameObject;
            }
        }

        /// <summary>
        /// Entry point for a session. Manager must be assigned before this call, since its tracking
        /// methods are bound here without a null check. With UseConfigurationAsset the SKU loads
        /// only after the configuration succeeds; on failure the SKU is never loaded and
        /// CheckAndFail has already shown an error.
        /// </summary>
        public void InitializeDBIX(DBIXManager.DBIXArgs args, DBIXAppSettings appConfig)
        {
            _dbixArgs = args;

            DbixAppConfig = appConfig;

            // The popup manager is static and created once, so later sessions reuse it; its exit
            // action routes back to ExitToParentApp.
            if (PopupManager == null)
            {
                PopupManager = Instantiate(Resources.Load<PopupManager>("Prefabs/PopupManager"), transform.parent, true);
                PopupManager.Initialize(args.Locale, false, true, ExitToParentApp);
            }

            DbixEndpoints dbixEndpoints = new DbixEndpoints();
            BundleManifest bundleManifest = new BundleManifest();

            provider = new DbixAssetProvider(args.ConfigLoadMethod, args.ModelLoadMethod, args.ResourcesLoadMethod, args.Environment, bundleManifest, dbixEndpoints, appConfig.UseBrickRevisioning);

            Asset.Tracking = TrackingDBIX.Instance;

            // Removing before adding keeps one subscription each when InitializeDBIX runs again in
            // a later session.
            TrackingDBIX.Instance.TrackStateEvent -= Manager.TrackState;
            TrackingDBIX.Instance.TrackCustomEvent -= Manager.TrackCustom;

            TrackingDBIX.Instance.TrackStateEvent += Manager.TrackState;
            TrackingDBIX.Instance.TrackCustomEvent += Manager.TrackCustom;

            TrackingDBIX.Instance.BlockOneTimeFlags();

            // Same remove-then-add pattern so SkuDraftLoaded is attached only once across repeated
            // initializations.
            SkuDraftLoadedEvent -= SkuDraftLoaded;
            SkuDraftLoadedEvent += SkuDraftLoaded;

            BrickGeometryAsset.OffsetDecorationSurfaces = true;

            BrickGeometryAsset.ScaleDownBricks = false;

            // Unity option that syncs Transform changes to the physics engine before physics
            // queries, without waiting for the next simulation step.
            Physics.autoSyncTransforms = true;

            if (appConfig.UseConfigurationAsset)
            {
                // SetFranchise must come after the configuration, because ReadConfiguration is
                // what fills _franchiseMapping.
                LoadConfiguration(_dbixArgs.SkuId, initSuccess =>
                {
                    if (initSuccess)
                    {
                        SetFranchise(_dbixArgs.Franchise);
                        loadingScreen.SetLoadingBricksColors(franchiseData.GetLoadingBarEmptyColor(), franchiseData.GetLoadingBarFullColor());
                        LoadSku(args.SkuId);
                    }
                });
            }
            else
            {
                // Without a configuration asset, the mapping holds only entries added through
                // AddFranchise, so unknown keys fall back to "default".
                SetFranchise(_dbixArgs.Franchise);
                loadingScreen.SetLoadingBricksColors(franchiseData.GetLoadingBarEmptyColor(), franchiseData.GetLoadingBarFullColor());
                LoadSku(args.SkuId);
            }            
        }

        /// <summary>
        /// Resolves a franchise key to a name and pushes it to franchiseData. An unknown key is
        /// logged and replaced by "default", so franchiseData always receives a name.
        /// </summary>
        private void SetFranchise(string franchise) {
            var key = franchise;
            if (_franchiseMapping.ContainsKey(key)) {
                _franchiseName = _franchiseMapping[key];
            }
            else {
                LEGOLogger.LogInfo("Franchise '{0}' not found in franchise mapping. Defaulting.", key);
                _franchiseName = "default";
            }
            franchiseData.SetFranchise(_franchiseName);
        }

        public bool ContinueWhereLeftOff()
        {
            return _dbixArgs.Continue;
        }

        /// <summary>
        /// Cleared once a path finishes loading, so "continue" applies only to the first path
        /// loaded in a session.
        /// </summary>
        public void DisableContinueWhereLeftOff()
        {
            _dbixArgs.Continue = false;
        }

        /// <summary>
        /// Keeps the first id given for a name; unlike ReadConfiguration, a duplicate name here
        /// does not overwrite.
        /// </summary>
        public void AddFranchise(string name, string id) {
            if (!_franchiseMapping.ContainsKey(name)) {
                _franchiseMapping.Add(name, id);
            }
        }

        /// <summary>
        ///     Loads an SKU draft. A SKU draft is a skeleton for a model, containing URLs for thumbnails and data to be
        ///     downloaded later.
        /// </summary>
        /// <param name="skuNr"></param>
        private void LoadSku(string skuNr)
        {
            // The three flags from the app settings decide whether the LXFML and cover images are
            // part of the draft download.
            SkuDraft = new SkuDraft(Provider, skuNr, DbixAppConfig.LoadLxfmlAsPartOfSku, DbixAppConfig.LoadSubmodelCover, DbixAppConfig.LoadPathCover);

            if (DbixAppConfig.ShowLoadingScreen)
            {
                loadingScreen.ShowLoadingScreen(SkuDraft, true, true, true);
                loadingScreen.SetLoadingBricksColors(franchiseData.GetLoadingBarEmptyColor(), franchiseData.GetLoadingBarFullColor());
            }
            
            // Outcomes are told apart by status: exact SUCCESS sets up progress tracking, reads
            // misc-step and pay-attention data, tracks and raises the event. Any status with the
            // FAILURE bit exits the app. Every other status raises the event with null.
            RequestOperator.Instance.ScheduleSingle(SkuDraft, (status, caller) =>
            {
                if (status == EntityStatus.SUCCESS)
                {
                    // Progress is read for the whole SKU here, and LoadPath later asks this
                    // tracker for per-path or modular progress.
                    BiProgressTracker = new BiProgressTracker(_dbixArgs.IgnoreProgress);
                    BiProgressTracker.LoadSkuProgress(SkuDraft);
                    SkuDraft.ReadMiscStepsData();
                    SkuDraft.ReadPayAttentionData();
                    TrackingDBIX.Instance.TrackCustomModelSelectionScreen(skuNr);
                    SkuDraftLoadedEvent?.Invoke(SkuDraft);
                }
                else if ((status & EntityStatus.FAILURE) == EntityStatus.FAILURE)
                {
                    ExitToParentApp();
                }
                else
                {
                    SkuDraftLoadedEvent?.Invoke(null);
                }
            }, 1);
        }

        /// <summary>
        /// Ignores null, which LoadSku sends for statuses that are neither success nor failure, so
        /// SkuDraft keeps its value then.
        /// </summary>
        private void SkuDraftLoaded(SkuDraft skuDraft)
        {
            if (skuDraft == null)
            {
                return;
            }

            SkuDraft = skuDraft;
        }

        /// <summary>
        ///     Loads a submodel. A submodel is where a set of paths is stored with the data needed to be played in the app.
        /// </summary>
        /// <param name="submodel"></param>
        /// <returns></returns>
        public bool LoadSubModel(Submodel submodel)
        {
            // Parses the submodel's LXFML text into BuildingInstruction and records the version.
            // On an exception, BuildingInstruction and Submodel keep their earlier values, and
            // false is returned after a popup or log chosen by exception type.
            using (var ms = Utils.GenerateStreamFromString(submodel.LxfmlAsset.XmlText))
            {
                try
                {
                    BuildingInstruction = BuildingInstructionFactory.Create(ms, out var version);
                    BiLxfmLVersion = version;
                }
                catch (Exception e)
                {
                    // A VersionException asks the user to update the app, and a FormatException
                    // reports a failed SKU load. Any other exception is only logged as an error,
                    // with no popup.
                    var versionException = e as VersionException;
                    var formatException = e as FormatException;

                    if (versionException != null)
                    {
                        PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.UpdateApp, true);
                        LEGOLogger.LogWarning("LXFML version is not supported!");
                    }
                    else if (formatException != null)
                    {
                        PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.SkuLoadFailed, true);
                        LEGOLogger.LogWarning("Error parsing the LXFML for submodel '{0}'", submodel.Name);
                    }
                    else
                    {
                        LEGOLogger.LogError(e.ToString());
                    }

                    return false;
                }
            }

            // Submodel is set only on success, so GetBrickDrafts and LoadPath see a submodel that
            // matches BuildingInstruction.
            if (BuildingInstruction != null)
            {
                Submodel = submodel;
                TrackingDBIX.Instance.TrackCustomModelPathSelectionScreen();
                return true;
            }

            PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.SkuLoadFailed, true);
            LEGOLogger.LogWarning("Error parsing the LXFML for submodel '{0}'", submodel.Name);
            return false;
        }
        
        /// <summary>
        /// Parses another submodel's LXFML without touching BuildingInstruction, Submodel, tracking
        /// or popups; any exception yields null after logging.
        /// </summary>
        public BuildingInstruction LoadSubModelNoTracking (Submodel submodel)
        {
            using (var ms = Utils.GenerateStreamFromString(submodel.LxfmlAsset.XmlText))
            {
                try
                {
                    return BuildingInstructionFactory.Create(ms, out var version);
                }
                catch (Exception e)
                {
                    LEGOLogger.LogError(e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds the element list for the whole SKU. It counts unique bricks in the current
        /// submodel's bags and loose elements, then parses every other submodel and keeps, per icon
        /// key, the largest count seen. For example, a key counted 3 here and 5 in another submodel
        /// ends at 5, not 8. The merged counts are expanded back into repeated bricks, handed to
        /// the ElementListController, and its distinct drafts are returned. BuildingInstruction,
        /// Submodel and SkuDraft must be loaded first.
        /// </summary>
        public List<BrickDraft> GetBrickDrafts()
        {
            Dictionary<string, Tuple<Brick, int>> iconUrlAndCount = new Dictionary<string, Tuple<Brick, int>>();
            var brickList = new List<Brick>();
            foreach (var bag in BuildingInstruction.Bags)
            {
                brickList.AddRange(bag.Value.Elements.Bricks);
            }
            brickList.AddRange(BuildingInstruction.LooseElements.Bricks);

            foreach (var icon in ElementListController.CountUniqueBricks(brickList))
            {
                if (!iconUrlAndCount.ContainsKey(icon.Key))
                {
                    iconUrlAndCount.Add(icon.Key, icon.Value);
                }
            }

            foreach (var _submodel in SkuDraft.Submodels)
            {
                // The list is reused per submodel, so clearing it stops the current submodel's
                // bricks from being counted again.
                brickList.Clear();
                // The current submodel is already counted from BuildingInstruction and is not
                // parsed a second time.
                if (_submodel != Submodel)
                {
                    // b is null if this submodel's LXFML fails to parse, and that submodel is
                    // then skipped.
                    var b = LoadSubModelNoTracking(_submodel);
                    if (b == null)
                    {
                        continue;
                    }
                    foreach (var bag in b.Bags)
                    {
                        brickList.AddRange(bag.Value.Elements.Bricks);    
                    }
                    brickList.AddRange(b.LooseElements.Bricks);
                    foreach (var icon in ElementListController.CountUniqueBricks(brickList))
                    {
                        if (!iconUrlAndCount.ContainsKey(icon.Key))
                        {
                            iconUrlAndCount.Add(icon.Key, icon.Value);
                        }
                        else
                        {
                            if (iconUrlAndCount[icon.Key].Item2 < icon.Value.Item2)
                            {
                                iconUrlAndCount[icon.Key] = icon.Value;
                            }
                        }
                    }
                }
            }
            
            List<Brick> brickDrafts = new List<Brick>();
            // Each key contributes its brick Item2 times; SetBricks receives the expanded list.
            foreach (var bricks in iconUrlAndCount)
            {
                for (int i = 0; i < bricks.Value.Item2; i++)
                {
                    brickDrafts.Add(bricks.Value.Item1);
                }
            }

            var component = elementListLink.gameObject.GetComponent<ElementListController>();
            component.SetBricks(SkuDraft.SkuId, Submodel.VXID, brickDrafts, Provider);

            return component.GetDistinctBrickDrafts();
        }

        /// <summary>
        ///     Loads the element list for the users. Must be done after this.LoadSubModel.
        /// </summary>
        public void LoadElementsList(Action onSuccess, Action<PopupManager.ErrorPopup, bool> onFail, Action onImmediate)
        {
            // Schedules downloads for the drafts that GetBrickDrafts stored on the controller
            // through SetBricks, so that call must come first.
            ElementListController listController = elementListLink.gameObject.GetComponent<ElementListController>();
            var bricks = listController.GetDistinctBrickDrafts();
            RequestOperator.Instance.ScheduleMany(bricks, null, 1, status =>
            {
                // Exact SUCCESS shows the list and calls onSuccess. Exact FAILURE only unloads
                // unused resources and calls neither callback. Any other status calls onFail, with
                // a timed no-internet popup when offline and an untimed load-failed popup
                // otherwise.
                if (status == EntityStatus.SUCCESS)
                {
                    Resources.UnloadUnusedAssets();

                    listController.ShowList();
                    onSuccess?.Invoke();
                }
                else if (status == EntityStatus.FAILURE)
                {
                    Resources.UnloadUnusedAssets();
                }
                else
                {
                    if (!HasInternetConnection())
                        onFail?.Invoke(PopupManager.ErrorPopup.PathNoInternet, true);
                    else
                        onFail?.Invoke(PopupManager.ErrorPopup.PathLoadFailed, false);
                }
            }, InterruptProgressOnFail);

            // Runs right after scheduling, without waiting for the downloads to finish.
            onImmediate?.Invoke();
        }

        public void CleanElementsList()
        {
            elementListLink.gameObject.GetComponent<ElementListController>().Dispose();
        }

        /// <summary>
        ///     Loads a path. Selects the correct path and downloads the required models. If the models are already downloaded,
        ///     the start step is set.
        /// </summary>
        /// <param name="path">Path to load.</param>
        public void LoadPath(Submodel.Path path)
        {
            // Convenience overload wiring the UI: success shows the step UI and hides loading,
            // failure shows the popup, resets input locks and hides loading, and the immediate
            // callback shows loading for the draft.
            LoadPath(path, () =>
            {
                DbixUI.SetStepUIVisible(true);
                DbixUI.HideLoading(true);
            }, (error, timed) =>
            {
                PopupManager.ShowErrorPopup(error, true, timed);
                InputManager.Instance.ResetAllLocks();
                DbixUI.HideLoading(true);
            }, pathDraft =>
            {
                DbixUI.ShowLoading(pathDraft);
            });
        }

        /// <summary>
        /// Needs BuildingInstruction and Submodel from LoadSubModel and BiProgressTracker from
        /// LoadSku. The bag mapping covers all bricks of the root sub-build and is shared by the
        /// draft and the player configuration. onImmediate receives null when the path's sub-build
        /// is missing; onFail has already run in that case.
        /// </summary>
        public void LoadPath(Submodel.Path path, Action onComplete, Action<PopupManager.ErrorPopup, bool> onFail,
            Action<PathDraft> onImmediate)
        {
            MaterialFactory.useCustomPipeline = true;

            PathDraft pathDraft = null;

            bool isModular = false;
            var bricks = BuildingInstruction.RootSubBuild.GetBricks();
            var bagMapping = BuildingInstruction.GetBrickBagMapping(bricks);

            // The lambda reads pathDraft when it runs, not when it is created, so it sees the
            // draft returned and assigned here.
            pathDraft = LoadPathDraft(path, bagMapping, out isModular, () =>
            {
                // DisableContinueWhereLeftOff runs before player setup, so only the first path of
                // a session can resume.
                PathLoadedEvent?.Invoke();
                DisableContinueWhereLeftOff();

                StartCoroutine(Utils.WaitAndActionCo(_waitFinishLoadingTime, () =>
                {
                    var config = new PathConfiguration
                    {
                        pathDraft = pathDraft,
                        bagMapping = bagMapping,
                        pathProgress = isModular
                        ? BiProgressTracker.GetModularPathProgress(Submodel)
                        : BiProgressTracker.GetPathProgress(Submodel, path),
                        biLxfmLVersion = BiLxfmLVersion,
                        miscDataPathModel = GetMiscStepDataPath(path.PathName),
                        payAttentionPathModel = GetPayAttentionPath(path.PathName),
                        visibilityRange = BuildingInstruction.VisibilityRanges,
                        isModular = isModular
                    };

                    // Player comes from Setup, so LoadDbixScene must have completed before a path
                    // is loaded.
                    Player.SetupPath(config, onComplete, () => onFail?.Invoke(PopupManager.ErrorPopup.PathLoadFailed, false));
                }));
            }, onFail);

            onImmediate?.Invoke(pathDraft);
        }

        /// <summary>
        /// Selects the sub-build for a path and schedules its download. The name "modularPath"
        /// selects the whole root sub-build and marks the path modular; any other name is looked up
        /// among the root's sub-builds. A missing sub-build calls onFail and returns null.
        /// </summary>
        private PathDraft LoadPathDraft(Submodel.Path path, Dictionary<Brick, Bag> brickBagMapping, out bool isModular, Action onSuccess, Action<PopupManager.ErrorPopup, bool> onFail)
        {
            string modelName;
            SubBuild subBuild = null;
            if (path.PathName == "modularPath")
            {
                isModular = true;
                subBuild = BuildingInstruction.RootSubBuild;
            }
            else
            {
                isModular = false;
                subBuild = BuildingInstruction.RootSubBuild.GetSubBuildWithName(path.PathName);
            }

            if (subBuild == null)
            {
                LEGOLogger.LogWarning("Problem loading steps for path : {0}", path.PathName);
                onFail?.Invoke(PopupManager.ErrorPopup.PathLoadFailed, false);
                return null;
            }

            var looseBricks = BuildingInstruction.LooseElements.Bricks;

            PathDraft pathDraft;
            // When bag-mapped bricks and loose bricks differ in count, bag bricks are added to the
            // draft unless DisableBricksInBags is set; with equal counts the draft is built
            // without them.
            if (brickBagMapping.Count != looseBricks.Count)
            {
                var bricks = looseBricks.Where(brick => !brick.IsStickerBrick()).ToList();
                pathDraft = new PathDraft(Provider, subBuild, SkuDraft.SkuId, Submodel.VXID, Submodel.Revision,
                    path.PathVideoData);

                if(!Instance.DbixAppConfig.DisableBricksInBags)
                    pathDraft.AddBagBricks(brickBagMapping);
            }
            else
            {
                pathDraft = new PathDraft(Provider, subBuild, SkuDraft.SkuId, Submodel.VXID, Submodel.Revision,
                    path.PathVideoData);
            }

            if (pathDraft != null)
            {
                // The model name is used only in the failure tracking calls below. Modular paths
                // use their first step's name and others use their parent sub-build's name.
                if (isModular)
                {
                    modelName = subBuild.Steps.First().Name;
                }
                else
                {
                    modelName = subBuild.Parent.Name;
                }

                RequestOperator.Instance.ScheduleSingle(pathDraft, (status, caller) =>
                {
                    if (status == EntityStatus.SUCCESS)
                    {
                        Resources.UnloadUnusedAssets();
                        onSuccess?.Invoke();
                    }
                    else if (caller.IsFailed())
                    {
                        // A network failure while offline gives the timed no-internet popup. Any
                        // other failure gives the load-failed popup and records missing-asset and
                        // wrong-data events.
                        if (caller.IsFailedNetwork() && !HasInternetConnection())
                        {
                            onFail?.Invoke(PopupManager.ErrorPopup.PathNoInternet, true);
                            TrackingDBIX.Instance.TrackCustomMissingInternetConnection(SkuDraft.SkuId, modelName);
                        }
                        else
                        {
                            onFail?.Invoke(PopupManager.ErrorPopup.PathLoadFailed, false);
                            TrackingDBIX.Instance.TrackCustomMissingAsset(SkuDraft.SkuId, modelName,
                                path.PathName);
                            TrackingDBIX.Instance.TrackCustomWrongAssetData(SkuDraft.SkuId, modelName,
                                path.PathName);
                        }

                        LEGOLogger.LogInfo("Couldn't download brick data for BI");
                    }
                }, 1);
            }

            return pathDraft;
        }

        /// <summary>
        /// Loads the configuration, then a batch of secondary assets, and reports through success.
        /// In standalone mode assets load from the bundled resource path, and otherwise remotely.
        /// Endpoints and franchise names are read as soon as the configuration parses, before the
        /// batch is scheduled, so the sticker-rotation and NPS URLs can resolve. Every failure path
        /// calls CheckAndFail before reporting false.
        /// </summary>
        public void LoadConfiguration(string skuId, Action<bool> success) {
            var standaloneResourceMode = StandaloneMode ? LoadMethod.RESOURCES : LoadMethod.REMOTE;

            var resourceLocation = "DBIX/DBIX_BundledConfig";

            var configurationAsset =
                Provider.ConfigurationAsset(Manager?.GetDBIXConfigurationXml(), resourceLocation, standaloneResourceMode);

            RequestOperator.Instance.ScheduleSingle(configurationAsset, (configStatus, entity) =>
            {
                if (configStatus == EntityStatus.SUCCESS)
                {
                    var configuration = JsonUtility.FromJson<ConfigurationContainer>(((JsonAsset)configurationAsset).JsonText).configuration;
                    ReadConfiguration(configuration);

                    var manifestAsset = Provider.BundleManifestAsset(Manager?.GetBundleManifestXml());
                    var stickerRotationsAsset = Provider.StickerRotationsAsset(standaloneResourceMode);
                    var conflictingElements = Provider.ConflictingElementsAsset(LoadMethod.REMOTE);
                    var alignmentElements = Provider.AlignmentElementsAsset(LoadMethod.REMOTE);

                    // Empty or missing values give empty lists; entries are matched against SkuId
                    // exactly as split on commas.
                    var fourPlusSkuList = configuration.customvalues.four_plus_skus;
                    _fourPlusSkus = string.IsNullOrEmpty(fourPlusSkuList) ? new List<string>() : fourPlusSkuList.Split(',').ToList();
                    var modularSkusList = configuration.customvalues.modular_skus;
                    _modularSkus = string.IsNullOrEmpty(modularSkusList) ? new List<string>() : modularSkusList.Split(',').ToList();

                    var assets = new List<Entity> { stickerRotationsAsset };

                    // The bundle manifest is fetched and loaded only when bundle assets are
                    // streamed.
                    if (Provider.BundleAssetsLoadMethod == LoadMethod.STREAMING)
                    {
                        assets.Add(manifestAsset);
                    }

                    string npsThreshold = null;
                    string npsEnabled = null;
                    // The NPS strings are captured now, but NPSConfiguration is built only after
                    // the card textures in this batch have loaded.
                    if (DbixAppConfig.EnableNPS)
                    {
                        npsThreshold = configuration.customvalues.npscompletioncondition;
                        npsEnabled = configuration.customvalues.enablenps;
                        _npsCardFreeAsset = NPSCardAsset(true, _dbixArgs.GetLanguage());
                        _npsCardTakenAsset = NPSCardAsset(false, _dbixArgs.GetLanguage());
                        assets.AddRange(new List<Entity>{_npsCardFreeAsset, _npsCardTakenAsset});
                    }

                    if (DbixAppConfig.EnableConflictingElements)
                    {
                        assets.Add(conflictingElements);
                    }

                    if (DbixAppConfig.EnableEOPAlignmentElements)
                    {
                        assets.Add(alignmentElements);
                    }

                    // Every entity added above is read only on exact SUCCESS of the whole batch;
                    // any other status counts as failure.
                    RequestOperator.Instance.ScheduleMany(assets.ToArray(), null, 1, secondaryAssetsStatus =>
                    {
                        if (secondaryAssetsStatus == EntityStatus.SUCCESS)
                        {
                            if (Provider.BundleAssetsLoadMethod == LoadMethod.STREAMING)
                            {
                                Provider.Manifest.LoadFromAsset((XmlAsset)manifestAsset);
                            }

                            ReadStickerRotations(stickerRotationsAsset);

                            if (DbixAppConfig.EnableNPS)
                            {
                                NpsConfiguration = new NPSConfiguration(npsThreshold, _npsCardFreeAsset, _npsCardTakenAsset, npsEnabled);
                            }

                            if (DbixAppConfig.EnableConflictingElements)
                            {
                                ReadConflictingElements(conflictingElements);
                            }

                            if (DbixAppConfig.EnableEOPAlignmentElements)
                            {
                                ReadAlignmentElements(alignmentElements);
                            }

                            success.Invoke(true);
                        }
                        else
                        {
                            CheckAndFail(skuId);
                            success.Invoke(false);
                        }
                    }, true);
                }
                else
                {
                    CheckAndFail(skuId);
                    success.Invoke(false);
                }
            }, 1);
        }

        /// <summary>
        /// Each reader skips a null asset and casts it to the asset type its format needs, JSON
        /// here and XML for alignment elements.
        /// </summary>
        private void ReadConflictingElements(Asset conflictingElements) {
            if (conflictingElements != null) {
                var json = ((JsonAsset)conflictingElements).JsonText;
                ConflictingElements = JsonUtility.FromJson<ConflictingElementsModel>(json);
            }
        }

        private void ReadAlignmentElements(Asset alignmentElements) {
            if (alignmentElements != null) {
                var xml = ((XmlAsset)alignmentElements).XmlText;
                AlignmentElements = new AlignmentElementsModel(xml);
            }
        }

        /// <summary>
        /// Shows a load-failed popup with missing-asset tracking when online, or a no-internet
        /// popup with connection tracking when offline; the underscores fill the unknown model and
        /// path fields.
        /// </summary>
        private void CheckAndFail(string skuId)
        {
            if (HasInternetConnection())
            {
                PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.SkuLoadFailed, true);
                LEGOLogger.LogWarning("Couldn't download DBIX configuration");
                
                TrackingDBIX.Instance.StoreMissingError(TrackingDBIX.DATA_ISSUES_TYPE.CUSTOM, "Could not load DBIX Configuration");
                TrackingDBIX.Instance.TrackCustomMissingAsset(skuId, "_", "_");
            }
            else
            {
                PopupManager.ShowErrorPopup(PopupManager.ErrorPopup.SkuNoInternet, true);
                LEGOLogger.LogWarning("Lost internet connection");
                TrackingDBIX.Instance.TrackCustomMissingInternetConnection(skuId, "_");
            }
        }
        
        /// <summary>
        /// Reads the "rotations" root element by local name, so any XML namespace is ignored. Every
        /// child with attributes supplies sheet and sticker attributes and an integer in its text.
        /// For example, a child with sheet S, sticker 2 and text 90 stores 90 under S then 2, and a
        /// repeated pair overwrites the earlier value.
        /// </summary>
        public void ReadStickerRotations(Asset stickerRotationsAsset)
        {
            var xmlContent = ((XmlAsset)stickerRotationsAsset).XmlText;
            var rotations = xmlContent.GetXmlDocument().SelectSingleNode("*[local-name()='rotations']");
            foreach (var rotation in rotations)
            {
                var rotationNode = (XmlNode) rotation;
                if (rotationNode.Attributes.Count > 0)
                {
                    var sheetId = rotationNode.Attributes["sheet"].Value;
                    var stickerNr = rotationNode.Attributes["sticker"].Value;
                    if (!_stickerRotations.ContainsKey(sheetId))
                    {
                        _stickerRotations[sheetId] = new Dictionary<string, int>();
                    }
                    _stickerRotations[sheetId][stickerNr] = int.Parse(rotationNode.InnerText);
                }
            }
        }

        /// <summary>
        /// Falls back to the "default" language when no card URL exists for the requested language.
        /// </summary>
        public TextureAsset NPSCardAsset(bool free, string language)
        {
            var url = Provider.DbixEndpoints.NPSCard(free, language);

            if (string.IsNullOrEmpty(url))
            {
                url = Provider.DbixEndpoints.NPSCard(free, "default");
            }

            return Provider.NPSCardTextureAsset(url) as TextureAsset;
        }

        /// <summary>
        /// Returns the stored rotation as a float, or 0 when the sheet or sticker is unknown, so
        /// unlisted stickers are not rotated.
        /// </summary>
        public float GetStickerDiecutOrientationDelta(string sheetID, string stickerNr) 
        {
            if (_stickerRotations.ContainsKey(sheetID) && _stickerRotations[sheetID].ContainsKey(stickerNr))
            {
                return _stickerRotations[sheetID][stickerNr];
            }
            return 0f;
        }

        /// <summary>
        /// Looks up the current submodel's data by VXID, then the path by id; either lookup missing
        /// yields null, which PathConfiguration then carries.
        /// </summary>
        private MiscDataPath GetMiscStepDataPath(string path)
        {
            if (SkuDraft.MiscStepDataModels.ContainsKey(Submodel.VXID))
            {
                return SkuDraft.MiscStepDataModels[Submodel.VXID].paths.Find(p => p.id.Equals(path));
            }

            return null;
        }

        public PayAttentionPath GetPayAttentionPath(string path) {
            if (SkuDraft.PayAttentionModels.ContainsKey(Submodel.VXID)) {
                return SkuDraft.PayAttentionModels[Submodel.VXID].paths.Find(p => p.id.Equals(path));
            }

            return null;
        }

        /// <summary>
        /// Runs once the scenes are loaded: dependencies first, so DbixUI exists before SetupDbixUi
        /// activates it and raises the ready event.
        /// </summary>
        private void Setup()
        {
            TrackingDBIX.Instance.BlockOneTimeFlags();

            SetupDependencies();
            SetupDbixUi();
        }

        private void SetupDependencies()
        {
            if (StepCamera == null)
            {
                StepCamera = stepCameraSO.stepCamera.GetComponent<StepCamera>();
            }

            // A new BiPlayer component is added on each setup; ExitToParentApp destroys it.
            Player = gameObject.AddComponent<BiPlayer>();
            Player.Init(StepCamera);

            Player.StepChangedEvent += PlayerStepChangedCallback;
            Player.PostStepEvent += PlayerPostStep;

            // Subscribers of PlayerSetupFinishedEvent are notified before the brick swapper is set
            // up with the same path info.
            Player.SetupFinishedEvent += pathInfo =>
            {
                PlayerSetupFinishedEvent?.Invoke(pathInfo);
                StepCamera.brickSwapper.Setup(pathInfo);
            };

            if (DbixUI == null)
            {
                DbixUI = GameObject.Find("DbixUI").GetComponent<DbixUI>();
            }

            DbixUI.Setup();

            // The launch argument decides the initial audio state, which is stored before the
            // audio manager is toggled.
            storedAudioState = _dbixArgs.SoundEnabled;
            AudioManager.ToggleAudio(storedAudioState);

            InputManager.Instance.Init();
        }

        private void SetupDbixUi()
        {
            DbixUI.gameObject.SetActive(true);
            DBIXReadyEvent?.Invoke();
            DbixUI.OnFinishLoadingSKU();
        }

        /// <summary>
        /// Endpoints and named assets share one endpoint table, so a later entry with an existing
        /// name is passed to AddEndpoint again. Every subtheme text maps to its catalog item's
        /// name, and a later subtheme with the same text overwrites. One fixed key is then mapped
        /// to "Xmas", which IsXmasFranchise checks.
        /// </summary>
        public void ReadConfiguration(ModelSDK.Configuration configuration) {
            foreach (var endpoint in configuration.endpoints) {
                Provider.DbixEndpoints.AddEndpoint(endpoint.name, endpoint.url);
            }
            
            foreach (var asset in configuration.assets) {
                Provider.DbixEndpoints.AddEndpoint(asset.name, asset.url);
            }

            foreach (var catalogItem in configuration.catalogitems) {
                foreach (var subTheme in catalogItem.subthemes) {
                    _franchiseMapping[subTheme.text] = catalogItem.name;
                }
            }

            _franchiseMapping["267799b1-baa5-476e-a565-ffc3346c0a46"] = "Xmas";
        }

        public void StartPlayingCustomCelebrationAnimation()
        {
            CustomCelebrationStartedEvent?.Invoke();
        }

        /// <summary>
        /// Forwards to the step panel, which needs DbixUI from Setup.
        /// </summary>
        public void NotifyCustomCelebrationAnimationFinished()
        {
            DbixUI.StepPanelUI.CustomCelebrationAnimationEnded();
        }

        public void UiStateChanged(bool visible)
        {
            UiStateChangedEvent?.Invoke(visible);
        }

        /// <summary>
        /// Forwards only the destination step's index to listeners.
        /// </summary>
        private void PlayerPostStep(StepTransition stepTransition)
        {
            PlayerPostStepEvent?.Invoke(stepTransition.to.Index);
        }

        /// <summary>
        /// The order matters. Popups and franchise mapping are cleared and the player destroyed
        /// before listeners are told, and resources are freed before the scenes are unloaded.
        /// Unused assets are released, the loading screen closed and Manager notified only once
        /// unloading finishes.
        /// </summary>
        public void ExitToParentApp()
        {
            PopupManager.ClearQueue();
            
            _franchiseMapping.Clear();

            if (Player != null)
            {
                Destroy(Player);
            }

            ExitToParentAppEvent?.Invoke();

            CleanupSkuDraft();

            _npsCardFreeAsset?.UnloadResources();
            _npsCardTakenAsset?.UnloadResources();

            UnloadDbixScene(() =>
            {
                Resources.UnloadUnusedAssets();
                loadingScreen.CloseLoadingScreen(true);
                Manager?.OnDBIXExit();
            });
        }

        /// <summary>
        /// In a custom app the draft is unloaded only when CleanupOnExit is set and a draft exists;
        /// otherwise any existing draft is unloaded.
        /// </summary>
        private void CleanupSkuDraft()
        {
            if (DbixAppConfig.CustomApp)
            {
                if (!(DbixAppConfig.CleanupOnExit && (SkuDraft != null)))
                {
                    return;
                }
            }
            else
            {
                if (SkuDraft == null)
                {
                    return;
                }
            }
            
            SkuDraft.UnloadResources();
        }

        /// <summary>
        /// Without choose-your-path there is no screen to return to, so leaving the player also
        /// exits the app.
        /// </summary>
        public void ExitPlayer()
        {
            ExitPlayerEvent?.Invoke();

            if (!DbixAppConfig.HasChooseYourPath)
            {
                ExitToParentApp();
            }
        }

        /// <summary>
        /// Does nothing unless UsePlayerStepChangedEvent is set. Otherwise all input zones are
        /// locked until a handler invokes the supplied completion action.
        /// </summary>
        public void PlayerStepChangedCallback(StepInfo stepInfo)
        {
            if (!DbixAppConfig.UsePlayerStepChangedEvent)
            {
                return;
            }
            
            InputManager.Instance.LockZones(InputManager.Zone.ALL);
            PlayerStepChangedEvent?.Invoke(stepInfo.Index, () =>
            {
                InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
            });
        }

        /// <summary>
        /// Loads the main scene, additively or replacing the current one, and makes it active. With
        /// choose-your-path a second scene is then loaded additively. Setup and doneCallback run
        /// only after every scene has loaded, because setup finds "DbixUI" by name.
        /// </summary>
        public void LoadDbixScene(Action doneCallback)
        {
            if (!DbixAppConfig.ShowLoadingScreen)
            {
                loadingScreen.ShowSimpleLoadingScreen(null, false, false, true);
            }

            // Recorded before loading so UnloadDbixScene can restore it later.
            _lastActiveScene = SceneManager.GetActiveScene().name;

            SceneManager.LoadSceneAsync(Scenes.SCENE_DBIX_MAIN,
                DbixAppConfig.LoadScenesAdditively ? LoadSceneMode.Additive : LoadSceneMode.Single).completed += delegate(
                AsyncOperation a)
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(Scenes.SCENE_DBIX_MAIN));

                if (DbixAppConfig.HasChooseYourPath)
                {
                    SceneManager.LoadSceneAsync(Scenes.SCENE_DBIX_BRITERO, LoadSceneMode.Additive).completed += b =>
                    {
                        Setup();
                        doneCallback?.Invoke();
                    };
                }
                else
                {
                    Setup();
                    doneCallback?.Invoke();
                }
            };
        }

        /// <summary>
        /// Finishes at once if the main scene is not loaded. Additive mode unloads the main scene,
        /// restores the previous active scene, then unloads the choose-your-path scene if used.
        /// Single mode instead loads a return scene.
        /// </summary>
        private void UnloadDbixScene(Action unloadFinished)
        {
            var dbixScene = SceneManager.GetSceneByName(Scenes.SCENE_DBIX_MAIN);
            if (!dbixScene.IsValid())
            {
                unloadFinished?.Invoke();
                return;
            }

            if (DbixAppConfig.LoadScenesAdditively)
            {
                SceneManager.UnloadSceneAsync(Scenes.SCENE_DBIX_MAIN).completed += delegate(AsyncOperation op)
                {
                    if (_lastActiveScene != null)
                    {
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(_lastActiveScene));
                        _lastActiveScene = null;
                    }

                    if (DbixAppConfig.HasChooseYourPath)
                    {
                        SceneManager.UnloadSceneAsync(Scenes.SCENE_DBIX_BRITERO).completed += delegate(AsyncOperation o)
                        {
                            unloadFinished?.Invoke();
                        };
                    }
                    else
                    {
                        unloadFinished?.Invoke();
                    }
                };
            }
            else
            {
                // A custom app returns to the recorded scene, quick-access mode to the
                // quick-access scene, and otherwise to the entry scene.
                var lastScene = DbixAppConfig.CustomApp ? _lastActiveScene : QuickAccessMode ? Scenes.SCENE_QUICK_ACCESS : Scenes.SCENE_ENTRY_DBIX;
                SceneManager.LoadSceneAsync(lastScene, LoadSceneMode.Single).completed +=
                    delegate(AsyncOperation op) { unloadFinished?.Invoke(); };
            }
        }
    }
}
