/*
 * Builds in code every object of the app's two scenes. BuildStart makes the terms-of-use panel,
 * the load screen, the deep-link receiver and the managers used before Main; BuildMain makes the
 * services, an animator-driven screen-state machine, one screen per State with its controller, the
 * overlay and the scene managers. BuildMain creates stateManager first, and the private Build
 * helpers hand that field to their controllers, so they only work after it. Screens come from a
 * local NewScreen that collects them into one list; the overlay wiring and ScreenManager read that
 * list afterwards. Ui, Sized, Label, Btn and Picture make RectTransform objects, while prefabs go
 * through Host.BuildAsset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LEGO.CollectAndBuild;
using LEGO.CollectAndBuild.DeepLink;
using LEGO.CollectAndBuild.RDS;
using LEGO.Core;
using LEGO.Core.Localization;
using LEGO.DBIX;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using Paroxe.PdfRenderer;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AppScreen = LEGO.CollectAndBuild.ScreenManagement.Screen;
using State = LEGO.CollectAndBuild.StateManager.State;

namespace Player
{
    /// <summary>
    /// What the app's Start and Main scenes held, built in code: objects, components, the references between them,
    /// button bindings, the screen-state controller and the prefabs the controllers instantiate.
    /// </summary>
    public partial class AppScenes
    {
        /// <summary>
        /// Handed to the ResourcesManager of every hub that Hub creates, as the address its
        /// configuration download uses.
        /// </summary>
        public const string ConfigurationUrl = "https://config-api.example/prod/api/v1/applicationconfiguration";

        /// <summary>Animator state per app state: the names the StateManager's triggers and StateComingFromIs use.</summary>
        public static readonly Dictionary<State, string> StateNames = new Dictionary<State, string>
        {
            [State.HOME] = "Home", [State.CAMERA] = "Camera", [State.CATALOG] = "Catalog",
            [State.CONFIRMATION] = "Confirmation", [State.CATEGORY] = "Category", [State.PRODUCT_DETAILS] = "ProductDetails",
            [State.BUILDING_IDEAS] = "BuildingIdeas", [State.SETTINGS] = "Settings", [State.PDF_VIEWER] = "PDFViewer",
            [State.PDF_INSTRUCTIONS] = "PdfInstructions", [State.WELCOME] = "Welcome", [State.VERSION] = "Version"
        };

        /// <summary>
        /// Null until BuildMain creates it, which CurrentState reports as null. The Build helpers,
        /// ScreenStates' consumers and the bottom-strip actions all share this one instance.
        /// </summary>
        private StateManager stateManager;

        /// <summary>The building-instruction player's settings, which the app's DBIXIntegrationManager hands to it.</summary>
        public DBIXAppSettings DbixSettings { get; set; }
        /// <summary>
        /// One 4x4 placeholder sprite with a centred pivot, shared as the art of every Picture,
        /// toggle, logo, crosshair, booklet image and loading indicator this class builds.
        /// </summary>
        private readonly Sprite blank = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

        /// <summary>The animator state of the screen-state machine, or null before the Main scene.</summary>
        public string CurrentState()
        {
            // Both checks are needed: the field is null before BuildMain, and the animator may not
            // have been handed over by StateManagerAnimatorInjector yet.
            if (stateManager == null || stateManager.animator == null)
                return null;
            // Only layer 0 is read, since ScreenStates builds a single-layer controller.
            var info = stateManager.animator.GetCurrentAnimatorStateInfo(0);
            // Returns the first StateNames value the current state matches. The initial "Start"
            // state is not in StateNames, so until a GoTo trigger fires this gives null, the same
            // as before Main.
            return StateNames.Values.FirstOrDefault(info.IsName);
        }

        /// <summary>
        /// Terms of use, whose text links to the legal notice and the privacy policy and opens them in its policy panel,
        /// load screen, the deep-link receiver, and what a build opened by a link runs on before Main: the integration
        /// hub, the sound and rendering managers and the player's integration manager.
        /// </summary>
        public void BuildStart()
        {
            // The object's name matters, because the app sends its deep links as messages to an
            // object called "UnityDeeplinks".
            var deeplinks = new GameObject("UnityDeeplinks").AddComponent<UnityDeeplinks>();
            var manager = new GameObject("GlobalAppManager").AddComponent<GlobalAppManager>();
            manager.integrationHubManager = Hub();
            // Managers carries its AudioSource and OptimizedRendering from creation. The
            // SoundManager added next gets AudioData() set on its member named _dbixAudioData by
            // Dbix.Wiring.Set, which takes name and value pairs.
            var managers = new GameObject("Managers", typeof(AudioSource), typeof(OptimizedRendering));
            Dbix.Wiring.Set(managers.AddComponent<SoundManager>(), ("_dbixAudioData", AudioData()));
            // Sorting order 0; the App's finder orders root canvases by this value, so later
            // canvases with equal order fall back to instance id.
            Transform canvas = Canvas("StartCanvas", 0);
            var load = Ui("LoadScreen", canvas, typeof(Image));
            Picture("Logo", load.transform);
            var terms = Ui("TermsOfUsePanel", canvas, typeof(Image));
            Label("Title", terms.transform, "Terms of use");
            // The body text carries two link tags. The OpenLink added to this same label at 641 is
            // the component that works with them, and it opens its policy panel for them.
            var body = Label("Body", terms.transform, "Please read and accept the terms of use to continue. Read our " +
                "<link=\"https://www.example/legal/notices-and-policies/legal-notice\">legal notice</link> and our " +
                "<link=\"https://www.example/legal/notices-and-policies/privacy-policy\">privacy policy</link>.");
            // Both buttons only forward the user's answer to GlobalAppManager.AcceptOrDenyTOU:
            // true for Accept and false for Deny.
            Btn("AcceptButton", terms.transform, "Accept", () => manager.AcceptOrDenyTOU(true));
            Btn("DenyButton", terms.transform, "Deny", () => manager.AcceptOrDenyTOU(false));
            var openLink = body.gameObject.AddComponent<OpenLink>();
            // The policy panel is a child of the terms panel, so hiding the terms panel also hides
            // it. Its two icons are the shared blank placeholder.
            openLink.panelPolicyContent = Ui("PolicyPanel", terms.transform, typeof(Image));
            openLink.policyIcons = new[] { blank, blank };
            var policy = PolicyContents(openLink.panelPolicyContent.transform, openLink.ClosePolicyPanel);
            openLink.policyContentScrollRect = policy.scroll;
            openLink.contentTr = policy.scroll.content;
            // These three members are filled by name through Dbix.Wiring.Set, from the title, body
            // and icon that PolicyContents built under the panel.
            Dbix.Wiring.Set(openLink, ("titleInContentsText", policy.title), ("policyContentsText", policy.body), ("panelIcon", policy.icon));
            // Both panels start hidden. GlobalAppManager receives the terms panel at 652, together
            // with the load screen and the deep-link receiver.
            openLink.panelPolicyContent.SetActive(false);
            terms.SetActive(false);
            manager.unityDeeplinks = deeplinks;
            manager.loadScreen = load;
            manager.termsOfUsePanel = terms;
            manager.dbixIntegrationManager = new GameObject("DBIXIntegrationManager").AddComponent<DBIXIntegrationManager>();
            // The Start scene's integration manager loads over the web from the LIVE backend and
            // is given DbixSettings, the Start canvas's raycaster and that canvas itself as its
            // start screen. BuildMain gives its own manager the same settings at 807.
            Dbix.Wiring.Set(manager.dbixIntegrationManager, ("LoadMethod", LoadMethod.WEB), ("environment", WebBackend.LIVE),
                ("dbixAppConfig", DbixSettings), ("llcUIRaycaster", canvas.GetComponent<GraphicRaycaster>()), ("llcDbixStartScreen", canvas.gameObject));
        }

        /// <summary>The integration hub: the configuration download, localization, the SDK's services and tracking.</summary>
        private static IntegrationHubManager Hub()
        {
            // Each call makes a fresh hub, so the Start and Main scenes each get their own.
            var hub = new GameObject("IntegrationHub");
            // The configuration address is set right after the ResourcesManager is added and
            // before the other hub components are attached.
            hub.AddComponent<ResourcesManager>().CoreConfiguration.ApplicationConfigurationURL = ConfigurationUrl;
            hub.AddComponent<LocalizationManager>();
            var manager = hub.AddComponent<IntegrationHubManager>();
            hub.AddComponent<IntegrationHubTracking>();
            return manager;
        }

        /// <summary>The app: services, the screen-state machine, the screens, the overlay and the loading screen.</summary>
        public void BuildMain()
        {
            // A ScriptableObject, so it lives outside the scene's hierarchy. The animator, the
            // back handlers, the strip buttons and every controller get this same instance.
            stateManager = ScriptableObject.CreateInstance<StateManager>();
            stateManager.name = "StateManager";

            // Services
            var ih = Hub();
            // AssetDownloader and RemoteDataService share one object. The RemoteDataService is
            // handed to most controllers, to the overlay and, by name, to MainManager.
            var rdsObject = new GameObject("RemoteDataService");
            rdsObject.AddComponent<AssetDownloader>();
            var rds = rdsObject.AddComponent<RemoteDataService>();
            var dataManager = new GameObject("DataManager").AddComponent<DataManager>();
            var machine = new GameObject("StateMachine");
            // The screen-state machine runs on the ScreenStates controller.
            // StateManagerAnimatorInjector gives it the shared stateManager, and that is what lets
            // CurrentState read the animator.
            machine.AddComponent<Animator>().runtimeAnimatorController = ScreenStates();
            machine.AddComponent<StateManagerAnimatorInjector>().stateManagerSO = stateManager;
            // The scanner object carries both the camera feed and the QR decoder. The same object
            // goes to the camera screen and to MainManager as qrCameraScanner.
            var scanner = new GameObject("QRCameraScanner");
            var camera = scanner.AddComponent<DeviceCameraController>();
            var decoder = scanner.AddComponent<QRCodeDecodeController>();
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            // Looked up after creation rather than kept from the constructor; the EventSystem
            // found here is handed to the Home controller.
            var eventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();

            Transform canvas = Canvas("MainCanvas", 0);
            // One scaler serves the PDF instruction and viewer screens and DeviceTypeModifier.
            var scaler = canvas.GetComponent<CanvasScaler>();

            // Loading screen: splash progress bar and the first-run start button
            var loading = Ui("LoadingScreen", canvas, typeof(Image));
            Picture("Logo", loading.transform);
            var splash = Ui("SplashProgressBar", loading.transform);
            var progressBar = splash.AddComponent<SplashProgressBar>();
            // The full bar is 800 pixels wide and the Progress bar inside it starts at width 0, so
            // the splash bar begins empty. The splash stays hidden at 701 until something shows
            // it.
            progressBar.fullBar = Bar("FullBar", splash.transform, 800);
            progressBar.progressBar = Bar("Progress", progressBar.fullBar, 0);
            progressBar.loadingText = Label("LoadingText", splash.transform, "");
            splash.SetActive(false);
            var holder = Ui("ButtonHolder", loading.transform);
            // The start button is created with no action. The InitialStartButton added to it is
            // bound on the next lines, and its dialog and desired state are set only at 784, after
            // the dialog exists.
            var startButton = Btn("InitialStartButton", holder.transform, "Start", null);
            var initialStart = startButton.gameObject.AddComponent<InitialStartButton>();
            startButton.onClick.AddListener(initialStart.StartBuilding);

            // Screens, then the overlay drawn above them
            var screens = new List<AppScreen>();
            // Created before the screens so each screen can be given the overlay. It is moved to
            // the end of the canvas at 748 so that it draws above them.
            var overlayObject = Ui("Overlay", canvas);
            var overlay = overlayObject.AddComponent<Overlay>();
            // Makes one screen for a State. For example, State.CATALOG gives "CatalogScreen",
            // carrying an Image, a CanvasGroup and an Animator on the ScreenAnimation controller.
            // It also adds a back handler whose overlay list starts empty and is filled at 782.
            // The screen is added to the screens list and left inactive.
            AppScreen NewScreen(State state, BottomStrip.BottomButtonSelectionOption selected, bool strip)
            {
                var go = Ui(StateNames[state] + "Screen", canvas, typeof(Image), typeof(CanvasGroup), typeof(Animator));
                go.GetComponent<Animator>().runtimeAnimatorController = ScreenAnimation();
                var screen = go.AddComponent<AppScreen>();
                screen.associatedState = state;
                screen.overlay = overlay;
                // The bottom-strip button the screen highlights, and whether it shows the strip at
                // all. Detail, PDF and building-ideas screens pass DONT_TOUCH and no strip.
                screen.buttomButtonToSelect = selected;
                screen.showBottomStrip = strip;
                var back = go.AddComponent<BackButtonFunctionality>();
                back.stateManager = stateManager;
                back.listOverlays = new List<GameObject>();
                screens.Add(screen);
                // Starts inactive; showing a screen is left to ScreenManager, which receives this
                // list.
                go.SetActive(false);
                return screen;
            }

            var welcome = NewScreen(State.WELCOME, BottomStrip.BottomButtonSelectionOption.NONE, true);
            Label("Title", welcome.transform, "Welcome");
            var welcomeController = welcome.gameObject.AddComponent<WelcomeScreenController>();
            welcomeController.dataManager = dataManager;
            welcomeController.stateManager = stateManager;

            // The pop-up is created under the overlay before the screens that need it. Its title,
            // Retry button and hidden state are added at 770 to 772.
            var noInternet = Ui("NoInternetPopUp", overlayObject.transform, typeof(Image)).AddComponent<NoInternetPopUp>();
            // BuildCatalog returns its search field, which becomes the pop-up's searchField at
            // 769.
            var catalog = BuildCatalog(NewScreen(State.CATALOG, BottomStrip.BottomButtonSelectionOption.CATALOG, true), dataManager, rds, noInternet);
            BuildCamera(NewScreen(State.CAMERA, BottomStrip.BottomButtonSelectionOption.CAMERA, true), dataManager, noInternet, decoder, camera, scanner);
            // The returned policies object gets the bottom strip at 766, once the strip exists.
            var policies = BuildSettings(NewScreen(State.SETTINGS, BottomStrip.BottomButtonSelectionOption.SETTINGS, true), canvas.GetComponent<Canvas>());
            // A non-movable tile prefab for the Category screen's shelves. Home makes its own tile
            // prefabs, so changes to Home's copy do not reach this one.
            var categoryButton = CategoryButtonPrefab(false);
            BuildCategory(NewScreen(State.CATEGORY, BottomStrip.BottomButtonSelectionOption.CATALOG, true), dataManager, rds, categoryButton);
            // The manager that the product details screen receives and that 807 configures by
            // name.
            var dbix = new GameObject("DBIXIntegrationManager").AddComponent<DBIXIntegrationManager>();
            BuildHome(NewScreen(State.HOME, BottomStrip.BottomButtonSelectionOption.HOME, true), dataManager, rds, eventSystem);
            BuildProductDetails(NewScreen(State.PRODUCT_DETAILS, BottomStrip.BottomButtonSelectionOption.DONT_TOUCH, false), dataManager, rds, dbix);
            BuildConfirmation(NewScreen(State.CONFIRMATION, BottomStrip.BottomButtonSelectionOption.CAMERA, false), dataManager, rds);
            BuildBuildingIdeas(NewScreen(State.BUILDING_IDEAS, BottomStrip.BottomButtonSelectionOption.DONT_TOUCH, false), dataManager, rds, noInternet);
            BuildPdfInstructions(NewScreen(State.PDF_INSTRUCTIONS, BottomStrip.BottomButtonSelectionOption.DONT_TOUCH, false), dataManager, rds, scaler);
            BuildPdfViewer(NewScreen(State.PDF_VIEWER, BottomStrip.BottomButtonSelectionOption.DONT_TOUCH, false), dataManager, scaler);
            BuildVersion(NewScreen(State.VERSION, BottomStrip.BottomButtonSelectionOption.SETTINGS, true));
            // Siblings later in the hierarchy draw on top. Without this move, the overlay, made
            // before every screen, would sit under all of them.
            overlayObject.transform.SetAsLastSibling();

            // Overlay: bottom strip, no-internet pop-up, additional-downloads dialog
            var stripObject = Ui("BottomStrip", overlayObject.transform, typeof(CanvasGroup));
            var strip = stripObject.AddComponent<BottomStrip>();
            strip.canvasGroup = stripObject.GetComponent<CanvasGroup>();
            strip.highlighter = stripObject.AddComponent<BottomButtonsHighlighter>();
            // Index-matched to the names below. Catalog at 0 runs GoToCatalog, Home at 1 runs
            // GoToHome, and so on, so the two arrays must keep the same order.
            var stripActions = new UnityAction[] { stateManager.GoToCatalog, stateManager.GoToHome, stateManager.GoToCamera, stateManager.GoToSettings };
            strip.highlightableButtons = new[] { "Catalog", "Home", "Camera", "Settings" }.Select((name, i) =>
            {
                var button = Btn(name + "Button", stripObject.transform, name, stripActions[i]);
                // Each strip button's label gets a LocalizeAndStyle term of "BottomStrip/" plus
                // its name, for example "BottomStrip/Camera". Passing true also finds an inactive
                // label.
                button.GetComponentInChildren<TextMeshProUGUI>(true).gameObject.AddComponent<LocalizeAndStyle>().Term = "BottomStrip/" + name;
                return button.gameObject.AddComponent<HighlightableButton>();
            }).ToArray();
            // Index 1 is the Home button, which gets the recently-added badge.
            RecentlyAddedCounter(strip.highlightableButtons[1], dataManager);
            overlay.stateManager = stateManager;
            overlay.remoteDataService = rds;
            overlay.bottomStrip = strip;
            policies.buttomStrip = strip;
            overlay.noInternetPopup = noInternet;
            // The pop-up's member named overlay takes the bottom strip, not the Overlay component.
            noInternet.overlay = strip;
            noInternet.searchField = catalog;
            Label("Title", noInternet.transform, "No internet connection");
            // The Retry button runs noInternet.Hide first and then overlay.Retry, in the order the
            // listeners were added.
            Btn("RetryButton", noInternet.transform, "Retry", noInternet.Hide).onClick.AddListener(overlay.Retry);
            noInternet.gameObject.SetActive(false);

            var dialogObject = Ui("AdditionalDownloadsDialog", overlayObject.transform, typeof(Image));
            var dialog = dialogObject.AddComponent<AdditionalDownloadsDialog>();
            dialog.dialogMessage = Label("Message", dialogObject.transform, "");
            dialog.loadingIndicator = Picture("LoadingIndicator", dialogObject.transform);
            dialog.okButton = Btn("OkButton", dialogObject.transform, "OK", ih.UserConfirmedExtraDownloads).gameObject;
            dialogObject.SetActive(false);
            // Runs after every NewScreen call, so each screen's back handler knows both overlay
            // objects. A screen created after this loop would not get them.
            foreach (var screen in screens)
            {
                screen.GetComponent<BackButtonFunctionality>().listOverlays.AddRange(new[] { noInternet.gameObject, dialogObject });
            }
            // Set by name only now, because the dialog did not exist when the start button was
            // made. The desired state after starting is WELCOME.
            Dbix.Wiring.Set(initialStart, ("dialog", dialog), ("desiredState", State.WELCOME));
            ih.retryPanel = overlay;
            // The hub that the Main scene's dialog OK button calls UserConfirmedExtraDownloads on
            // is the same hub that is given this dialog.
            Dbix.Wiring.Set(ih, ("extraDownloadsDialog", dialog));

            // Scene managers
            var managers = new GameObject("Managers");
            var screenManager = managers.AddComponent<ScreenManager>();
            // The same list NewScreen filled, in creation order: WELCOME first and VERSION last.
            screenManager.screens = screens;
            screenManager.stateManager = stateManager;
            var main = managers.AddComponent<MainManager>();
            main.ScreenManager = screenManager;
            main.stateManager = stateManager;
            main.qrCameraScanner = scanner;
            Dbix.Wiring.Set(main, ("remoteDataService", rds));
            main.bottomBarOverlay = overlay;
            main.loadingScreen = loading;
            main.progressBar = progressBar;
            managers.AddComponent<AudioSource>();
            // The Main scene has its own SoundManager with the same audio data as Start's, on an
            // object that now has an AudioSource added at 801.
            Dbix.Wiring.Set(managers.AddComponent<SoundManager>(), ("_dbixAudioData", AudioData()));
            var sprites = managers.AddComponent<SpriteResources>();
            // The chained assignment gives all three navigation sprites the same blank
            // placeholder.
            sprites.sprImageNavigationCurrent = sprites.sprImageNavigationNext = sprites.sprImageNavigationPrevious = blank;
            managers.AddComponent<DeviceTypeModifier>().canvasScaler = scaler;
            managers.AddComponent<OptimizedRendering>();
            // The Main integration manager additionally gets the bottom strip and a new root
            // "MainCamera" object with a Camera, beyond what BuildStart's manager receives.
            Dbix.Wiring.Set(dbix, ("bottomStrip", strip), ("LoadMethod", LoadMethod.WEB), ("environment", WebBackend.LIVE),
                ("dbixAppConfig", DbixSettings), ("llcCamera", new GameObject("MainCamera", typeof(Camera))),
                ("llcUIRaycaster", canvas.GetComponent<GraphicRaycaster>()), ("llcDbixStartScreen", canvas.gameObject));
        }

        /// <summary>
        /// Gives the catalog screen its controller, its search container and a scrolling grid of
        /// theme buttons with 20-pixel padding and spacing. It returns the search field that
        /// BuildSearch made, for the no-internet pop-up.
        /// </summary>
        private TMP_InputField BuildCatalog(AppScreen screen, DataManager dataManager, RemoteDataService rds, NoInternetPopUp noInternet)
        {
            var go = screen.gameObject;
            go.AddComponent<UIGestures>();
            var controller = go.AddComponent<CatalogScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            Dbix.Wiring.Set(controller, ("remoteDataService", rds), ("noInternetPopUp", noInternet));
            controller.searchContainer = Ui("SearchContainer", go.transform);
            var search = BuildSearch(screen, controller.searchContainer.transform, dataManager);
            controller.themesScrollRect = Ui("Themes", go.transform).AddComponent<ScrollRect>();
            var content = Ui("Content", controller.themesScrollRect.transform, typeof(GridLayoutGroup));
            controller.themesScrollRect.content = (RectTransform)content.transform;
            controller.catalogButtonHolder = content.transform;
            controller.gridLayoutCellSizeSetter = content.AddComponent<GridLayoutCellSizeSetter>();
            controller.gridLayoutCellSizeSetter.padding = new RectOffset(20, 20, 20, 20);
            controller.gridLayoutCellSizeSetter.spacing = new Vector2(20, 20);
            controller.loadingPanel = LoadingPanel(go.transform);
            // The theme button prefab is a root object, made with a null parent, holding a
            // background and an image. Its default sprite is the blank placeholder.
            controller.themeButtonPrefab = Host.BuildAsset(() =>
            {
                var button = Ui("ThemeButton", null, typeof(Image), typeof(Button)).AddComponent<ThemeButton>();
                button.background = Ui("Background", button.transform, typeof(Image)).GetComponent<Image>();
                button.image = Ui("Image", button.transform, typeof(Image)).GetComponent<Image>();
                button.defaultSprite = blank;
                return button;
            });
            return search;
        }

        /// <summary>
        /// Home scrolls one vertical column. It holds a 1080x100 "My sets" title, the My sets
        /// holder sized by its ContentSizeFitter, another title, and a 1080x600 favourites holder.
        /// The controller also gets the prefabs it fills these with.
        /// </summary>
        private void BuildHome(AppScreen screen, DataManager dataManager, RemoteDataService rds, EventSystem eventSystem)
        {
            var go = screen.gameObject;
            go.AddComponent<UIGestures>();
            var controller = go.AddComponent<HomeScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.remoteDataService = rds;
            controller.dbixIntegration = DBIXIntegrationManager.Instance;
            controller.eventSystem = eventSystem;
            controller.scrollRect = Ui("Scroll", go.transform).AddComponent<ScrollRect>();
            var content = Ui("Content", controller.scrollRect.transform, typeof(VerticalLayoutGroup));
            controller.scrollRect.content = (RectTransform)content.transform;
            Sized(Label("MySetsTitle", content.transform, "My sets"), 1080, 100);
            controller.productHolder = (RectTransform)Ui("MySets", content.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)).transform;
            Sized(Label("FavouritesTitle", content.transform, "Favourites"), 1080, 100);
            controller.favouriteHolder = (RectTransform)Sized(Ui("Favourites", content.transform), 1080, 600).transform;
            // Both empty-list buttons are 1080x200 prefabs with no action bound here.
            controller.NoMySetsProductsButton = Host.BuildAsset(() => Sized(Btn("NoMySetsButton", null, "Scan your first set", null), 1080, 200));
            controller.NoFavouriteProductsButton = Host.BuildAsset(() => Sized(Btn("NoFavouritesButton", null, "Find sets you like in the catalogue", null), 1080, 200));
            controller.HomeShelf = ShelfPrefab();
            controller.registeredProductButton = CategoryButtonPrefab(false);
            // This tile prefab is a fresh one from CategoryButtonPrefab, so hiding its favourite
            // toggle affects only Home's registered sets.
            controller.registeredProductButton.favouriteToggle.gameObject.SetActive(false);
            // Each favourites gallery uses movable 400x400 tiles spaced 40 apart. Its SwipeDetect
            // event is created here before the gallery's handler is added, since the event starts
            // unset.
            controller.FavouriteGalleryPrefab = Host.BuildAsset(() =>
            {
                var gallery = Picture("FavouriteGallery", null).AddComponent<FavouriteGallery>();
                gallery.holder = (RectTransform)Ui("Holder", gallery.transform).transform;
                gallery.ButtonPrefab = CategoryButtonPrefab(true);
                gallery.elementWidth = gallery.elementHeight = 400;
                gallery.spacing = 40;
                var swipe = gallery.gameObject.AddComponent<SwipeDetect>();
                swipe.OnSwipe = new SwipeDetect.SwipeEvent();
                swipe.OnSwipe.AddListener(gallery.OnSwipePerformed);
                return gallery;
            });
        }

        /// <summary>
        /// The category screen swaps between a regular and a custom background and shows the theme
        /// logo, defaulting to the blank placeholder. Its shelves stack vertically and use the
        /// shared shelf and tile prefabs.
        /// </summary>
        private void BuildCategory(AppScreen screen, DataManager dataManager, RemoteDataService rds, CategoryButton categoryButton)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<CategoryScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.remoteDataService = rds;
            controller.regularBackground = Ui("RegularBackground", go.transform, typeof(Image)).GetComponent<Image>();
            controller.customBackground = Ui("CustomBackground", go.transform, typeof(Image)).AddComponent<CustomBackground>();
            controller.customBackground.image = controller.customBackground.GetComponent<Image>();
            controller.themeLogo = Ui("ThemeLogo", go.transform, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>();
            controller.defaultLogo = blank;
            controller.sprites = new List<Sprite>();
            controller.scrollRect = Ui("Products", go.transform).AddComponent<ScrollRect>();
            controller.shelfHolder = Ui("Content", controller.scrollRect.transform, typeof(VerticalLayoutGroup)).transform;
            controller.scrollRect.content = (RectTransform)controller.shelfHolder;
            controller.shelfPrefab = ShelfPrefab();
            controller.categoryButtonPrefab = categoryButton;
            controller.loadingPanel = LoadingPanel(go.transform);
            // BackButton also registers this button as the screen's back-key override, so the
            // device's back key runs BackButtonPressed.
            BackButton(go, controller.BackButtonPressed);
        }

        /// <summary>
        /// Product details scrolls a vertical column of a 1080x800 image gallery, a 1080x150 top
        /// area, a 1080x600 middle area and a 1080x400 bottom area. The controller gets every
        /// button, label and panel inside them.
        /// </summary>
        private void BuildProductDetails(AppScreen screen, DataManager dataManager, RemoteDataService rds, DBIXIntegrationManager dbix)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<ProductDetailsScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.remoteDataService = rds;
            controller.dbixIntegration = dbix;
            controller.backButton = BackButton(go, controller.OnBackButtonPressed);
            controller.scrollRect = Ui("Details", go.transform).AddComponent<ScrollRect>();
            var content = Ui("Content", controller.scrollRect.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            controller.scrollRect.content = (RectTransform)content.transform;
            controller.middleVerticalLayout = content.GetComponent<VerticalLayoutGroup>();
            controller.productImageGallery = Sized(Gallery(content.transform), 1080, 800);
            controller.topArea = Sized(Ui("TopArea", content.transform), 1080, 150);
            // The favourite button first runs the controller's ToggleFavourite and then
            // LikeButton.Toggle, which switches between the Liked and NotLiked pictures.
            var like = Btn("FavouriteButton", controller.topArea.transform, "Favourite", controller.ToggleFavourite);
            controller.favouriteButton = like.gameObject.AddComponent<LikeButton>();
            controller.favouriteButton.ActiveGameObject = Picture("Liked", like.transform);
            controller.favouriteButton.InactiveGameObject = Picture("NotLiked", like.transform);
            like.onClick.AddListener(controller.favouriteButton.Toggle);
            controller.middleArea = Sized(Ui("MiddleArea", content.transform), 1080, 600);
            controller.productNameText = Label("ProductName", controller.middleArea.transform, "");
            controller.productNumberText = Label("ProductNumber", controller.middleArea.transform, "");
            controller.productDescriptionText = Label("ProductDescription", controller.middleArea.transform, "");
            controller.bottomArea = Sized(Ui("BottomArea", content.transform), 1080, 400);
            // The build button is made with no label text; BuildButton takes over that label to
            // set it.
            var build = Btn("BuildButton", controller.bottomArea.transform, null, controller.BuildProduct);
            controller.buildButton = build.gameObject.AddComponent<BuildButton>();
            controller.buildButton.buildButtonLabel = build.GetComponentInChildren<TextMeshProUGUI>(true);
            controller.progressBar = ProgressBar(controller.bottomArea.transform);
            // Found by name: ProgressBar names its fill image "Progress", so renaming it there
            // breaks this lookup.
            controller.progressImage = controller.progressBar.transform.Find("Progress").GetComponent<Image>();
            controller.buildingCompleteCheckmark = Picture("BuildingCompleteCheckmark", controller.bottomArea.transform);
            controller.addToMySetsButton = Btn("AddToMySetsButton", controller.middleArea.transform, "Add to my sets", controller.OnAddToMySetsButtonPressed);
            controller.registerProductResultImage = Ui("RegisterResultImage", controller.middleArea.transform, typeof(Image));
            controller.registerProductResultText = Label("RegisterResultText", controller.middleArea.transform, "This set is in My sets");
            controller.pdfInstructionsButton = Btn("PdfInstructionsButton", controller.bottomArea.transform, "Building instructions", controller.OnPdfInstructionsButtonPressed);
            controller.buildingIdeasButton = Btn("BuildingIdeasButton", controller.bottomArea.transform, "Building ideas", controller.OnBuildingIdeasButtonPressed);
            controller.loadingPanel = LoadingPanel(go.transform);
            controller.inputBlockerOverlay = Ui("InputBlocker", go.transform, typeof(Image));
        }

        /// <summary>
        /// The confirmation screen shows the scanned set with a checkmark or an error icon and
        /// messages. Its SoundPlayer is set to CHECKMARK, and back returns through
        /// stateManager.Back.
        /// </summary>
        private void BuildConfirmation(AppScreen screen, DataManager dataManager, RemoteDataService rds)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<ConfirmationScreenController>();
            controller.dataManager = dataManager;
            controller.remoteDataService = rds;
            controller.image = Ui("ProductImage", go.transform, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>();
            // The controller receives the same Image under both of its members.
            controller.ProductImage = controller.image;
            controller.checkmark = Picture("Checkmark", go.transform);
            controller.imageErrorIcon = Picture("ImageErrorIcon", go.transform);
            controller.productNameText = Label("ProductName", go.transform, "");
            controller.productNumberText = Label("ProductNumber", go.transform, "");
            controller.congratulationsMessage = Label("CongratulationsMessage", go.transform, "Great! The set is now in My sets.");
            controller.errorMessage = Label("ErrorMessage", go.transform, "This set could not be added.");
            controller.soundPlayer = go.AddComponent<SoundPlayer>();
            controller.soundPlayer.sound = SoundPlayer.Sound.CHECKMARK;
            controller.loadingPanel = LoadingPanel(go.transform);
            BackButton(go, stateManager.Back);
        }

        /// <summary>
        /// The building ideas screen is one image gallery. Its pop-up is passed as the GameObject,
        /// and back runs the controller's CloseScreen.
        /// </summary>
        private void BuildBuildingIdeas(AppScreen screen, DataManager dataManager, RemoteDataService rds, NoInternetPopUp noInternet)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<BuildingIdeasScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.remoteDataService = rds;
            controller.noInternetConnectionPopup = noInternet.gameObject;
            controller.imageGallery = Gallery(go.transform);
            BackButton(go, controller.CloseScreen);
        }

        /// <summary>
        /// The PDF instructions screen lists booklets in a vertical scroll, with a fading overlay
        /// whose CanvasGroup the controller drives.
        /// </summary>
        private void BuildPdfInstructions(AppScreen screen, DataManager dataManager, RemoteDataService rds, CanvasScaler scaler)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<PDFInstructionsScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.remoteDataService = rds;
            controller.canvasScaler = scaler;
            controller.productNameText = Label("ProductName", go.transform, "");
            controller.productNumberText = Label("ProductNumber", go.transform, "");
            controller.scrollRect = Ui("Booklets", go.transform).AddComponent<ScrollRect>();
            controller.pdfInstructionsContainer = Ui("Content", controller.scrollRect.transform, typeof(VerticalLayoutGroup)).transform;
            controller.scrollRect.content = (RectTransform)controller.pdfInstructionsContainer;
            controller.overlayCanvasGroup = Ui("FadeOverlay", go.transform, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            controller.pdfInstructionsButtonPrefab = Host.BuildAsset(() =>
            {
                // Each booklet is a 1080x1100 button whose PDFInstructionsButton holds the shared
                // stateManager.
                var button = Sized(Btn("PDFInstructionsButton", null, null, null), 1080, 1100);
                var booklet = button.gameObject.AddComponent<PDFInstructionsButton>();
                booklet.stateManager = stateManager;
                booklet.button = button;
                booklet.image = Ui("Image", button.transform, typeof(Image)).GetComponent<Image>();
                // Pins the image's anchors to the button's centre, so its size comes from its own
                // sizeDelta rather than from the button's rect.
                booklet.image.rectTransform.anchorMin = booklet.image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                booklet.defaultImage = blank;
                booklet.loadingPanel = LoadingPanel(button.transform);
                return button.gameObject;
            });
            BackButton(go, stateManager.Back);
        }

        /// <summary>
        /// The PDF viewer screen owns a CachedFileDownloader, which the lifetime monitor and the
        /// five-piece download bar both use. It also holds the viewer with its own scroll rect,
        /// page toolbar and back-to-top button.
        /// </summary>
        private void BuildPdfViewer(AppScreen screen, DataManager dataManager, CanvasScaler scaler)
        {
            var go = screen.gameObject;
            var downloader = go.AddComponent<CachedFileDownloader>();
            var controller = go.AddComponent<PDFViewerScreenController>();
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.canvasScaler = scaler;
            var viewerObject = Ui("PDFViewer", go.transform);
            var viewer = viewerObject.AddComponent<PDFViewer>();
            viewer.m_Internal.m_ScrollRect = viewerObject.AddComponent<ScrollRect>();
            viewerObject.AddComponent<SaveResumePDF>();
            controller.pdfTemplatePageView = (RectTransform)Ui("PageTemplate", viewerObject.transform).transform;
            Dbix.Wiring.Set(controller, ("pDFViewer", viewer));
            // The viewer's own toolbar: page number and page buttons.
            var page = Label("PageNumber", viewerObject.transform, "");
            // CurrentPageIndex counts from 0, so index 2 of a 10-page document shows "Page 3 /
            // 10". With no document the label is empty.
            void ShowPage(PDFViewer shown) =>
                page.text = shown.Document == null ? "" : "Page " + (shown.CurrentPageIndex + 1) + " / " + shown.Document.GetPageCount();
            // Loading a document, unloading it and changing page all refresh the same label.
            viewer.OnDocumentLoaded += (shown, document) => ShowPage(shown);
            viewer.OnDocumentUnloaded += (shown, document) => ShowPage(shown);
            viewer.OnCurrentPageChanged += (shown, from, to) => ShowPage(shown);
            // The page buttons pass the index plus or minus one straight to GoToPage and do no
            // range check here.
            Btn("PreviousPageButton", viewerObject.transform, "<", () => viewer.GoToPage(viewer.CurrentPageIndex - 1));
            Btn("NextPageButton", viewerObject.transform, ">", () => viewer.GoToPage(viewer.CurrentPageIndex + 1));
            // The monitor is a separate root object that holds the same downloader as the screen.
            new GameObject("CachedFileLifeTimeMonitor").AddComponent<CachedFileLifeTimeMonitor>().cachedFileDownloader = downloader;
            // Created with no action. The ResetPDFProgress listener is added only after BackToTop
            // has its viewer set.
            var backToTop = Btn("BackToTopButton", go.transform, "Back to top", null).gameObject.AddComponent<BackToTop>();
            Dbix.Wiring.Set(backToTop, ("pdfViewer", viewer));
            backToTop.GetComponent<Button>().onClick.AddListener(backToTop.ResetPDFProgress);
            Dbix.Wiring.Set(controller, ("backToTop", backToTop));
            controller.progressBar = Ui("DownloadProgress", go.transform);
            var pieces = controller.progressBar.AddComponent<LoadingProgressBar>();
            pieces.progressBarContainer = controller.progressBar;
            // Five pieces, named Piece0 through Piece4, form the download bar.
            pieces.progressPieces = Enumerable.Range(0, 5).Select(i => Ui("Piece" + i, controller.progressBar.transform, typeof(Image)).GetComponent<Image>()).ToArray();
            pieces.fileDownloader = downloader;
            BackButton(go, controller.OnClickCloseScreenButton);
        }

        /// <summary>The Home button's badge: how many sets were added since My sets was last shown.</summary>
        private void RecentlyAddedCounter(HighlightableButton home, DataManager dataManager)
        {
            // The button stays inactive while its children and counter are added. A component on
            // an inactive object does not wake until the object is activated, so the counter wakes
            // at 1046 with its members already set.
            home.gameObject.SetActive(false);
            home.ActiveGameObject = Ui("Selected", home.transform);
            home.InactiveGameObject = Ui("NotSelected", home.transform);
            var counter = home.gameObject.AddComponent<RecentlyAddedProductsCounter>();
            counter.dataManager = dataManager;
            counter.counterGO = Picture("RecentlyAdded", home.transform);
            counter.counterText = Label("Count", counter.counterGO.transform, "");
            home.gameObject.SetActive(true);
        }

        /// <summary>The screen's back arrow, which also answers the device's back key.</summary>
        private Button BackButton(GameObject screen, UnityAction onClick)
        {
            // The screen must already have a BackButtonFunctionality, as every NewScreen screen
            // does; otherwise GetComponent returns null and the assignment throws.
            var button = Btn("BackButton", screen.transform, "Back", onClick);
            screen.GetComponent<BackButtonFunctionality>().backButtonOverride = button;
            return button;
        }

        private Shelf ShelfPrefab()
        {
            return Host.BuildAsset(() =>
            {
                // A 1080x500 horizontal shelf whose products sit side by side in an inner
                // horizontal layout.
                var shelf = Sized(Ui("Shelf", null, typeof(HorizontalLayoutGroup)).AddComponent<Shelf>(), 1080, 500);
                shelf.productsHolder = (RectTransform)Ui("Products", shelf.transform, typeof(HorizontalLayoutGroup)).transform;
                return shelf;
            });
        }

        /// <summary>A product tile: picture, name, number, favourite toggle, panels, and the progress children Home looks up by name.</summary>
        private CategoryButton CategoryButtonPrefab(bool movable)
        {
            // Movable tiles get an ElementMover and anchors at the left edge's vertical middle, so
            // the gallery can place them itself. Other tiles get gestures and a fixed 400x480 size
            // for shelves.
            return Host.BuildAsset(() =>
            {
                var go = Ui("CategoryButton", null, typeof(Image), typeof(Button), typeof(CanvasGroup), typeof(SoundPlayer));
                // A shelf places its tiles side by side; the favourites gallery places its own from its left edge.
                if (movable)
                {
                    var rect = (RectTransform)go.AddComponent<ElementMover>().transform;
                    rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
                }
                else
                {
                    Sized(go.AddComponent<UIGestures>(), 400, 480);
                }
                var button = go.AddComponent<CategoryButton>();
                button.image = Ui("Image", go.transform, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>();
                button.productNameTextfield = Label("ProductName", go.transform, "");
                button.productNumberTextfield = Label("ProductNumber", go.transform, "");
                button.DbixIndicator = Picture("DbixIndicator", go.transform);
                button.DbixIndicator.SetActive(false);
                var favourite = Ui("FavouriteToggle", go.transform, typeof(Image), typeof(Button)).AddComponent<FavouriteToggle>();
                favourite.Active = Ui("Favourite", favourite.transform, typeof(Image)).GetComponent<Image>();
                favourite.InActive = Ui("NotFavourite", favourite.transform, typeof(Image)).GetComponent<Image>();
                favourite.Active.sprite = favourite.InActive.sprite = blank;
                // The toggle's event is created here, since it starts unset, and it forwards to
                // the tile's ToggleFavourite.
                favourite.onToggle = new FavouriteToggleEvent();
                favourite.onToggle.AddListener(button.ToggleFavourite);
                button.favouriteToggle = favourite;
                button.removePanel = Ui("RemovePanel", go.transform, typeof(Image), typeof(CanvasGroup));
                Btn("RemoveSetButton", button.removePanel.transform, "Remove", button.OnRemoveSetButtonPressed);
                Btn("CloseRemovePanelButton", button.removePanel.transform, "Keep", button.OnCloseRemovePanelButtonPressed);
                // The remove panel, the not-available panel, the progress bar and the checkmark
                // all start hidden.
                button.removePanel.SetActive(false);
                button.loadingPanel = LoadingPanel(go.transform);
                button.productNotAvailablePanel = Ui("ProductNotAvailable", go.transform, typeof(Image));
                button.productNotAvailableText = Label("Text", button.productNotAvailablePanel.transform, "");
                button.productNotAvailablePanel.SetActive(false);
                // Only created and hidden here. The tile keeps no member for them, so they are
                // reached by their names.
                ProgressBar(go.transform).SetActive(false);
                Picture("BuildingCompleteCheckmark", go.transform).SetActive(false);
                return button;
            });
        }

        /// <summary>A set's building progress: a bar whose Progress image fills as far as the set is built.</summary>
        private GameObject ProgressBar(Transform parent)
        {
            var bar = Picture("ProgressBar", parent);
            var fill = Picture("Progress", bar.transform).GetComponent<Image>();
            // A filled image shows its fillAmount as the built share. The App's screen description
            // reads such images back as a percentage, for example fillAmount 0.25 prints as 25%.
            fill.type = Image.Type.Filled;
            return bar;
        }

        /// <summary>An image whose art is a blank placeholder.</summary>
        private GameObject Picture(string name, Transform parent)
        {
            // The Image gets the shared blank sprite. The App's screen description lists only
            // images that have a sprite, so Pictures appear in it with their size.
            var go = Ui(name, parent, typeof(Image));
            go.GetComponent<Image>().sprite = blank;
            return go;
        }

        /// <summary>A swipeable image gallery with previous/next buttons and navigation points.</summary>
        private ProductImageGallery Gallery(Transform parent)
        {
            // Main and next images each sit in a holder with its own loading panel. The previous
            // and next buttons run the gallery's handlers, and navigation points are 40x40
            // prefabs.
            var go = Ui("ImageGallery", parent, typeof(UIGestures));
            var gallery = go.AddComponent<ProductImageGallery>();
            gallery.mainImageHolder = (RectTransform)Ui("MainImageHolder", go.transform).transform;
            gallery.mainImage = Ui("MainImage", gallery.mainImageHolder, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>();
            gallery.mainLoadingPanel = LoadingPanel(gallery.mainImageHolder);
            gallery.nextImageHolder = (RectTransform)Ui("NextImageHolder", go.transform).transform;
            gallery.nextImage = Ui("NextImage", gallery.nextImageHolder, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>();
            gallery.nextLoadingPanel = LoadingPanel(gallery.nextImageHolder);
            gallery.previousImageButton = Btn("PreviousImageButton", go.transform, "<", gallery.OnPreviousImageButtonPressed);
            gallery.nextImageButton = Btn("NextImageButton", go.transform, ">", gallery.OnNextImageButtonPressed);
            gallery.UseNavigationPoints = true;
            gallery.navigationPointsHolder = Ui("NavigationPoints", go.transform, typeof(HorizontalLayoutGroup)).transform;
            gallery.navigationPointPrefab = Host.BuildAsset(() => Sized(Ui("NavigationPoint", null, typeof(Image), typeof(ImageGaleryNavigationPoint)), 40, 40));
            return gallery;
        }

        /// <summary>
        /// The camera screen uses the shared decoder and scanner object. Its crosshair starts
        /// white, turns green or red, and resets after 1 second at rate 0.1.
        /// </summary>
        private void BuildCamera(AppScreen screen, DataManager dataManager, NoInternetPopUp noInternet, QRCodeDecodeController decoder,
            DeviceCameraController camera, GameObject scanner)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<CameraScreenController>();
            controller.qrController = decoder;
            Dbix.Wiring.Set(controller, ("deviceCameraController", camera));
            controller.crosshair = Ui("Crosshair", go.transform, typeof(Image)).AddComponent<CameraCrosshair>();
            controller.crosshair.image = controller.crosshair.GetComponent<Image>();
            controller.crosshair.image.sprite = blank;
            controller.crosshair.DefaultColor = Color.white;
            controller.crosshair.ValidColor = Color.green;
            controller.crosshair.InvalidColor = Color.red;
            controller.crosshair.colorResetDelay = 1f;
            controller.crosshair.colorResetRate = 0.1f;
            controller.dataManager = dataManager;
            controller.stateManager = stateManager;
            controller.loadingPanel = LoadingPanel(go.transform);
            Dbix.Wiring.Set(controller, ("noInternetPopUp", noInternet));
            controller.qrCameraScanner = scanner;
            Label("Hint", go.transform, "Point the camera at the code on your box");
        }

        private LoadingPanel LoadingPanel(Transform parent)
        {
            // Every loading panel is a full-size image with a CanvasGroup and an indicator child.
            // Both indicator sprites are blank, and the panel starts hidden.
            var go = Ui("LoadingPanel", parent, typeof(Image), typeof(CanvasGroup));
            var indicator = Ui("Indicator", go.transform, typeof(Image));
            var panel = go.AddComponent<LoadingPanel>();
            panel.loadingIndicator = (RectTransform)indicator.transform;
            panel.loadingIndicatorSmall = panel.loadingIndicatorBig = blank;
            go.SetActive(false);
            return panel;
        }

        /// <summary>One state per app state with its ScreenStateSMB, entered by its GoToX trigger from any state.</summary>
        private static RuntimeAnimatorController ScreenStates()
        {
            // "Start" is added first, with no behaviour and no trigger, so the machine begins
            // there. Each StateNames entry then adds a state, a "GoTo" trigger and a transition
            // from any state. For example, PDF_VIEWER gives the state "PDFViewer" and the trigger
            // "GoToPDFViewer".
            var controller = new RuntimeAnimatorController("Screens");
            controller.AddParameter("PreviousState", AnimatorControllerParameterType.Int);
            controller.AddState("Start");
            foreach (var state in StateNames)
            {
                // Each state's ScreenStateSMB carries its State, which ties the animator state
                // back to the app's enum.
                var behaviour = ScriptableObject.CreateInstance<ScreenStateSMB>();
                behaviour.state = state.Key;
                controller.AddState(state.Value, behaviour);
                controller.AddParameter("GoTo" + state.Value, AnimatorControllerParameterType.Trigger);
                controller.AddTransition(null, state.Value, "GoTo" + state.Value);
            }
            return controller;
        }

        /// <summary>A screen's show and hide animations, whose events call Screen.OnAnimateIn and OnAnimateOut.</summary>
        private static RuntimeAnimatorController ScreenAnimation()
        {
            // "Hidden" is added first and is where each screen's animator starts. The AnimateIn
            // and AnimateOut triggers reach "In" and "Out" from any state.
            var controller = new RuntimeAnimatorController("ScreenAnimation");
            controller.AddParameter("AnimateIn", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("AnimateOut", AnimatorControllerParameterType.Trigger);
            controller.AddState("Hidden");
            // Each of these states has length 0.1 and an event at time 1 that calls the screen's
            // OnAnimateIn or OnAnimateOut.
            controller.AddState("In").AddEvent(1f, "OnAnimateIn").length = 0.1f;
            controller.AddState("Out").AddEvent(1f, "OnAnimateOut").length = 0.1f;
            controller.AddTransition(null, "In", "AnimateIn");
            controller.AddTransition(null, "Out", "AnimateOut");
            return controller;
        }

        private static Transform Canvas(string name, int order)
        {
            // A root object carrying a Canvas, a scaler and a raycaster. Only the sorting order is
            // set; both scenes pass 0.
            var go = Ui(name, null, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            go.GetComponent<Canvas>().sortingOrder = order;
            return go.transform;
        }

        /// <summary>A UI object filling its parent.</summary>
        private static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            // The RectTransform is given at creation so the cast on the next line holds. A null
            // parent leaves the object at the root.
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            // False keeps the local values, so the anchors set next fill the new parent exactly.
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            // With anchors spanning 0 to 1 and a zero sizeDelta, the rect matches its parent's
            // size.
            rect.sizeDelta = Vector2.zero;
            foreach (var type in components)
                go.AddComponent(type);
            return go;
        }

        /// <summary>A UI object of a fixed size, as a layout group's items are.</summary>
        private static T Sized<T>(T item, float width, float height) where T : Component
        {
            var rect = (RectTransform)item.transform;
            // Anchors at the parent's centre make sizeDelta the absolute size; for example, 1080
            // and 100 give a 1080x100 rect.
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width, height);
            return item;
        }

        /// <summary>
        /// Goes through the GameObject's transform, since the generic overload needs a Component.
        /// </summary>
        private static GameObject Sized(GameObject item, float width, float height) => Sized(item.transform, width, height).gameObject;

        private static TextMeshProUGUI Label(string name, Transform parent, string text)
        {
            // A full-size TextMeshProUGUI child. The text may be null or empty, as several callers
            // pass.
            var label = Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static Button Btn(string name, Transform parent, string label, UnityAction onClick)
        {
            var button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            // The child label does not take raycasts, so taps land on the button's own image. The
            // label may hold a null text.
            Label("Label", button.transform, label).raycastTarget = false;
            // A null action leaves the button with no listener, for callers that bind one later.
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>A bar of the given width, 20 high, at the left of its parent.</summary>
        private RectTransform Bar(string name, Transform parent, float width)
        {
            var bar = (RectTransform)Picture(name, parent).transform;
            // Anchors and pivot at the left middle keep the bar's left edge fixed as its width
            // changes. Progress starts at width 0 inside the 800-pixel FullBar.
            bar.anchorMin = bar.anchorMax = bar.pivot = new Vector2(0f, 0.5f);
            bar.sizeDelta = new Vector2(width, 20);
            return bar;
        }
    }
}
