/*
 * Drives a scrollable chooser screen that lists submodels when the draft has more than one, then
 * the paths of a chosen submodel, and hands a picked path or the elements list to DbixApplication
 * to load. Initialize sets up the franchise background, the continue-where-left-off names and
 * seasonal effects, then calls DisplaySubmodels, which either builds submodel cards or goes
 * straight to DisplayPaths and LoadSubmodelPaths to build path cards. CurrentState decides what
 * the back button does: return from a load to the path list, go from paths back to submodels,
 * leave the reset-progress view, or exit to the parent app. Card lists are built on first use,
 * reused while the same submodel stays loaded, and destroyed when the app exits to its parent.
 * Path and elements-list loads run in coroutines whose handles are kept so the back button can
 * stop them. A survey card may be appended to the end of the path list once overall progress
 * reaches a configured threshold.
 */
using LEGO.DBIX;
using LEGO.DBIX.Model;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static LEGO.DBIX.PopupManager;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Shown by calling Initialize; Awake wires the listeners and then deactivates the object until
    /// Initialize reactivates it.
    /// </summary>
    public class ChoosePathUI : BRITERO_Base
    {
        // Serialized properties
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Button backButton;
        [SerializeField] private Button elementsButton;
        [SerializeField] private ToggleButton deleteButton = default;
        [SerializeField] private GameObjectLink loadingScreenLink;
        [SerializeField] private ScrollViewController scrollViewController;
        [SerializeField] private RectTransform contentParentRect = null;
        /// <summary>
        /// Plays the reset-progress bunch animations; on modular SKUs the same object also carries
        /// a ScrollViewContentsModular component, which several methods fetch from it with
        /// GetComponent.
        /// </summary>
        [SerializeField] private ScrollViewContentsDeleteProgress scrollViewContentsDeleteProgress = null;
        [SerializeField] private CameraBackground cameraBackground;
        [SerializeField] private GameObject confettiCannon;
        /// <summary>
        /// Enabled only while a last-entered path is to be resumed; cleared when no matching
        /// submodel or path card is found, or when a path is loaded.
        /// </summary>
        [SerializeField] private Image continueCoverImage;
        /// <summary>
        /// RawImage that SnowController renders into on Xmas franchises; the camera prefab below is
        /// instantiated by Initialize.
        /// </summary>
        [SerializeField] private GameObject snowPanel;
        [SerializeField] private GameObject snowCameraPrefab;

        [Header("Prefabs")]
        [Space]
        [SerializeField] private SubmodelElement submodelElementPrefab = default;
        [SerializeField] private PathElement pathElementPrefab = default;
        [SerializeField] private NpsElement npsElementPrefab = default;
        /// <summary>
        /// Used only for modular SKUs, as an extra card placed ahead of the regular path cards.
        /// </summary>
        [SerializeField] private ModularElement modularElementPrefab;
        [SerializeField] private Mask mask = null;
        [SerializeField] private Image maskImage = null;

        /// <summary>
        /// Opens the survey when the survey card asks for it, through ShowNPS.
        /// </summary>
        [SerializeField] private NpsController npsController = null;
        [SerializeField] private FranchiseData franchiseData = null;
        
        /// <summary>
        /// Image animated from screen centre while the elements list is being prepared.
        /// </summary>
        [SerializeField] private Sprite elementsListSprite = null;

        /// <summary>
        /// Fallback player, used when the streaming player below was not created or streaming is
        /// turned off.
        /// </summary>
        [SerializeField] private PathVideoPlayer videoPlayer = default;
        [SerializeField] private Transform videoPlayerAVProParent = default;
        /// <summary>
        /// One hint object per EducationalHintState, in the enum's order.
        /// </summary>
        [SerializeField] private GameObject[] educationalHints = null;

        /// <summary>
        /// Set true when a new submodel's paths are built and false on the submodel list. Together
        /// with IsModularSku it gates the modular-only steps: the extra modular card, the
        /// background panel, and the +1 index shift in the back handler.
        /// </summary>
        public bool IsLoadingPaths { get; private set; } = true;

        /// <summary>
        /// Handle of LoadPathCoroutine; cleared by the path-draft callback or when the back button
        /// stops the load.
        /// </summary>
        private Coroutine _loadBIPathCoroutine = null;

        /// <summary>
        /// Non-null while the elements list is loading, which is how the back handler tells an
        /// elements-list load apart from a path load.
        /// </summary>
        private Coroutine _loadElementsListCoroutine = null;
        /// <summary>
        /// Handle of the running preload animation, kept so the back button can stop it.
        /// </summary>
        private Coroutine _showLoadAnimationCoroutine = null;

        private BiProgressTracker _biProgressTracker = null;
        private Submodel _loadedSubmodel = null;

        /// <summary>
        /// Taken from Submodel.Index and used to refocus the submodel list when the user returns to
        /// it.
        /// </summary>
        private int _lastSelectedSubmodelIndex = 0;
        /// <summary>
        /// Index from RootSubBuild.GetPathIndex of the last path opened; reset to 0 when a
        /// different submodel's cards are built.
        /// </summary>
        private int _lastSelectedPathIndex = 0;

        /// <summary>
        /// Null until first built and again after ExitToParentAppCallback; the null check tells the
        /// methods below whether the cards exist.
        /// </summary>
        private List<SubmodelElement> _submodelsElements = null;
        /// <summary>
        /// Holds the optional modular card first, then one card per path, and possibly the survey
        /// card last.
        /// </summary>
        private List<PathElement> _pathElements = null;
        private LoadingScreen _loadingScreen = null;

        private NpsElement _npsElement = null;

        /// <summary>
        /// Names read from the progress tracker for resuming. They are empty strings when not
        /// resuming and become null once the auto-selection has clicked, so later rebuilds do not
        /// resume again.
        /// </summary>
        private string _lastEnteredSubmodel = null;
        private string _lastEnteredPath = null;

        public delegate void BackButtonPressedHandler();
        public event BackButtonPressedHandler BackButtonPressedEvent;

        /// <summary>
        /// Screen mode that selects the back-button behaviour; NONE lasts from Initialize until the
        /// first list is displayed.
        /// </summary>
        public enum State
        {
            NONE,
            SUBMODEL_VIEW,
            PATH_VIEW,
            /// <summary>
            /// Set while a path or the elements list is being loaded behind the loading screen.
            /// </summary>
            LOADING_PATH_VIEW,
            /// <summary>
            /// While set, CheckShowDeleteProgressButton leaves the delete button as it is.
            /// </summary>
            PROGRESS_RESET_VIEW
        };

        public State CurrentState { get; private set; }

        public enum EducationalHintState
        {
            TUC_CARRY_THAT_WEIGHT
        };

        /// <summary>
        /// Captured once in Awake so RestartBackButtonRectTransform can undo later moves or scaling
        /// of the back button.
        /// </summary>
        private Vector2 _backButtonAnchoredPosition;
        private Vector3 _backButtonScale;

        /// <summary>
        /// Created in Awake only when the app config supplies a prefab, so it can stay null.
        /// </summary>
        private VideoPlayerBase _playerAVPro;
        public VideoPlayerBase PlayerAvPro
        {
            get
            {
                return _playerAVPro;
            }
        }

        /// <summary>
        /// Runs once per instance. It captures the back button layout and replaces the
        /// inspector-set listeners of the three buttons with the callbacks below. Removing all
        /// listeners first keeps a callback from firing twice.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var backButtonRect = (RectTransform)backButton.transform;
            _backButtonAnchoredPosition = backButtonRect.anchoredPosition;
            _backButtonScale = backButtonRect.localScale;

            // Reset callbacks
            scrollViewController.GotoItemDoneEvent += GotoItemDoneCallback;
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackButtonPressedCallback);
            elementsButton.onClick.RemoveAllListeners();
            elementsButton.onClick.AddListener(LoadElementsList);

            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(DeleteProgress);

            // Once the reset-progress cards finish bunching in, both action buttons are hidden for
            // the duration of the reset view.
            scrollViewContentsDeleteProgress.BunchInAnimationEndedEvent += () =>
            {
                ShowDeleteProgressButton(false);
                ShowElementListButton(false);
            };

            // Removing before adding leaves exactly one subscription even if Awake runs on a
            // reused instance.
            DbixApplication.Instance.PathLoadedEvent -= PathLoadedCallback;
            DbixApplication.Instance.PathLoadedEvent += PathLoadedCallback;

            // The screen starts hidden; Initialize, ReturnFromPath or ShowLoading make it visible
            // again.
            gameObject.SetActive(false);

            // Unity's object-to-bool test: the prefab is instantiated under videoPlayerAVProParent
            // only when one is assigned.
            if (DbixApplication.Instance.DbixAppConfig.chooseYourPathAVProPrefab)
            {
                _playerAVPro = Instantiate(DbixApplication.Instance.DbixAppConfig.chooseYourPathAVProPrefab, videoPlayerAVProParent).GetComponent<VideoPlayerBase>();
            }
        }

        /// <summary>
        /// Runs each time the screen becomes visible and pairs with OnDisable, which reverses each
        /// step.
        /// </summary>
        private void OnEnable()
        {
            // The null-conditional call skips on-demand rendering setup when no controller
            // instance exists.
            OnDemandRenderingController.Instance?.StartOnDemandRendering();

            if (cameraBackground != null)
            {
                cameraBackground.enabled = false;
            }

            // Registers the back handler with the shared UI so it also answers the back action
            // routed through it, and not just the on-screen button.
            DbixApplication.Instance.DbixUI.AddBackButtonAction(BackButtonPressedCallback);

            // To avoid double tap in the UI after you left a path.
            Input.multiTouchEnabled = false;

            // Shows the back button, which PathLoadedCallback and ShowNPS may have hidden.
            ToggleButtons(true);

            maskImage.enabled = true;
            mask.enabled = true;
        }

        private void OnDisable()
        {
            if (cameraBackground != null)
            {
                cameraBackground.enabled = true;
            }

            /* Ensure that you are not trying to remove a listener once the UI has already been destroyed */
            if (DbixApplication.Instance.DbixUI)
            {
                DbixApplication.Instance.DbixUI.RemoveBackButtonAction(BackButtonPressedCallback);
            }
            // Restores multi-touch that OnEnable turned off while the chooser was shown.
            Input.multiTouchEnabled = true;

            mask.enabled = false;
            maskImage.enabled = false;
        }

        /// <summary>
        /// Unsubscribes from the application only while its instance still exists, and drops every
        /// external back-button subscriber.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (DbixApplication.Instance)
            {
                DbixApplication.Instance.ExitToParentAppEvent -= ExitToParentAppCallback;
                DbixApplication.Instance.PathLoadedEvent -= PathLoadedCallback;
            }

            BackButtonPressedEvent = null;
        }


        /// <summary>
        /// Entry point for showing the chooser. If resuming is on, it reads the last entered
        /// submodel and path; an empty or null path name turns resuming off. For example, a tracker
        /// result of ("Car", "") disables resuming, so the cover image stays hidden and no card is
        /// auto-clicked.
        /// </summary>
        public override void Initialize()
        {
            _lastEnteredSubmodel = string.Empty;
            _lastEnteredPath = string.Empty;
            if (DbixApplication.Instance.ContinueWhereLeftOff())
            {
                DbixApplication.Instance.BiProgressTracker.GetLastEnteredSubmodelAndPath(out _lastEnteredSubmodel, out _lastEnteredPath);
                if (_lastEnteredPath == null || _lastEnteredPath.Equals(string.Empty))
                {
                    DbixApplication.Instance.DisableContinueWhereLeftOff();
                }
            }

            continueCoverImage.enabled = DbixApplication.Instance.ContinueWhereLeftOff();

            // On Xmas franchises, music starts only when not resuming, and snow is turned on in
            // either case.
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                if (!DbixApplication.Instance.ContinueWhereLeftOff())
                {
                    DbixApplication.Instance.AudioManager.PlayBriteroMusic();
                }

                Instantiate(snowCameraPrefab);
                SnowController.Instance.SetTarget(snowPanel.GetComponent<RawImage>());
                SnowController.Instance.ToggleSnow(true);
            }

            gameObject.SetActive(true);

            // The loading screen is read from the linked object here and used by every show, hide
            // and back-from-loading call below.
            _loadingScreen = loadingScreenLink.gameObject.GetComponent<LoadingScreen>();

            SetFranchiseColors();

            // Removing before adding keeps a single subscription across repeated Initialize calls.
            DbixApplication.Instance.ExitToParentAppEvent -= ExitToParentAppCallback;
            DbixApplication.Instance.ExitToParentAppEvent += ExitToParentAppCallback;

            scrollViewController.gameObject.SetActive(true);
            // NONE makes the back button exit to the parent app until DisplaySubmodels or
            // DisplayPaths sets a real view.
            CurrentState = State.NONE;

            gameObject.SetActive(true);

            _biProgressTracker = DbixApplication.Instance.BiProgressTracker;

            // Both indices restart at the first item so a new session focuses the first card.
            _lastSelectedSubmodelIndex = 0;
            _lastSelectedPathIndex = 0;

            DisplaySubmodels();
        }

        public ScrollViewController GetScrollViewController()
        {
            return scrollViewController;
        }

        public void EnableBackButton(bool enable = true)
        {
            backButton.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Showing re-appends the stored survey card if one was created earlier. Hiding removes the
        /// last card only when it is the survey card, so this expects _pathElements to exist and
        /// hold at least one card.
        /// </summary>
        public void ShowNpsCard(bool show)
        {
            if (show)
            {
                if (_npsElement != null)
                {
                    _pathElements.Add(_npsElement);
                    _npsElement.gameObject.SetActive(true);    
                }
            }
            else
            {
                PathElement lastPathElement = _pathElements.Last();
                if (lastPathElement.GetComponent<NpsElement>() != null)
                {
                    _pathElements.Remove(lastPathElement);
                    _npsElement.gameObject.SetActive(false);
                }
            }
        }

        public void StopAnimations()
        {
            scrollViewController.StopAnimations();
        }

        /// <summary>
        /// Shows or hides the hint of one state; a state without a hint object does nothing.
        /// </summary>
        public void ChangeEducationalHintsState(EducationalHintState state, bool show)
        {
            // An enum value past the end of educationalHints is ignored; for example,
            // TUC_CARRY_THAT_WEIGHT is 0 and needs at least one hint object.
            var index = (int)state;
            if (index < educationalHints.Length)
            {
                educationalHints[index].SetActive(show);
            }
        }

        /// <summary>
        /// Puts the back button back at the position and scale it had when the screen woke up.
        /// </summary>
        public void RestartBackButtonRectTransform()
        {
            var backButtonRect = (RectTransform)backButton.transform;
            backButtonRect.anchoredPosition = _backButtonAnchoredPosition;
            backButtonRect.localScale = _backButtonScale;
        }

        /// <summary>
        /// Runs when the application reports a loaded path. It hides the back and elements-list
        /// buttons and locks the MAIN and PREVNEXT input zones.
        /// </summary>
        private void PathLoadedCallback()
        {
            backButton.gameObject.SetActive(false);
            ShowElementListButton(false);
            InputManager.Instance.LockZones(InputManager.Zone.MAIN | InputManager.Zone.PREVNEXT);
            OnDemandRenderingController.Instance?.StartOnDemandRendering();
        }

        /// <summary>
        /// Runs when the scroll view reaches a focused item; the delete button is re-evaluated and
        /// the elements-list button shown, unless the submodel list is open.
        /// </summary>
        private void GotoItemDoneCallback()
        {
            CheckShowDeleteProgressButton();
            ShowElementListButton(true);
        }

        private void EnableCheckmarkButtons(bool enable)
        {
            if (_pathElements != null)
            {
                for (int i = 0; i < _pathElements.Count; i++)
                {
                    if (_pathElements[i].isActiveAndEnabled)
                    {
                        _pathElements[i].EnableCheckmarkButton(enable);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the delete button only if every non-survey card is active in the hierarchy and
        /// completed. For example, with three paths of which two are done, the button is hidden. A
        /// built but empty list shows it, and the reset view leaves it as it is.
        /// </summary>
        private void CheckShowDeleteProgressButton()
        {
            if (CurrentState == State.PROGRESS_RESET_VIEW)
            {
                return;
            }

            if (_pathElements == null)
            {
                ShowDeleteProgressButton(false);
                return;
            }

            for (int i = 0; i < _pathElements.Count; i++)
            {
                if (_pathElements[i].GetComponent<NpsElement>() == null)
                {
                    if (!(_pathElements[i].gameObject.activeInHierarchy && _pathElements[i].Completed))
                    {
                        ShowDeleteProgressButton(false);
                        return;
                    }
                }
            }

            ShowDeleteProgressButton(true);
        }

        public void ShowDeleteProgressButton(bool show)
        {
            deleteButton.gameObject.SetActive(show);
        }

        /// <summary>
        /// Ignored on the submodel list, so callers that want to hide the button must do so while
        /// still in another state.
        /// </summary>
        public void ShowElementListButton(bool show)
        {
            if (CurrentState == State.SUBMODEL_VIEW)
            {
                return;
            }

            elementsButton.gameObject.SetActive(show);
        }

        /// <summary>
        /// Starts the reset-progress view. Input is locked and the survey card is taken out of the
        /// list before the bunch-in animation, whose end handler from Awake hides both action
        /// buttons.
        /// </summary>
        public void DeleteProgress()
        {
            InputManager.Instance.LockZones(InputManager.Zone.MAIN | InputManager.Zone.PREVNEXT);

            ShowNpsCard(false);
            StopAnimations();
            scrollViewContentsDeleteProgress.StartBunchInAnimation();
            DbixApplication.Instance.AudioManager.PlayDeleteButtonClickSound();
            HapticFeedback.Vibrate3TimesWeak();
        }

        /// <summary>
        /// Loads the background texture named after the franchise from Resources and falls back to
        /// the default texture when none exists. The sprite spans the full texture with a zero
        /// pivot and is drawn tiled.
        /// </summary>
        private void SetFranchiseColors()
        {
            // Load franchise background image
            Texture2D texture = Resources.Load<Texture2D>("FranchiseBackgrounds/gfx_background_" + franchiseData.GetFranchiseName());
            
            if (texture == null)
            {
                texture = Resources.Load<Texture2D>("FranchiseBackgrounds/gfx_background_default");
            }

            backgroundImage.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
            backgroundImage.type = Image.Type.Tiled;
            Resources.UnloadAsset(texture);
        }

        /// <summary>
        /// Shows the background and hides the scroll list. The loading screen itself is shown only
        /// when an entity is passed; path loads pass none and supply their draft later through
        /// SetLoadingEntity.
        /// </summary>
        private void ShowLoading(Entity entity)
        {
            gameObject.SetActive(true);
            backgroundImage.gameObject.SetActive(true);
            if (entity != null)
            {
                _loadingScreen.ShowLoadingScreen(entity, false, false, true);
            }
            scrollViewController.gameObject.SetActive(false);
            CheckShowDeleteProgressButton();
            ShowElementListButton(false);
        }

        /// <summary>
        /// The preload animation handle is stored before waiting on it, so the back button can stop
        /// it mid-way.
        /// </summary>
        private IEnumerator ShowLoadingCoroutine(Sprite pathSprite, Vector2 imageSize, Vector2 startPosition, Entity entity = null)
        {
            ShowLoading(entity);
            yield return _showLoadAnimationCoroutine = StartCoroutine(_loadingScreen.ShowPreloadingAnimation(pathSprite, imageSize, startPosition));
        }

        /// <summary>
        /// Pass true when leaving for the player or the elements list; pass false when returning to
        /// the card list, which keeps the background.
        /// </summary>
        private void HideLoading(bool hideBackground)
        {
            scrollViewController.gameObject.SetActive(true);
            _loadingScreen.CloseLoadingScreen();
            if (hideBackground)
            {
                backgroundImage.gameObject.SetActive(false);
            }
        }

        public void StopLoadingScreenAnimation()
        {
            _loadingScreen.HideKickOffAnimation();
        }

        /// <summary>
        /// Restores the path list after the player closes. Every card refreshes its trashcan and
        /// progress. If a survey card gets appended, focus goes to it; otherwise focus returns to
        /// the last opened path.
        /// </summary>
        public override void ReturnFromPath()
        {
            if (DbixApplication.Instance.IsModularSku() && IsLoadingPaths)
            {
                // Modular path lists show their background panel and stop elastic scrolling while
                // the return animation plays.
                scrollViewContentsDeleteProgress.GetComponent<ScrollViewContentsModular>().GetBackgroundPanelInstance().SetActive(true);
                scrollViewController.GetComponent<ScrollRect>().elasticity = 0;
            }

            CurrentState = State.PATH_VIEW;

            ToggleImages(true);
            
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                SnowController.Instance.ToggleSnow(true);
            }

            gameObject.SetActive(true);
            backgroundImage.gameObject.SetActive(true);
            CheckShowDeleteProgressButton();
            ShowElementListButton(true);

            for (int i = 0; i < _pathElements.Count; ++i)
            {
                _pathElements[i].ShowTrashcanCleanup();
                _pathElements[i].UpdateProgress();
            }
            if (!CheckAddNPSElement())
            {
                scrollViewController.SetFocusedItem(_lastSelectedPathIndex);
            }
        }

        /// <summary>
        /// Toggles the images of both card lists; a list that was never built is skipped.
        /// </summary>
        private void ToggleImages(bool on)
        {
            if (_submodelsElements != null)
            {
                foreach(SubmodelElement submodelElement in _submodelsElements)
                {
                    submodelElement.ToggleImage(on);
                }
            }

            if (_pathElements != null)
            {
                foreach (PathElement pathElement in _pathElements)
                {
                    pathElement.ToggleImage(on);
                }  
            }
        }

        public void EnterResetProgressView()
        {
            CurrentState = State.PROGRESS_RESET_VIEW;
        }

        /// <summary>
        /// Leaves the reset view back into the path view; the elements-list button reappears
        /// because the state is not the submodel list.
        /// </summary>
        public void ExitProgressResetView()
        {
            ShowDeleteProgressButton(false);
            ShowElementListButton(true);
            CurrentState = State.PATH_VIEW;
        }

        /// <summary>
        /// Shows the submodel list when the draft has more than one submodel, otherwise opens the
        /// paths of the only submodel at once, focusing immediately when resuming. The first time
        /// through, LoadSubmodels builds the cards and may auto-click the resumed one; after that,
        /// existing cards are just shown and path cards hidden.
        /// </summary>
        private void DisplaySubmodels()
        {
            _loadedSubmodel = null;

            if (DbixApplication.Instance.SkuDraft.Submodels.Count > 1)
            {
                CurrentState = State.SUBMODEL_VIEW;

                scrollViewController.gameObject.SetActive(true);

                ToggleButtons(true);

                if (_submodelsElements == null)
                {
                    _submodelsElements = new List<SubmodelElement>();
                    LoadSubmodels();
                }
                else
                {
                    TogglePaths(false);
                    ToggleSubmodels(true);
                }

                // Cleared on the submodel list; every modular-only branch in this class requires
                // it to be true.
                IsLoadingPaths = false;
                scrollViewController.SetFocusedItem(_lastSelectedSubmodelIndex);
            }
            else
            {
                DisplayPaths(DbixApplication.Instance.SkuDraft.Submodels[0], 0, DbixApplication.Instance.ContinueWhereLeftOff());
            }
        }

        /// <summary>
        /// Opens the path list of a submodel. If that submodel is already loaded, it only swaps
        /// visibility and keeps _lastSelectedPathIndex. Otherwise the old path cards are destroyed,
        /// new ones are built and the index restarts at 0. The submodelIndex argument is not read;
        /// the remembered submodel index comes from submodel.Index.
        /// </summary>
        private void DisplayPaths(Submodel submodel, int submodelIndex, bool immediately = false)
        {
            _lastSelectedSubmodelIndex = submodel.Index;
            CurrentState = State.PATH_VIEW;
            ToggleButtons(true);

            if (_loadedSubmodel == submodel)
            {
                ToggleSubmodels(false);
                TogglePaths(true);
            }
            else
            {
                if (_pathElements != null)
                {
                    for (int i = 0; i < _pathElements.Count; ++i)
                    {
                        Destroy(_pathElements[i].gameObject);
                    }
                    _pathElements.Clear();
                }
                else
                {
                    _pathElements = new List<PathElement>();
                }

                ToggleSubmodels(false);
                // Set before LoadSubmodelPaths so that modular SKUs get the extra modular card at
                // index 0.
                IsLoadingPaths = true;
                LoadSubmodelPaths(submodel);
                
                _lastSelectedPathIndex = 0;

                // Shows the scroll list again and closes the loading screen in case the user is
                // returning from a load.
                HideLoading(false);
            }

            // Focus is skipped when a survey card took it, and also when resuming, because
            // AutoSelectLastEnteredPath will click the resumed card instead.
            if(!CheckAddNPSElement() && !DbixApplication.Instance.ContinueWhereLeftOff())
            {
                scrollViewController.SetFocusedItem(_lastSelectedPathIndex, immediately);
            }
        }

        /// <summary>
        /// Returns true only when it appended a new survey card and focused it. It needs NPS
        /// enabled in both the app config and the survey configuration, no survey card already
        /// last, the survey not yet completed, and completion at or above the threshold.
        /// </summary>
        private bool CheckAddNPSElement()
        {
            if (DbixApplication.Instance.IsModularSku() && IsLoadingPaths) { return false; }

            if (DbixApplication.Instance.DbixAppConfig.EnableNPS && DbixApplication.Instance.NpsConfiguration.NpsEnabled)
            {
                if(_pathElements.Count > 0 && _pathElements.Last().GetComponent<NpsElement>() != null)
                {
                    return false;
                }

                // Check conditions to show NPS card
                BiProgressTracker progressTracker = DbixApplication.Instance.BiProgressTracker;
                // Converts the integer percent condition to the tracker's 0–1 scale; for example,
                // 50 becomes 0.5, so a completion of 0.62 qualifies.
                float npsThreshold = (float)DbixApplication.Instance.NpsConfiguration.NpsCompletionCondition / 100f;
                if (progressTracker.IsNpsCompleted() || progressTracker.GetCompletionPercentage() < npsThreshold)
                {
                    return false;
                }

                // Show NPS card
                _npsElement = Instantiate(npsElementPrefab, contentParentRect.transform, false);
                // Truncated to a whole percent; for example, 0.629 becomes 62.
                int instructionProgressPercentage = (int)(progressTracker.GetCompletionPercentage() * 100);
                // The survey carries the SKU id, the app name, the locale passed through
                // GetUntilOrEmpty with "-", and the progress percent.
                NetPromoterScore netPromoterScore = new NetPromoterScore(
                    "https://survey.medallia.com/",
                    DbixApplication.Instance.SkuDraft.SkuId,
                    DbixApplication.Instance.DbixAppConfig.AppName,
                    DbixApplication.Instance.Locale.GetUntilOrEmpty("-"),
                    instructionProgressPercentage
                );

                // When the survey is finished, the tracker records it so the card is not offered
                // again. The card then plays its forced completion and removes itself from the
                // list. It is detached from the content parent before UpdateItems so the refreshed
                // item set leaves it out, because Unity's Destroy only takes effect at the end of
                // the frame.
                _npsElement.InitWithNPS(netPromoterScore, DbixApplication.Instance.NpsConfiguration.AvailableNPSCard, ShowNPS, confettiCannon, () =>
                {
                    progressTracker.NpsCompleted();
                    _npsElement.ForceComplete(DbixApplication.Instance.NpsConfiguration.TaknNPSCard, () =>
                    {
                        _pathElements.Remove(_npsElement);
                        _npsElement.gameObject.transform.SetParent(null);
                        scrollViewController.UpdateItems();
                        Destroy(_npsElement.gameObject);

                        scrollViewController.SetFocusedItem(0);
                    });
                });

                // The card's index equals the count before adding, so it is the last item; with
                // four path cards it gets index 4.
                _npsElement.indexInList = _pathElements.Count;

                // Append to the end of current list
                _pathElements.Add(_npsElement);
                _npsElement.gameObject.SetActive(true);
                scrollViewController.SetFocusedItem(_npsElement.indexInList);
                return true;
            }
            return false;
        }

        /// <summary>
        /// On modular SKUs only the objects' active state is toggled, not their images.
        /// </summary>
        private void ToggleSubmodels(bool on)
        {
            if (_submodelsElements != null)
            {
                for (int i = 0; i < _submodelsElements.Count; ++i)
                {                   
                    if (!DbixApplication.Instance.IsModularSku())
                    {
                        _submodelsElements[i].ToggleImage(on);
                    }
                    
                    _submodelsElements[i].gameObject.SetActive(on);
                }
            }
        }

        private void TogglePaths(bool on)
        {
            if (_pathElements != null)
            {
                for (int i = 0; i < _pathElements.Count; ++i)
                {
                    _pathElements[i].ToggleImage(on);
                    _pathElements[i].gameObject.SetActive(on);
                }
            }
        }

        /// <summary>
        /// Handles both the on-screen back button and the shared back action. Before the state
        /// switch it gives feedback, stops downloads and turns resuming off, so pressing back
        /// during an auto-resume cancels it. It also closes trashcan cleanup on visible cards.
        /// </summary>
        private void BackButtonPressedCallback()
        {
            HapticFeedback.VibrateWeak();
            DbixApplication.Instance.AudioManager.PlayGenericClickSound();
            OnDemandRenderingController.Instance?.StartOnDemandRendering();
            RequestOperator.Instance.StopDownloads();
            DbixApplication.Instance.DisableContinueWhereLeftOff();

            if(_pathElements != null)
            {
                for (int i = 0; i < _pathElements.Count; ++i)
                {
                    if (_pathElements[i].gameObject.activeInHierarchy)
                    {
                        _pathElements[i].ShowTrashcanCleanup();
                    }
                }
            }            

            switch (CurrentState)
            {
                case State.LOADING_PATH_VIEW:
                    // _loadedSubmodel is still the open submodel, so DisplayPaths only swaps
                    // visibility back to its cards and focuses immediately.
                    DisplayPaths(_loadedSubmodel, _lastSelectedPathIndex, true);   

                    if (_loadBIPathCoroutine != null)
                    {
                        StopCoroutine(_loadBIPathCoroutine);
                        _loadBIPathCoroutine = null;
                    }

                    if (_showLoadAnimationCoroutine != null)
                    {
                        StopCoroutine(_showLoadAnimationCoroutine);
                        _showLoadAnimationCoroutine = null;
                    }

                    // The elements-list handle is still set only if that load had not finished, so
                    // a non-null value marks a back press during an elements-list load; the
                    // half-loaded list is then cleaned.
                    bool backFromElementList = _loadElementsListCoroutine != null;
                    if (backFromElementList)
                    {
                        StopCoroutine(_loadElementsListCoroutine);
                        _loadElementsListCoroutine = null;
                        DbixApplication.Instance.CleanElementsList();
                    }

                    if (DbixApplication.Instance.IsModularSku() && IsLoadingPaths)
                    {
                        ScrollViewContentsModular scrollViewContentsModular = scrollViewContentsDeleteProgress.GetComponent<ScrollViewContentsModular>();

                        scrollViewContentsModular.GetBackgroundPanelInstance().SetActive(true);
                        scrollViewContentsModular.ReassemblePathStructure();
                        // Modular lists hold the modular card at index 0, so the path card sits
                        // one position later; for example, path index 2 is card _pathElements[3].
                        scrollViewContentsModular.ExpandItemIndexGroupStructure(_lastSelectedPathIndex, true, true);

                        scrollViewController.GetComponent<ScrollRect>().elasticity = 0;
                        // The return flight reads the card's image position after a 0.1 s wait.
                        // The card's image stays hidden until the flight ends, and only then is
                        // elastic scrolling restored to 0.1.
                        StartCoroutine(Utils.WaitAndActionCo(0.1f, () =>
                        {
                            var pos = new Vector2(_pathElements[_lastSelectedPathIndex + 1].GetMainImagePos().x,
                                _pathElements[_lastSelectedPathIndex + 1].GetMainImagePos().y);

                            StartCoroutine(_loadingScreen.ShowBackFromLoadingCoroutine(pos, !backFromElementList, () =>
                            {
                                _pathElements[_lastSelectedPathIndex + 1].ShowMainImage(true);
                                scrollViewController.GetComponent<ScrollRect>().elasticity = 0.1f;
                            }));
                        }));

                        _pathElements[_lastSelectedPathIndex + 1].ShowMainImage(false);
                        scrollViewController.ScrollToItem(_lastSelectedPathIndex, true);
                        scrollViewContentsModular.AnimateMountingStepMainImage();
                    }
                    else
                    {
                        // Hides the card's own image so the loading image can fly back onto its
                        // position, then shows it again when the flight ends.
                        _pathElements[_lastSelectedPathIndex].ShowMainImage(false);

                        StartCoroutine(_loadingScreen.ShowBackFromLoadingCoroutine(_pathElements[_lastSelectedPathIndex].GetMainImagePos(), !backFromElementList, () =>
                        {
                            _pathElements[_lastSelectedPathIndex].ShowMainImage(true);

                            if (DbixApplication.Instance.IsXmasFranchise())
                            {
                                SnowController.Instance.ToggleSnow(true);
                            }
                        }));
                    }

                    StopAnimations();

                    break;
                case State.SUBMODEL_VIEW:
                    _loadingScreen.CloseLoadingScreen(true);
                    DbixApplication.Instance.ExitToParentApp();
                    break;
                case State.PATH_VIEW:
                    BackButtonPressedEvent?.Invoke();
                    // Hidden while the state is still PATH_VIEW, because ShowElementListButton
                    // ignores calls once DisplaySubmodels switches to the submodel list.
                    ShowElementListButton(false);
                    if (DbixApplication.Instance.SkuDraft.Submodels.Count > 1)
                    {
                        IsLoadingPaths = false;
                        // Undoes the modular path structure before the submodel list is shown
                        // again.
                        scrollViewContentsDeleteProgress.GetComponent<ScrollViewContentsModular>().RestorePathStructure();
                        DisplaySubmodels();
                    }
                    else
                    {
                        _loadingScreen.CloseLoadingScreen(true);
                        DbixApplication.Instance.ExitToParentApp();
                    }
                    break;
                case State.NONE:
                    _loadingScreen.CloseLoadingScreen(true);
                    DbixApplication.Instance.ExitToParentApp();
                    break;
                case State.PROGRESS_RESET_VIEW:
                    // The CheckShowDeleteProgressButton call here still sees the reset state and
                    // returns early; the call after the switch re-evaluates it with PATH_VIEW.
                    scrollViewContentsDeleteProgress.ExitProgressResetAnimation(scrollViewContentsDeleteProgress.ANIM_BUNCH_OUT);
                    CheckShowDeleteProgressButton();
                    ShowElementListButton(true);
                    CurrentState = State.PATH_VIEW;
                    break;
            }
            // Re-evaluates the delete button for whatever state the switch left.
            CheckShowDeleteProgressButton();
        }

        /// <summary>
        /// Builds one card per submodel with its progress, and each card opens its paths through
        /// DisplayPaths. The card whose name matches the last entered submodel is clicked, which
        /// continues the resume into the path list; with duplicate names the last match wins. If
        /// none matches, the continue cover is hidden.
        /// </summary>
        private void LoadSubmodels()
        {
            SubmodelElement continueElement = null;
            for (int i = 0; i < DbixApplication.Instance.SkuDraft.Submodels.Count; ++i)
            {
                SubmodelElement submodelElement = Instantiate(submodelElementPrefab, contentParentRect.transform, false);
                submodelElement.Init(DbixApplication.Instance.SkuDraft.Submodels[i], _biProgressTracker.GetSubmodelProgress(DbixApplication.Instance.SkuDraft.Submodels[i]), contentParentRect, DisplayPaths, confettiCannon);
                submodelElement.indexInList = i;
                _submodelsElements.Add(submodelElement);
                submodelElement.gameObject.SetActive(true);
                if (_lastEnteredSubmodel != null && _lastEnteredSubmodel.Equals(DbixApplication.Instance.SkuDraft.Submodels[i].Name))
                {
                    continueElement = submodelElement;
                }
            }

            if (continueElement != null)
            {
                continueElement.ClickButton();
            }
            else
            {
                continueCoverImage.enabled = false;
            }
        }

        /// <summary>
        /// Streams through the created player when it exists and PLAY_STREAM is set; otherwise
        /// plays the path's asset-bundle video with its cover through the fallback player.
        /// </summary>
        private void PlayVideoAction(Submodel.Path.VideoPlayerDataInfo videoData)
        {
            if (PlayerAvPro && VideoPlayerBase.PLAY_STREAM)
            {
                PlayerAvPro.LoadVideo(videoData);
            }
            else
            {
                videoPlayer.SetupAndPlayVideo(videoData.GetPathVideoAssetBundleURL(), videoData.VideoCoverURL);
            }    
        }

        /// <summary>
        /// Asks the application to load the submodel and builds its path cards. If loading fails,
        /// an error popup is shown and no cards are added. On modular SKUs, a synthetic
        /// "modularPath" card with the submodel's cover and HLS video comes first, without a
        /// progress bar, and shifts the other indices by one. For example, three paths give index 0
        /// for the modular card and 1–3 for the paths.
        /// </summary>
        private void LoadSubmodelPaths(Submodel submodel)
        {
            var isSubModelLoaded = DbixApplication.Instance.LoadSubModel(submodel);
            if (isSubModelLoaded)
            {
                CurrentState = State.PATH_VIEW;

                _loadedSubmodel = submodel;

                int indexOffset = 0;
                if (DbixApplication.Instance.IsModularSku() && IsLoadingPaths)
                {
                    var modularPath = new Submodel.Path
                    {
                        PathName = "modularPath",
                        CoverURL = submodel.CoverURL,
                        CoverAsset = submodel.CoverAsset,
                        PathVideoData = new Submodel.Path.VideoPlayerDataInfo
                        {
                            VideoAssetBundleUrlAndroid = string.Empty,
                            VideoAssetBundleUrliOS = string.Empty,
                            VideoURL_HLS = submodel.AssemblyPathModularVideoUrl,
                            VideoCoverURL = submodel.AssemblyPathModularVideoCoverUrl
                        }
                    };

                    ModularElement modularElement = Instantiate(modularElementPrefab, contentParentRect.transform, false);
                    modularElement.HasProgressBar = false;
                    modularElement.Init(
                        modularPath,
                        _biProgressTracker.GetModularPathProgress(submodel),
                        LoadPath,
                        confettiCannon,
                        PlayVideoAction
                    );
                    modularElement.indexInList = indexOffset++;
                    _pathElements.Add(modularElement);
                    modularElement.gameObject.SetActive(true);
                }

                PathElement continueElement = null;
                for (int i = 0; i < submodel.Paths.Count; ++i)
                {
                    PathElement pathElement = Instantiate(pathElementPrefab, contentParentRect.transform, false);
                    pathElement.Init(
                        submodel.Paths[i],
                        _biProgressTracker.GetPathProgress(submodel, submodel.Paths[i]), 
                        LoadPath, 
                        confettiCannon,
                        PlayVideoAction
                    );
                    pathElement.indexInList = i + indexOffset;
                    // Completing or undoing a reset on any card can change whether all paths are
                    // completed, so the delete button is re-checked.
                    pathElement.ResetProgressEvent += () =>
                    {
                        CheckShowDeleteProgressButton();
                    };
                    _pathElements.Add(pathElement);
                    pathElement.gameObject.SetActive(true);

                    // If several paths share the last entered name, the last one wins.
                    if (_lastEnteredPath != null && _lastEnteredPath.Equals(submodel.Paths[i].PathName))
                    {
                        continueElement = pathElement;
                    }
                }

                if (continueElement != null)
                {
                    // The resumed card is clicked after a delay instead of straight away.
                    StartCoroutine(AutoSelectLastEnteredPath(continueElement));
                }
                else
                {
                    continueCoverImage.enabled = false;
                }

                // Makes the scroll controller pick up the cards just added.
                scrollViewController.UpdateItems();
            }
            else
            {
                DbixApplication.PopupManager.ShowErrorPopup(ErrorPopup.SkuLoadFailed, true, false);
                LEGOLogger.LogWarning("Error parsing the LXFML");
            }
        }

        /// <summary>
        /// Waits 0.5 s, then clicks the card. Both names are set to null so that the null checks in
        /// LoadSubmodels and LoadSubmodelPaths stop matching on later rebuilds.
        /// </summary>
        private IEnumerator AutoSelectLastEnteredPath(BaseElement continueElement)
        {
            yield return new WaitForSeconds(0.5f);
            continueElement.ClickButton();
            _lastEnteredPath = null;
            _lastEnteredSubmodel = null;
        }

        /// <summary>
        /// The back button is hidden while the survey is open and restored by the close callback;
        /// onComplete is passed straight to the survey.
        /// </summary>
        private void ShowNPS(NpsElement element, System.Action onComplete)
        {
            ToggleButtons(false);
            npsController.ShowNPS(element.NpsUrl, element.Completion, onComplete, () =>
            {
                ToggleButtons(true);
            });
        }

        private void LoadElementsList()
        {
            DbixApplication.Instance.AudioManager.PlayGenericClickSound();

            // The stored handle also tells the back handler that the current load is the elements
            // list.
            _loadElementsListCoroutine = StartCoroutine(LoadElementsListCoroutine());
        }

        /// <summary>
        /// If a card is playing its "CloseResetProgress" animation on layer 0, the load first waits
        /// that clip's length plus one frame end. It then enters the loading state with the brick
        /// drafts as the loading entity and plays the preload image from screen centre; for
        /// example, 1080×1920 gives (540, 960). After that it asks the application for the elements
        /// list.
        /// </summary>
        private IEnumerator LoadElementsListCoroutine()
        {
            // Check reset progress from paths
            int resetProgressPathIndex = -1;
            for (int i = 0; i < _pathElements.Count; i ++)
            {
                if (_pathElements[i].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("CloseResetProgress"))
                {
                    resetProgressPathIndex = i;
                }
            }

            // Wait until the reset proggress animation is completed before continuing
            if (resetProgressPathIndex != -1)
            {
                yield return new WaitForSeconds(_pathElements[resetProgressPathIndex].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length);
                yield return new WaitForEndOfFrame();
            }

            StopAnimations();
            CurrentState = State.LOADING_PATH_VIEW;

            BrickDraft[] brickDrafts = DbixApplication.Instance.GetBrickDrafts().ToArray();
            ProgressEntity progressEntity = new ProgressEntity { entities = brickDrafts };
            ShowLoading(progressEntity);

            yield return _showLoadAnimationCoroutine = StartCoroutine(_loadingScreen.ShowPreloadingAnimation(elementsListSprite, elementsListSprite.rect.size, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)));

            // The first callback runs on success and hides the chooser. The second shows an error
            // popup and, when it closes, restores the path list. The third hands the progress
            // entity to the loading screen.
            DbixApplication.Instance.LoadElementsList(() => 
            {
                ToggleImages(false);
                gameObject.SetActive(false);
                HideLoading(true);

                _loadElementsListCoroutine = null;

                OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
            }, (error, timed) =>
            {
                DbixApplication.PopupManager.ShowErrorPopup(error, () =>
                {
                    HideLoading(false);
                    ReturnFromPath();
                    ToggleButtons(true);
                }, timed);
            }, () => 
            {
                _loadingScreen.SetLoadingEntity(progressEntity);
            });
        }

        /// <summary>
        /// Click callback given to every path and modular card. It undoes modular layout, hides the
        /// continue cover and confetti, fades music and stops snow on Xmas franchises, then starts
        /// the load coroutine. The pathIndex and pathProgress arguments are not read here.
        /// </summary>
        private void LoadPath(Submodel.Path path, PathProgress pathProgress, int pathIndex, Sprite pathSprite, Vector2 imageSize, Vector2 startPosition)
        {
            if(DbixApplication.Instance.IsModularSku() && IsLoadingPaths)
            {
                scrollViewContentsDeleteProgress.GetComponent<ScrollViewContentsModular>().RestorePathStructure();
                scrollViewContentsDeleteProgress.GetComponent<ScrollViewContentsModular>().GetBackgroundPanelInstance().SetActive(false);
            }

            DbixApplication.Instance.AudioManager.PlayGenericClickSound();
            OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
            continueCoverImage.enabled = false;
            confettiCannon.SetActive(false);
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                DbixApplication.Instance.AudioManager.FadeOutBriteroMusic(0.5f);
                SnowController.Instance.ToggleSnow(false);
            }

            for (int i = 0; i < _pathElements.Count; ++i)
            {
                if (_pathElements[i].gameObject.activeInHierarchy)
                {
                    _pathElements[i].ShowTrashcanCleanup();
                }
            }

            // The handle is stored so that pressing back during loading can stop this coroutine.
            _loadBIPathCoroutine = StartCoroutine(LoadPathCoroutine(path, pathSprite, imageSize, startPosition));
        }

        private IEnumerator LoadPathCoroutine(Submodel.Path path, Sprite pathSprite, Vector2 imageSize, Vector2 startPosition)
        {
            // Set first, so a back press during the preload animation takes the loading branch of
            // the back handler.
            CurrentState = State.LOADING_PATH_VIEW;

            // The index comes from the root sub-build by path name, not from the card's position;
            // the back handler shifts it by one for modular lists.
            _lastSelectedPathIndex = DbixApplication.Instance.BuildingInstruction.RootSubBuild.GetPathIndex(path.PathName);
            
            yield return StartCoroutine(ShowLoadingCoroutine(pathSprite, imageSize, startPosition));

            // On success, the step UI is shown and the chooser is hidden. On error, a popup
            // appears, and when it closes the player is exited, input locks are reset and the list
            // is restored. Once the path draft arrives, it becomes the loading entity and the
            // handle is cleared, so a later back press no longer stops the coroutine.
            DbixApplication.Instance.LoadPath(path, () =>
            {
                DbixApplication.Instance.DbixUI.SetStepUIVisible(true);

                ToggleImages(false);
                gameObject.SetActive(false);
                HideLoading(true);
            }, (error, timed) =>
            {
                DbixApplication.PopupManager.ShowErrorPopup(error, () =>
                {
                    DbixApplication.Instance.ExitPlayer();
                    InputManager.Instance.ResetAllLocks();
                    HideLoading(false);
                    ReturnFromPath();
                    ToggleButtons(true);
                }, timed);
            }, (PathDraft pathDraft) =>
            {
                _loadingScreen.SetLoadingEntity(pathDraft);
                _loadBIPathCoroutine = null;
            });
        }

        /// <summary>
        /// Destroys every card and nulls both lists and _loadedSubmodel, so the next Initialize
        /// rebuilds everything from scratch. On Xmas franchises it also stops the music and snow,
        /// then hides the screen.
        /// </summary>
        private void ExitToParentAppCallback()
        {
            _loadedSubmodel = null;
            if (_submodelsElements != null)
            {
                for (int i = 0; i < _submodelsElements.Count; ++i)
                {
                    Destroy(_submodelsElements[i].gameObject);
                }
                _submodelsElements.Clear();
                _submodelsElements = null;
            }
            if (_pathElements != null)
            {
                for (int i = 0; i < _pathElements.Count; ++i)
                {
                    Destroy(_pathElements[i].gameObject);
                }
                _pathElements.Clear();
                _pathElements = null;
            }
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                DbixApplication.Instance.AudioManager.StopBriteroMusic();
                SnowController.Instance.ToggleSnow(false);
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the back button is affected; the delete and elements-list buttons have their own
        /// methods.
        /// </summary>
        private void ToggleButtons(bool show)
        {
            backButton.gameObject.SetActive(show);
        }
    }
}
