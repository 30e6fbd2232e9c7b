/*
 * Shows a grid of theme buttons loaded from the remote data service and lets the user change the
 * column count by pinching. The chosen count is saved in PlayerPrefs under "zoomLevel". OnEnable
 * sets the device-specific column range and starts SetupThemes when no themes are loaded.
 * SetupThemes waits for the integration hub and then builds the buttons in the GetThemes callback.
 * Update applies the layout once themes exist, then accumulates two-finger distance and, when the
 * fingers lift, steps the column count, re-lays out the grid and plays a scale tween. Selecting a
 * button stores the theme id and moves to the category state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LEGO.CollectAndBuild.RDS;

namespace LEGO.CollectAndBuild
{
    //*********************************************************************************************************************************
    public class CatalogScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        [SerializeField] protected RemoteDataService remoteDataService;
        [SerializeField] protected NoInternetPopUp noInternetPopUp;
        public ThemeButton themeButtonPrefab;
        public Transform catalogButtonHolder;
        public LoadingPanel loadingPanel;
        public GridLayoutCellSizeSetter gridLayoutCellSizeSetter;
        public ScrollRect themesScrollRect;
        public GameObject searchContainer;

        /// <summary>
        /// Column ranges and defaults per device class; OnEnable copies the matching min and max
        /// into minThemes and maxThemes.
        /// </summary>
        private int phoneMinThemes = 1;
        private int phoneMaxThemes = 4;
        private int phoneDefThemes = 3;
        private int tabletMinThemes = 2;
        private int tabletMaxThemes = 5;
        private int tabletDefThemes = 4;

        /// <summary>
        /// Overwritten in OnEnable before any pinch can be handled.
        /// </summary>
        private int minThemes = 1;
        private int maxThemes = 10;

        /// <summary>
        /// Distance in pixels that a pinch must accumulate to count; OnEnable recomputes it from
        /// the screen width.
        /// </summary>
        private float pinchMinLength = 100f;

        private CanvasGroup canvasGroup;

        //*************************
        // DATA / VALUES
        //*************************
        bool goingToCategory = false;
        List<ThemeInfo> themes;
        /// <summary>
        /// Set by OnEnable and cleared by Update only after the first layout with a non-empty theme
        /// list, so the layout waits for the asynchronous fetch.
        /// </summary>
        bool initializeGrid = false;
        int themesColumns;
        /// <summary>
        /// Baseline values read once in Awake; changeGridLayout always scales from these, so
        /// repeated zoom steps do not compound.
        /// </summary>
        int gridLayoutDefaultPadLeft;
        int gridLayoutDefaultPadRight;
        Vector2 gridLayoutDefaultSpacing;
        Vector3 gridLayoutDefaultBackMin;
        Vector3 gridLayoutDefaultBackMax;
        /// <summary>
        /// Seconds left before another pinch step is accepted; each step sets it to 0.6, just over
        /// the 0.5 s tween.
        /// </summary>
        float animTimer = 0;
        List<ThemeButton> buttonsList;
        bool twoTouch = false;
        /// <summary>
        /// Sum over the gesture of the per-frame drop in finger distance; positive means the
        /// fingers moved closer.
        /// </summary>
        float twoTouchMagnitude = 0f;
        UIGestures uiGestures;


        //*************************
        // SETUP
        //*************************
        void Awake()
        {
            GetReferences();

            gridLayoutDefaultPadLeft = gridLayoutCellSizeSetter.padding.left;
            gridLayoutDefaultPadRight = gridLayoutCellSizeSetter.padding.right;

            gridLayoutDefaultSpacing = gridLayoutCellSizeSetter.spacing;

            // Offsets are read from the prefab, so every instantiated button starts from the same
            // base values.
            gridLayoutDefaultBackMin = themeButtonPrefab.background.GetComponent<RectTransform>().offsetMin;
            gridLayoutDefaultBackMax = themeButtonPrefab.background.GetComponent<RectTransform>().offsetMax;
        }

        void GetReferences()
        {
            if (uiGestures == null)
            {
                uiGestures = GetComponent<UIGestures>();
            }
        }

        public void OnEnable()
        {
            noInternetPopUp.Hide();

            GetReferences();

            goingToCategory = false;
            // OnDisable clears the buttons and nulls themes, so each re-enable fetches and
            // rebuilds the list.
            if (themes == null)
            {
                StartCoroutine(SetupThemes());
            }
            else if(themes.Count == 0)
            {
                StartCoroutine(SetupThemes());
            }

            // Subscribed here and removed in OnDisable, keeping one handler per enabled period.
            if (uiGestures != null) uiGestures.OnGestureEvent += OnUIGesture;

            Input.multiTouchEnabled = true;

            if (Singleton<DeviceTypeModifier>.instance.IsTablet())
            {
                minThemes = tabletMinThemes;
                maxThemes = tabletMaxThemes;
                if(PlayerPrefs.HasKey("zoomLevel"))
                {
                    // A stored value outside the device range falls back to the default without
                    // being saved; for example, a stored 5 on a phone (max 4) becomes 3.
                    themesColumns = PlayerPrefs.GetInt("zoomLevel", tabletDefThemes);
                    if (themesColumns < minThemes || themesColumns > maxThemes) themesColumns = tabletDefThemes;
                }
                else
                {
                    themesColumns = tabletDefThemes;
                    PlayerPrefs.SetInt("zoomLevel", themesColumns);
                }
            }
            else
            {
                minThemes = phoneMinThemes;
                maxThemes = phoneMaxThemes;
                if (PlayerPrefs.HasKey("zoomLevel"))
                {
                    themesColumns = PlayerPrefs.GetInt("zoomLevel", phoneDefThemes);
                    if (themesColumns < minThemes || themesColumns > maxThemes) themesColumns = phoneDefThemes;
                }
                else
                {
                    themesColumns = phoneDefThemes;
                    PlayerPrefs.SetInt("zoomLevel", themesColumns);
                }
            }

            // Portrait uses a fifth of the width and landscape a tenth; for example, 1080 px
            // portrait gives 216 px and 1920 px landscape gives 192 px.
            if (Screen.width < Screen.height)
            {
                pinchMinLength = Screen.width / 5f;
            }
            else
            {
                pinchMinLength = Screen.width / 10f;
            }

            initializeGrid = true;
        }

        public void OnDisable()
        {
            searchContainer.SetActive(false);

            GetReferences();
            ClearThemeButtons();

            if (uiGestures != null) uiGestures.OnGestureEvent -= OnUIGesture;

            Input.multiTouchEnabled = false;
        }

        void OnUIGesture(UIGestures.GestureType gestureType)
        {
            switch (gestureType)
            {
                case UIGestures.GestureType.SwipeRight:
                    // A right swipe returns to the welcome state only when a
                    // BackButtonFunctionality component is present and reports itself active.
                    BackButtonFunctionality backFunctionality = GetComponent<BackButtonFunctionality>();
                    if (backFunctionality != null && backFunctionality.IsBackButtonFunctionalityActive())
                    {
                        stateManager.GoToWelcome();
                    }
                    break;
            }
        }

        void Start()
        {
            // OnSelect reads this to ignore taps while the canvas is not interactable.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        void Update()
        {
            //animation blocker timer
            if (animTimer > 0)
            {
                animTimer -= Time.deltaTime;
            }

            //resizing grid of themes
            if (initializeGrid)
            {
                // While waiting for themes, the pinch branch below is skipped, because it is an
                // else-if.
                if (themes != null)
                {
                    if (themes.Count > 0)
                    {
                        changeGridLayout();
                        initializeGrid = false;
                    }
                }
            }
            else if (Input.touchCount == 2)
            {
                twoTouch = true;
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);
                // Previous positions are rebuilt from deltaPosition, so each frame adds only the
                // change in finger spacing for that frame.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
                float prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float currentMagnitude = (touchZero.position - touchOne.position).magnitude;
                float deltaMagnitude = prevMagnitude - currentMagnitude;
                twoTouchMagnitude += deltaMagnitude;
            }
            else
            {
                if (twoTouch)
                {
                    // Evaluated once, on the first frame with fewer than two touches after a
                    // pinch. Pinching in adds a column (smaller tiles) and pinching out removes
                    // one. At a limit, only a bounce tween plays and the column count stays the
                    // same.
                    if (Mathf.Abs(twoTouchMagnitude) > pinchMinLength && animTimer <= 0)
                    {
                        if (twoTouchMagnitude > 0)
                        {
                            if (themesColumns < maxThemes)
                            {
                                themesColumns++;
                                changeGridLayout();
                                // The tween runs From scale 1.3 down to normal, so the tiles
                                // appear to shrink into their smaller size.
                                StartCoroutine(AnimateThemesZoom(buttonsList, 1.3f, 0.5f, false));
                                animTimer = 0.6f;
                                PlayerPrefs.SetInt("zoomLevel", themesColumns);
                            }
                            else StartCoroutine(AnimateThemesZoom(buttonsList, 0.87f, 0.5f, true));
                            animTimer = 0.6f;
                        }
                        else
                        {
                            if (themesColumns > minThemes)
                            {
                                themesColumns--;
                                changeGridLayout();
                                StartCoroutine(AnimateThemesZoom(buttonsList, 0.75f, 0.5f, false));
                                animTimer = 0.6f;
                                PlayerPrefs.SetInt("zoomLevel", themesColumns);
                            }
                            else StartCoroutine(AnimateThemesZoom(buttonsList, 1.1f, 0.5f, true));
                            animTimer = 0.6f;
                        }
                    }
                    twoTouch = false;
                }
                // Reset on every frame without exactly two touches, so an interrupted gesture does
                // not carry over.
                twoTouchMagnitude = 0;
            }

            //scroll blocker
            if (themesScrollRect != null)
            {
                // Scrolling is frozen during multi-touch, so a pinch does not also drag the list.
                // Horizontal scrolling stays off in both cases.
                if (Input.touchCount > 1)
                {
                    themesScrollRect.velocity = new Vector2(0, 0);
                    themesScrollRect.vertical = false;
                    themesScrollRect.horizontal = false;
                }
                else
                {
                    themesScrollRect.vertical = true;
                    themesScrollRect.horizontal = false;
                }
            }

            // A vertical scroll speed above 2 requests the high rendering profile.
            if (Mathf.Abs(themesScrollRect.velocity.y) > 2.0f) OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
        }

        void changeGridLayout()
        {
            gridLayoutCellSizeSetter.elementsPerColumn = themesColumns;
            // Left padding scales with the number of columns but never drops below the default.
            // With a default of 16, one column gives 10*3.6=36, three give 16, and four give 6,
            // which is clamped back to 16.
            gridLayoutCellSizeSetter.padding.left = Mathf.FloorToInt(gridLayoutDefaultPadLeft / 1.6f * (4.6f - themesColumns));
            if (gridLayoutCellSizeSetter.padding.left < gridLayoutDefaultPadLeft) gridLayoutCellSizeSetter.padding.left = gridLayoutDefaultPadLeft;
            gridLayoutCellSizeSetter.padding.right = Mathf.FloorToInt(gridLayoutDefaultPadRight / 1.6f * (4.6f - themesColumns));
            if (gridLayoutCellSizeSetter.padding.right < gridLayoutDefaultPadRight) gridLayoutCellSizeSetter.padding.right = gridLayoutDefaultPadRight;

            // Below four columns, x spacing scales by (6-c)/3 and y spacing by (4.5-c)/1.5, so
            // three columns keep the defaults. From four columns up, x spacing scales by 3/c and y
            // spacing is fixed at 0.75.
            if (themesColumns < 4)
                gridLayoutCellSizeSetter.spacing = new Vector2(gridLayoutDefaultSpacing.x / 3 * (6f - themesColumns),
                    gridLayoutDefaultSpacing.y / 1.5f * (4.5f - themesColumns));
            else gridLayoutCellSizeSetter.spacing = new Vector2(gridLayoutDefaultSpacing.x / 3 * (9f / themesColumns),
                gridLayoutDefaultSpacing.y * 0.75f);
            gridLayoutCellSizeSetter.Apply();

            // Each background is scaled by 3/c, so three columns keep the prefab offsets and four
            // give 0.75 of them.
            foreach (ThemeButton buttonItem in buttonsList)
            {
                buttonItem.background.GetComponent<RectTransform>().offsetMin = new Vector2(gridLayoutDefaultBackMin.x * (3 / (float)themesColumns),
                    gridLayoutDefaultBackMin.y * (3 / (float)themesColumns));
                buttonItem.background.GetComponent<RectTransform>().offsetMax = new Vector2(gridLayoutDefaultBackMax.x * (3 / (float)themesColumns),
                    gridLayoutDefaultBackMax.y * (3 / (float)themesColumns));
            }
        }


        //*************************
        // CATALOG
        //*************************

        protected IEnumerator SetupThemes()
        {
            searchContainer.SetActive(false);

            loadingPanel.Show(true, true, true);

            // Polls once per frame until the integration hub reports that it is initialized.
            while (!IntegrationHubManager.Instance.Initialized)
            {
                yield return null;
            }

            // The callback may fire after the screen was disabled, so it checks activeSelf before
            // touching the UI.
            remoteDataService.GetThemes(themesList =>
            {
                if (!gameObject.activeSelf) return;

                buttonsList = new List<ThemeButton>();
                // ClearThemeButtons sets themes to null, so themes must be assigned after this
                // call, not before.
                ClearThemeButtons();
                loadingPanel.Show(false);

                themes = themesList;
                for (int i = 0; i < themes.Count; i++)
                {
                    ThemeButton buttonInstance = CreateThemeButton(themes[i]);
                    buttonInstance.name = "ThemeButton" + i;
                    buttonsList.Add(buttonInstance);
                }

                // The cached list is shown first, then a server refresh of themes and images is
                // requested.
                remoteDataService.UpdateThemesAndRelatedImagesFromServer();

                searchContainer.SetActive(true);
            });
        }

        IEnumerator AnimateThemesZoom(List<ThemeButton> buttonsList, float animScale, float animTime, bool endTransition)
        {
            // The tweens start one frame after the call, following the layout change made in
            // Update.
            yield return null;
            float animStrength = 2.0f;

            Ease endTransEase = Ease.OutBack;
            // OutBack is used for normal steps; InOutBack is used for the bounce when a zoom limit
            // is reached.
            if (endTransition) endTransEase = Ease.InOutBack;

            foreach (ThemeButton buttonItem in buttonsList)
            {
                // From() plays from animScale back to each element's current scale.
                buttonItem.image.GetComponent<RectTransform>().DOScale(animScale, animTime).SetEase(endTransEase, animStrength).From().Play();
                buttonItem.background.GetComponent<RectTransform>().DOScale(animScale, animTime).SetEase(endTransEase, animStrength).From().Play();
            }

            // Keeps the high rendering profile for the length of the tween.
            OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, animTime);
        }

        ThemeButton CreateThemeButton(ThemeInfo themeInfo)
        {
            // instantiate the theme button prefab into the theme button holder
            ThemeButton themeInstance = Instantiate<ThemeButton>(themeButtonPrefab, catalogButtonHolder, false);
            themeInstance.SetID(themeInfo.id);
            themeInstance.SetThemeName(themeInfo.name);
            themeInstance.SetSprite(themeInfo.image);
            // register with my OnSelect so we can respond to selections
            themeInstance.OnSelect += OnSelect;
            return themeInstance;
        }

        void OnSelect(ButtonID button)
        {
            // goingToCategory blocks repeated taps until OnEnable clears it on the next visit.
            if (!canvasGroup.interactable || goingToCategory) return;

            goingToCategory = true;
            dataManager.CurrentThemeId = button.id;
            stateManager.GoToCategory();

            // The cast holds for buttons made by CreateThemeButton, which are ThemeButton
            // instances.
            IntegrationHubTracking.Instance.TrackStateTheme(((ThemeButton)button).themeName);
        }

        void ClearThemeButtons()
        {
            // Destroys every ThemeButton found under the holder, not only those in buttonsList.
            // Unity carries out Destroy at the end of the frame.
            foreach (ThemeButton b in catalogButtonHolder.GetComponentsInChildren<ThemeButton>())
            {
                Destroy(b.gameObject);
            }
            themes = null;
        }
    }
}
