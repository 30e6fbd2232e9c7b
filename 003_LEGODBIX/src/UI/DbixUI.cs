/*
 * Acts as the hub for the build-instructions UI. Setup instantiates the step panel prefab and
 * picks up the StepPanelUI through its link. It also configures the loading screen from franchise
 * data and subscribes to EOP manager and player events. StepPanelUI and LoadingScreen are only
 * assigned in Setup, so the bottom-area properties and the loading, visibility and EOP callbacks
 * need Setup to have run first. When the player finishes its setup, the EOP manager is initialized
 * before the step panel is given the path. Fullscreen and small EOP events turn step-panel
 * gestures off and on.
 */
using System;
using System.IO;
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.DBIX.UI 
{
    public class DbixUI : MonoBehaviour
    {
        #region Variables

        [SerializeField] private GameObjectLink loadingScreenLink = null;
        [SerializeField] private BackButtonHandler backButtonHandler = null;
        [SerializeField] private ChooseYourPathLink chooseYourPathLink = null;
        [SerializeField] private StepPanelUILink stepPanelUILink = null;
        [SerializeField] private EopManager eopManager = null;
        [SerializeField] private FranchiseData franchiseData = null;
        [SerializeField] private GameObject stepPanelUiPrefab = null;

        #endregion

        #region Properties

        public Vector2 BottomAreaSize
        {
            get
            {
                // Reads the step panel, so this throws before Setup has assigned it.
                return StepPanelUI.BottomPanel.rect.size;
            }
        }

        public Vector2 BottomAreaPosition
        {
            get 
            {
                // The z of the world position is dropped, and x and y are returned as is.
                return new Vector2(StepPanelUI.BottomPanel.transform.position.x, StepPanelUI.BottomPanel.transform.position.y);
            }
        }

        public StepPanelUI StepPanelUI
        {
            get;
            private set;
        }

        public EopManager EopManager
        {
            get
            {
                return eopManager;
            }
        }

        private LoadingScreen LoadingScreen 
        { 
            get; 
            set; 
        }

        #endregion

        #region Functions

        public void Setup()
        {
            // Landscape autorotation is only switched on when not in standalone mode, and neither
            // flag is ever set back to false here.
            if (LEGOApplication.StandaloneMode == false)
            {
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToLandscapeLeft = true;
            }

            Instantiate(stepPanelUiPrefab, transform);
            // The link is read only after the prefab instance has been created under this
            // transform.
            StepPanelUI = stepPanelUILink.stepPanelUI;

            LoadingScreen = loadingScreenLink.gameObject.GetComponent<LoadingScreen>();

            if (DbixApplication.Instance.DbixAppConfig.HasChooseYourPath)
            {
                // Path.Combine keeps the single slash, so a texture name "x" gives
                // "FranchiseBackgrounds/x".
                string loadingScreenBackgroundPath = Path.Combine("FranchiseBackgrounds/", franchiseData.GetBackgroundTextureName());
                LoadingScreen.SetLoadingBackgroundImage(AssetCache.GetAddResource<Texture2D>(loadingScreenBackgroundPath));
            }

            LoadingScreen.SetLoadingBricksColors(franchiseData.GetLoadingBarEmptyColor(), franchiseData.GetLoadingBarFullColor());

            // Setup adds these handlers and does not remove them, so running Setup twice would
            // make each callback fire twice.
            eopManager.EOPSmallEvent += EOPSmallCallback;
            eopManager.EOPFullscreenEvent += EOPFullscreenCallback;

            DbixApplication.Instance.Player.SetupFinishedEvent += SetupFinishedEventCallback;

            StepPanelUI.Setup();
        }

        private void SetupFinishedEventCallback(PathInfo pathInfo)
        {
            // The EOP manager is initialized before the step panel receives the path info.
            eopManager.Initialize();
            StepPanelUI.Init(pathInfo);
        }

        public void ShowLoading(Entity entity)
        {
            // A null entity shows nothing and leaves the loading screen as it was.
            if (entity == null)
            {
                return;
            }

            LoadingScreen.ShowLoadingScreen(entity, false, false, true);
        }

        public void HideLoading(bool force = false)
        {
            LoadingScreen.CloseLoadingScreen(force);
        }

        public void OnFinishLoadingSKU()
        {
            // Choose-your-path can be absent, and then finishing a SKU load does nothing here.
            if (chooseYourPathLink.chooseYourPath != null)
            {
                chooseYourPathLink.chooseYourPath.Initialize();
            }
        }

        public void ReturnToPaths()
        {
            if (chooseYourPathLink.chooseYourPath != null)
            {
                chooseYourPathLink.chooseYourPath.ReturnFromPath();
            }

            // The step UI is hidden even when there is no choose-your-path screen to return to.
            SetStepUIVisible(false);
        }

        public void SetStepUIVisible(bool visible)
        {
            StepPanelUI.gameObject.SetActive(visible);
        }

        public void AddBackButtonAction(Action action)
        {
            backButtonHandler.AddAction(action);
        }

        public void RemoveBackButtonAction(Action action)
        {
            backButtonHandler.RemoveAction(action);
        }

        private void EOPSmallCallback()
        {
            // Returning to the small EOP counts as the end of fullscreen and gives gestures back
            // to the step panel, the reverse of EOPFullscreenCallback.
            DbixApplication.Instance.Player.FullScreenEopEnded();
            StepPanelUI.RegisterGestures(true);
        }

        private void EOPFullscreenCallback()
        {
            DbixApplication.Instance.Player.FullScreenEopStarted();
            StepPanelUI.RegisterGestures(false);
        }

        #endregion
    }
}
