/*
 * Edits the per-step "pay attention" brick visibility for two camera views, main and widget. Each
 * view has its own config: sub-build defaults plus per-brick overrides. Init loads both configs
 * from the step, creates one list button per override and leaves the scene in the main view's
 * state. After that, view toggles, config-panel events and the contextual menu all lead into
 * ApplyMainViewConfig, ApplyWidgetViewConfig or SetupVisibilityLists. A brick is picked either by
 * tapping it in the scene while a panel's selection mode is on, or by switching on its list
 * button. The menu then writes Visible, Ghosted or Hidden into the active view's config. Calls to
 * LEGO.DBIX.VisibilityManager are fully qualified because inside this namespace the short name
 * resolves to this class.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBIX.MiscStepsData;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class VisibilityManager : FeaturePanel
    {
        public delegate void SwitchMainViewHandler();

        /// <summary>
        /// Raised from OnMainViewButton only when the main view is switched on, after its panel has
        /// been shown.
        /// </summary>
        public event SwitchMainViewHandler SwitchMainViewEvent;

        public delegate void SwitchWidgetViewHandler();

        /// <summary>
        /// Raised from OnWidgetViewButton only when the widget view is switched on, after its panel
        /// has been shown.
        /// </summary>
        public event SwitchWidgetViewHandler SwitchWidgetViewEvent;

        /// <summary>
        /// Master toggle for the whole feature; OnVisibilityButton shows or hides containerUI with
        /// it and, when it goes off, resets the menu and both panels' selection modes.
        /// </summary>
        [SerializeField] private ToggleC visibilityToggle = null;

        /// <summary>
        /// One panel per view; only the active view's panel is shown, and each reports config edits
        /// and selection-mode changes back through the events subscribed in Awake.
        /// </summary>
        [SerializeField] private VisibilityConfigManager mainViewVisibility = null;
        [SerializeField] private VisibilityConfigManager widgetViewVisibility = null;

        [SerializeField] private BrickContextualMenu brickContextualMenu = null;
        /// <summary>
        /// The prefab must carry BrickVisibilityButton and ToggleC, and both containers must carry
        /// ToggleGroupC and AutoContentScroller, because these are fetched with GetComponent
        /// without checks.
        /// </summary>
        [SerializeField] private GameObject brickVisibilityButtonPrefab = null;
        [SerializeField] private Transform mainViewBrickVisibilityButtonContainer = null;
        [SerializeField] private Transform widgetBrickVisibilityButtonContainer = null;

        /// <summary>
        /// World point of the last scene tap that hit something; each new list button is
        /// initialised with it, so buttons created before any tap get Vector3.zero.
        /// </summary>
        private Vector3 _hitWorldPosition = Vector3.zero;
        
        public PayAttentionVisibilityConfig MainViewConfig { get; private set; }
        public PayAttentionVisibilityConfig WidgetViewConfig { get; private set; }
        
        /// <summary>
        /// The two views are mutually exclusive and both derive from the base class's
        /// mainViewToggle: widget view simply means the main toggle is off.
        /// </summary>
        public PayAttentionViewType CurrentPayAttentionView 
            => mainViewToggle.IsOn ? PayAttentionViewType.MainView : PayAttentionViewType.WidgetView;
        public bool IsMainView => mainViewToggle.IsOn;

        public bool IsWidgetView => !mainViewToggle.IsOn;
        
        /// <summary>
        /// One button per per-brick override of a view; each list must stay in the same order as
        /// its config's bricks list, because ApplyIndividualBrickVisibility pairs them by index.
        /// </summary>
        private List<BrickVisibilityButton> _widgetViewScenebrickButtons =
            new List<BrickVisibilityButton>();

        private List<BrickVisibilityButton> _mainViewScenebrickButtons =
            new List<BrickVisibilityButton>();
        /// <summary>
        /// Current target of the contextual menu and the list button it was opened from; the button
        /// is null when the menu was opened by tapping the scene.
        /// </summary>
        private SceneBrick _selectedBrick = null;
        private BrickVisibilityButton _selectedBrickButton = null;
        /// <summary>
        /// Mirrors the config panels' brick selection mode; scene taps open the menu only while
        /// this is true.
        /// </summary>
        private bool _shouldCreateContextualMenu = false;
        private StepInfo _step;

        protected override void Awake()
        {
            base.Awake();

            visibilityToggle.onValueChanged.AddListener(OnVisibilityButton);

            mainViewVisibility.VisibilityChangedEvent += MainViewVisibilityChangedCallback;
            widgetViewVisibility.VisibilityChangedEvent += WidgetViewVisibilityChangedCallback;

            mainViewVisibility.BrickSelectionModeEvent += BrickSelectionModeCallback;
            widgetViewVisibility.BrickSelectionModeEvent += BrickSelectionModeCallback;

            brickContextualMenu.SetVisibleEvent += ContextualMenuSetVisibleCallback;
            brickContextualMenu.SetGhostedEvent += ContextualMenuSetGhostedCallback;
            brickContextualMenu.SetHiddenEvent += ContextualMenuSetHiddenCallback;
            brickContextualMenu.CloseEvent += ContextualMenuCloseCallback;

            // Starts with the menu hidden; nothing is selected yet, so this only hides the menu.
            DeactivateContextualMenu();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            visibilityToggle.onValueChanged.RemoveListener(OnVisibilityButton);

            mainViewVisibility.VisibilityChangedEvent -= MainViewVisibilityChangedCallback;
            widgetViewVisibility.VisibilityChangedEvent -= WidgetViewVisibilityChangedCallback;

            mainViewVisibility.BrickSelectionModeEvent -= BrickSelectionModeCallback;
            widgetViewVisibility.BrickSelectionModeEvent -= BrickSelectionModeCallback;
        }

        /// <summary>
        /// Buttons are appended to the existing lists, so Cleanup must run before Init is called
        /// again for another step, or the old buttons remain.
        /// </summary>
        public void Init(StepInfo step)
        {
            _step = step;
            
            // A step with no saved pay-attention data starts with new, empty configs for both
            // views.
            MainViewConfig = step.MiscData?.payAttention?.mainView ?? new PayAttentionVisibilityConfig();
            WidgetViewConfig = step.MiscData?.payAttention?.widgetView ?? new PayAttentionVisibilityConfig();
            
            SetSubBuildsVisibility(MainViewConfig);

            // The widget panel starts hidden because the main view is switched on below.
            widgetViewVisibility.gameObject.SetActive(false);

            mainViewVisibility.Init(MainViewConfig);
            widgetViewVisibility.Init(WidgetViewConfig);

            mainViewToggle.ToggleOn(true);

            visibilityToggle.ToggleOn(true);

            // Buttons are created with autoSelect false so that loading leaves none of them
            // selected.
            foreach (var pair in MainViewConfig.bricks)
            {
                var sceneBrick = GameObject.Find(pair.id).GetComponent<SceneBrick>();
                var visibilityButton = CreateBrickVisibilityButton(mainViewBrickVisibilityButtonContainer, sceneBrick, false);
                LEGO.DBIX.VisibilityManager.SetVisibility(sceneBrick, pair.visibility);
                _mainViewScenebrickButtons.Add(visibilityButton);
            }

            // Widget overrides are also applied to the scene bricks, after the main ones; the main
            // view config is then reapplied since the main view opens first.
            foreach (var pair in WidgetViewConfig.bricks)
            {
                var sceneBrick = GameObject.Find(pair.id).GetComponent<SceneBrick>();
                var visibilityButton = CreateBrickVisibilityButton(widgetBrickVisibilityButtonContainer, sceneBrick, false);
                LEGO.DBIX.VisibilityManager.SetVisibility(sceneBrick, pair.visibility);
                _widgetViewScenebrickButtons.Add(visibilityButton);
            }

            ApplyMainViewConfig();
        }

        /// <summary>
        /// Removes only the list buttons; the configs and the bricks' current visibility are left
        /// as they are.
        /// </summary>
        public void Cleanup()
        {
            foreach (var brickVisibilityButton in _mainViewScenebrickButtons)
            {
                Destroy(brickVisibilityButton.gameObject);
            }

            _mainViewScenebrickButtons.Clear();

            foreach (var brickVisibilityButton in _widgetViewScenebrickButtons)
            {
                Destroy(brickVisibilityButton.gameObject);
            }

            _widgetViewScenebrickButtons.Clear();
        }

        /// <summary>
        /// Applies a config's sub-build defaults. The parent's bricks in the range 0 to the step's
        /// Index get mainSubBuildVisibility, then every brick of the step's last sub-build gets
        /// currentSubBuildVisibility. Because of this order, a brick in both sets ends up with the
        /// current-sub-build value; per-brick overrides are applied separately afterwards.
        /// </summary>
        private void SetSubBuildsVisibility(PayAttentionVisibilityConfig config)
        {
            var mainSubBuilds = _step.Parent;
            var currentSubBuilds = _step.SubBuilds.Last();
            
            LEGO.DBIX.VisibilityManager.SetVisibility(mainSubBuilds.GetSceneBricks(0, _step.Index), config.mainSubBuildVisibility);
            LEGO.DBIX.VisibilityManager.SetVisibility(currentSubBuilds.GetSceneBricks(0, int.MaxValue), config.currentSubBuildVisibility);
        }

        /// <summary>
        /// Subscribed only between OnEnable and OnDisable, and does nothing unless a panel's brick
        /// selection mode is on.
        /// </summary>
        private void OnAnyTouchEnter(InputManager.Zone zone, Vector2 position)
        {
            if (_shouldCreateContextualMenu)
            {
                TryActivateContextualMenu(position);
            }
        }

        public void OnEnable()
        {
            InputManager.Instance.AnyTouchEnterRecognized += OnAnyTouchEnter;
        }
        public void OnDisable()
        {
            InputManager.Instance.AnyTouchEnterRecognized -= OnAnyTouchEnter;
        }
        
        /// <summary>
        /// Shared by both panels. Turning the mode off also closes the menu and clears both button
        /// groups; the buttons are clickable only while the mode is on.
        /// </summary>
        private void BrickSelectionModeCallback(bool state)
        {
            _shouldCreateContextualMenu = state;
            if(!_shouldCreateContextualMenu)
            {
                DeactivateContextualMenu();
                mainViewBrickVisibilityButtonContainer.GetComponent<ToggleGroupC>().DeselectAll();
                widgetBrickVisibilityButtonContainer.GetComponent<ToggleGroupC>().DeselectAll();
            }
            mainViewBrickVisibilityButtonContainer.GetComponent<ToggleGroupC>().SetInteractable(state);
            widgetBrickVisibilityButtonContainer.GetComponent<ToggleGroupC>().SetInteractable(state);
        }

        /// <summary>
        /// ActivateContextualMenu skips the highlight for ghosted bricks, so a brick just made
        /// visible gets it here; _selectedBrick is still set even if SetupVisibilityLists destroyed
        /// the button.
        /// </summary>
        private void ContextualMenuSetVisibleCallback()
        {
            SetupVisibilityLists(SceneBrickVisibility.Visible);
            DbixApplication.Instance.StepCamera.RenderingCamera.ApplyPerBrick(_selectedBrick);
        }

        private void ContextualMenuSetGhostedCallback()
        {
            SetupVisibilityLists(SceneBrickVisibility.Ghosted);
        }

        private void ContextualMenuSetHiddenCallback()
        {
            SetupVisibilityLists(SceneBrickVisibility.Hidden);
        }

        private void ContextualMenuCloseCallback()
        {
            DeactivateContextualMenu();
        }

        /// <summary>
        /// Records the menu's choice for the selected brick in the active view's config, keyed by
        /// the GameObject name. An existing entry is overwritten and its button reused; otherwise
        /// the entry and a new, auto-selected button are appended together. If the result equals
        /// the brick's sub-build default, the override is dropped again: choosing Ghosted for a
        /// current-sub-build brick while currentSubBuildVisibility is Ghosted adds the entry, then
        /// RestoreVisibility removes it and the button is destroyed.
        /// </summary>
        private void SetupVisibilityLists(SceneBrickVisibility sceneBrickVisibility)
        {
            var newVisibility = new BrickVisibility {id = _selectedBrick.gameObject.name, visibility = sceneBrickVisibility};

            if (IsMainView)
            {
                var index = BrickIsInConfig(MainViewConfig, newVisibility.id);
                if (index != -1)
                {
                    MainViewConfig.bricks[index] = newVisibility;
                    _selectedBrickButton = GetBrickVisibilityButton(_mainViewScenebrickButtons,_selectedBrick);
                }
                else
                {
                    MainViewConfig.bricks.Add(newVisibility);
                    _selectedBrickButton = CreateBrickVisibilityButton(mainViewBrickVisibilityButtonContainer, _selectedBrick);
                    _mainViewScenebrickButtons.Add(_selectedBrickButton);
                }
                
                
            }
            else
            {
                var index = BrickIsInConfig(WidgetViewConfig, newVisibility.id);
                if (index != -1)
                {
                    WidgetViewConfig.bricks[index] = newVisibility;
                    _selectedBrickButton = GetBrickVisibilityButton(_widgetViewScenebrickButtons,_selectedBrick);
                }
                else
                {
                    WidgetViewConfig.bricks.Add(newVisibility);
                    _selectedBrickButton = CreateBrickVisibilityButton(widgetBrickVisibilityButtonContainer, _selectedBrick);
                    _widgetViewScenebrickButtons.Add(_selectedBrickButton);
                }
            }

            // HasSameVisibilityWithSubbuild below reads the brick's Visibility after this call.
            LEGO.DBIX.VisibilityManager.SetVisibility(_selectedBrick, sceneBrickVisibility);

            _selectedBrickButton.UpdateState();
            
            if(HasSameVisibilityWithSubbuild(_selectedBrick, IsMainView?MainViewConfig:WidgetViewConfig))
            {
                RestoreVisibility(_selectedBrickButton);
                Destroy(_selectedBrickButton.gameObject);
                _selectedBrickButton = null;
            }
        }

        /// <summary>
        /// Adds a list button for a brick to the given container and wires its click and restore
        /// events back to this class. The toggle joins the container's group, and the container
        /// scrolls to its last entry so the new button is in view. Callers add the returned button
        /// to the matching list themselves.
        /// </summary>
        private BrickVisibilityButton CreateBrickVisibilityButton(Transform container, SceneBrick sceneBrick, bool autoSelect = true)
        {
            var brickVisibilityButton = Instantiate(brickVisibilityButtonPrefab, container);

            var visibilityButton = brickVisibilityButton.GetComponent<BrickVisibilityButton>();
            visibilityButton.Init(sceneBrick, _hitWorldPosition);
            visibilityButton.VisibilityButtonUIClickedEvent += BrickVisibilityButtonCallback;
            visibilityButton.VisibilityRestoreButtonEvent += DeleteButtonCallback;

            var toggle = brickVisibilityButton.GetComponent<ToggleC>();
            var toggleGroup = container.GetComponent<ToggleGroupC>();
            toggleGroup.RegisterToggle(toggle);
            if (autoSelect)
            {
                toggleGroup.Select(toggle);
            }

            container.GetComponent<AutoContentScroller>().GotoLast();

            return visibilityButton;
        }

        /// <summary>
        /// Returns null when no button in the list refers to the brick.
        /// </summary>
        private BrickVisibilityButton GetBrickVisibilityButton(List<BrickVisibilityButton> bricksButtons, SceneBrick brick)
        {
            return bricksButtons.FirstOrDefault(brickButton => brickButton.SceneBrick == brick);
        }

        /// <summary>
        /// Handles a button's restore action: drops the override, removes the button and closes the
        /// menu.
        /// </summary>
        private void DeleteButtonCallback(BrickVisibilityButton button)
        {
            RestoreVisibility(button);
            Destroy(button.gameObject);
            DeactivateContextualMenu();
        }

        /// <summary>
        /// The view is decided by membership of the main-view list; any button not found there is
        /// treated as a widget-view button. Config entries are looked up by SceneBrick.name, which
        /// for a Unity component is its GameObject's name, matching the id written in
        /// SetupVisibilityLists.
        /// </summary>
        private void RestoreVisibility(BrickVisibilityButton button)
        {
            int index;
            if (_mainViewScenebrickButtons.IndexOf(button) > -1) //we are in main view
            {
                RestoreBrickVisibility(button.SceneBrick, MainViewConfig);

                _mainViewScenebrickButtons.Remove(button);

                index = BrickIsInConfig(MainViewConfig, button.SceneBrick.name);
                MainViewConfig.bricks.RemoveAt(index);
            }
            else
            {
                RestoreBrickVisibility(button.SceneBrick, WidgetViewConfig);
                
                _widgetViewScenebrickButtons.Remove(button);

                index = BrickIsInConfig(WidgetViewConfig, button.SceneBrick.name);
                WidgetViewConfig.bricks.RemoveAt(index);
            }
        }

        /// <summary>
        /// A brick of the step's last sub-build returns to currentSubBuildVisibility and any other
        /// brick to mainSubBuildVisibility, the same split SetSubBuildsVisibility uses.
        /// </summary>
        private void RestoreBrickVisibility(SceneBrick sceneBrick, PayAttentionVisibilityConfig visibilityConfig)
        {
            if (_step.SubBuilds.Last().GetSceneBricks(0, int.MaxValue).Contains(sceneBrick))
            {
                LEGO.DBIX.VisibilityManager.SetVisibility(sceneBrick, visibilityConfig.currentSubBuildVisibility);
            }
            else
            {
                LEGO.DBIX.VisibilityManager.SetVisibility(sceneBrick, visibilityConfig.mainSubBuildVisibility);
            }
        }
        
        /// <summary>
        /// True when the brick's present Visibility equals the default its sub-build would give, so
        /// an override would change nothing.
        /// </summary>
        private bool HasSameVisibilityWithSubbuild(SceneBrick sceneBrick, PayAttentionVisibilityConfig visibilityConfig)
        {
            if (_step.SubBuilds.Last().GetSceneBricks(0, int.MaxValue).Contains(sceneBrick))
            {
                if (visibilityConfig.currentSubBuildVisibility == sceneBrick.Visibility)
                {
                    return true;
                }
            }
            else if (visibilityConfig.mainSubBuildVisibility == sceneBrick.Visibility)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Clicking the already selected button so that its group has no active toggle closes the
        /// menu, which lets a second click toggle the menu off. Any other button being switched on
        /// opens the menu at its ContextualMenuPos. Other buttons switching off are ignored.
        /// </summary>
        private void BrickVisibilityButtonCallback(BrickVisibilityButton brickVisibilityButton, bool on)
        {
            if (brickVisibilityButton == _selectedBrickButton)
            {
                //Run if contextual menu is open, allows us to toggle the contextual menu
                if (_selectedBrickButton.GetComponent<ToggleC>().group.ActiveToggles().Count == 0)
                {
                    DeactivateContextualMenu();
                }
            }
            //Run if contextual menu is not open
            else if (on)
            {
                var sceneBrick = brickVisibilityButton.SceneBrick;
                var buttonPosition = brickVisibilityButton.ContextualMenuPos;

                ActivateContextualMenu(brickVisibilityButton, sceneBrick, buttonPosition);
            }
        }

        /// <summary>
        /// Linear search by id; returns the first matching index, or -1 when the id is absent.
        /// </summary>
        private static int BrickIsInConfig(PayAttentionVisibilityConfig config, string id)
        {
            for (var i = 0; i < config.bricks.Count; i++)
            {
                if (config.bricks[i].id == id)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reverts the highlight on the previous target before switching to the new one.
        /// menuPosition is in world space and is converted to screen pixels for the menu's
        /// position.
        /// </summary>
        private void ActivateContextualMenu(BrickVisibilityButton button, SceneBrick sceneBrick, Vector3 menuPosition)
        {
            _selectedBrickButton = button;
            if (_selectedBrick != null)
            {
                DbixApplication.Instance.StepCamera.RenderingCamera.RevertPerBrick(_selectedBrick);
            }
            _selectedBrick = sceneBrick;
            if (!_selectedBrick.IsGhosted)
            {
                DbixApplication.Instance.StepCamera.RenderingCamera.ApplyPerBrick(_selectedBrick);
            }
            brickContextualMenu.gameObject.SetActive(true);
            brickContextualMenu.transform.position = DbixApplication.Instance.StepCamera.Camera.WorldToScreenPoint(
                menuPosition);
        }

        /// <summary>
        /// Hides the menu, clears the selected button's group, undoes the brick highlight and
        /// clears both targets; with nothing selected it only hides the menu.
        /// </summary>
        public void DeactivateContextualMenu()
        {
            brickContextualMenu.gameObject.SetActive(false);
            if(_selectedBrickButton != null)
            {
                _selectedBrickButton.GetComponent<ToggleC>().group.DeselectAll();
            }
            if (_selectedBrick != null)
            {
                DbixApplication.Instance.StepCamera.RenderingCamera.RevertPerBrick(_selectedBrick);
            }
            _selectedBrickButton = null;
            _selectedBrick = null;
        }

        /// <summary>
        /// A hit stores the world point, which becomes the position of a button later created from
        /// this selection, and opens the menu with no list button; a miss closes the menu.
        /// </summary>
        private void TryActivateContextualMenu(Vector2 position)
        {
            //Prevent the creation of the brick contextual menu if the click in on a UI element.
            if (!EditModeController.IsPointerOrTouchOverGameObject())
            {
                var ray = DbixApplication.Instance.StepCamera.Camera.ScreenPointToRay(position);

                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    var sceneBrick = hit.collider.gameObject.GetComponent<SceneBrick>();
                    
                    _hitWorldPosition = hit.point;

                    ActivateContextualMenu(null, sceneBrick, _hitWorldPosition);
                }
                else
                {
                    DeactivateContextualMenu();
                }
            }            
        }

        /// <summary>
        /// Pairs sceneBricks[i] with config.bricks[i], so the list passed in must follow the
        /// config's order and be no longer than it.
        /// </summary>
        private void ApplyIndividualBrickVisibility(PayAttentionVisibilityConfig config, List<SceneBrick> sceneBricks)
        {
            for (var i = 0; i < sceneBricks.Count; ++i)
            {
                LEGO.DBIX.VisibilityManager.SetVisibility(sceneBricks[i], config.bricks[i].visibility);
            }
        }

        /// <summary>
        /// Sub-build defaults first, then the per-brick overrides on top so that the overrides win.
        /// </summary>
        public void ApplyWidgetViewConfig()
        {
            var sceneBricksInConfig = _widgetViewScenebrickButtons.Select(w => w.SceneBrick).ToList();
            
            SetSubBuildsVisibility(WidgetViewConfig);
            ApplyIndividualBrickVisibility(WidgetViewConfig, sceneBricksInConfig);
        }
        public void ApplyMainViewConfig()
        {
            var sceneBricksInConfig = _mainViewScenebrickButtons.Select(w => w.SceneBrick).ToList();
            
            SetSubBuildsVisibility(MainViewConfig);
            ApplyIndividualBrickVisibility(MainViewConfig, sceneBricksInConfig);
        }
        
        /// <summary>
        /// Leaving the main view clears its panel's selection modes and removes the highlight but
        /// keeps _selectedBrick. Entering it reapplies the main config only on mounting steps.
        /// </summary>
        protected override void OnMainViewButton(bool on)
        {
            if (!on)
            {
                mainViewVisibility.ResetSelectionModes();
                if (_selectedBrick != null)
                {
                    DbixApplication.Instance.StepCamera.RenderingCamera.RevertPerBrick(_selectedBrick);
                }
            }
            else if (_step.IsMountingStep)
            {
                ApplyMainViewConfig();
            }
            
            mainViewVisibility.gameObject.SetActive(on);

            if (on)
            {
                SwitchMainViewEvent?.Invoke();
            }
        }

        /// <summary>
        /// Same flow as OnMainViewButton, applied to the widget panel and config.
        /// </summary>
        protected override void OnWidgetViewButton(bool on)
        {
            if (!on)
            {
                widgetViewVisibility.ResetSelectionModes();
                if (_selectedBrick != null)
                {
                    DbixApplication.Instance.StepCamera.RenderingCamera.RevertPerBrick(_selectedBrick);
                }
            }
            else if (_step.IsMountingStep)
            {
                ApplyWidgetViewConfig();
            }
            
            widgetViewVisibility.gameObject.SetActive(on);

            if (on)
            {
                SwitchWidgetViewEvent?.Invoke();
            }
        }

        /// <summary>
        /// When the feature is switched off, it also closes the menu, clears the selection flag and
        /// resets both panels' selection modes.
        /// </summary>
        private void OnVisibilityButton(bool on)
        {
            containerUI.gameObject.SetActive(on);

            if (!on)
            {
                ResetVisibilityManagerState();
            }
        }

        private void ResetVisibilityManagerState()
        {
            DeactivateContextualMenu();

            _shouldCreateContextualMenu = false;

            mainViewVisibility.ResetSelectionModes();
            widgetViewVisibility.ResetSelectionModes();
        }

        /// <summary>
        /// Adopts the panel's config object as the new main config; the scene is refreshed only on
        /// mounting steps.
        /// </summary>
        private void MainViewVisibilityChangedCallback(PayAttentionVisibilityConfig config)
        {
            MainViewConfig = config;

            if (_step.IsMountingStep) ApplyMainViewConfig();
        }

        /// <summary>
        /// Same as the main-view callback, applied to the widget config.
        /// </summary>
        private void WidgetViewVisibilityChangedCallback(PayAttentionVisibilityConfig config)
        {
            WidgetViewConfig = config;

            if (_step.IsMountingStep) ApplyWidgetViewConfig();
        }
    }
}
