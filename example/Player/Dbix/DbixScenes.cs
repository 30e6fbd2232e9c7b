using System;
using System.Collections.Generic;
using LEGO.DBIX.UI.EOP;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Dbix
{
    /// <summary>
    /// The building-instruction player's scenes ("DBIXMain", "DBIX_BRITERO") and the prefabs it loads,
    /// built in code. The app calls <see cref="Register"/> once at start and hands the settings it returns
    /// to its DBIXIntegrationManager.
    /// </summary>
    public static class DbixScenes
    {
        /// <summary>Registers the scenes and the resource prefabs, and returns the app's player settings.</summary>
        public static DBIXAppSettings Register()
        {
            Wiring.ResetAssets();
            Host.RegisterResource(PopupManager.PrefabName, Host.BuildAsset(BuildPopupManager));
            RegisterMaterials();
            Editing.RegisterPrefabs();
            Host.RegisterScene(Scenes.SCENE_DBIX_MAIN, BuildMain);
            Host.RegisterScene(Scenes.SCENE_DBIX_BRITERO, BuildChoosePath);

            var settings = ScriptableObject.CreateInstance<DBIXAppSettings>();
            settings.name = "DBIXAppSettings";
            settings.AppName = "Player";
            settings.LoadScenesAdditively = true;
            settings.DbixApplicationPrefab = Host.BuildAsset(BuildApplication);
            Extras.Configure(settings);
            Parts.Configure(settings);
            return settings;
        }

        /// <summary>The brick colours of the sets served (white, tan, red), a base material for each surface shader and one for stickers.</summary>
        private static void RegisterMaterials()
        {
            var colours = new[] { ("1", Color.white), ("5", new Color(0.87f, 0.78f, 0.61f)), ("21", Color.red) };
            foreach (var (id, colour) in colours)
            {
                Host.RegisterResource("LEGOMaterials/" + id, new Material(Shader.Find("Standard")) { name = id, color = colour });
            }
            foreach (string shader in Enum.GetNames(typeof(LEGO.DBILib.SurfaceDescription.Shader)))
            {
                Host.RegisterResource("PhysicalMaterials/" + shader, new Material(Shader.Find("Standard")) { name = shader });
                Host.RegisterResource("PhysicalMaterials/Standard/" + shader + "Std", new Material(Shader.Find("Standard")) { name = shader + "Std" });
            }
            Host.RegisterResource(LEGO.ModelSDK.Model.MaterialFactory.SPEC_MATS + "Decoration", new Material(Shader.Find("Standard")) { name = "Decoration" });
        }

        /// <summary>The player's root object: the application, its loading screen and the assets it shares with the scenes.</summary>
        private static GameObject BuildApplication()
        {
            var wiring = new Wiring();
            var franchise = ScriptableObject.CreateInstance<Franchise>();
            franchise.name = franchise.franchiseName = "default";
            franchise.backgroundTextureName = "gfx_background_default";
            franchise.loadingBarEmptyColor = Color.gray;
            franchise.loadingBarFullColor = Color.white;
            franchise.loadingBackgroundColor = Color.white;
            Wiring.Set(Wiring.Asset<FranchiseData>(), ("franchises", new System.Collections.Generic.List<Franchise> { franchise }));

            var audioManager = new Wiring().Add<DBIXAudioManager>("DBIXAudioManager", null);
            Extras.WireAudio(audioManager);
            var root = new GameObject("DbixApplication");
            var canvas = wiring.Add<Canvas>("LoadingCanvas", root.transform);
            var loadingScreen = wiring.Add<LoadingScreen>("LoadingScreen", canvas.transform);
            wiring.Add<DbixApplication>(root, ("audioManagerPrefab", audioManager), ("loadingScreen", loadingScreen));

            // The loading panel's slide-in clip ends with an event telling the screen the path image is in place; the
            // screen then plays the kick-out, or ends the wait for it, as it fades out.
            var slideIn = new RuntimeAnimatorController("LoadingPanel");
            slideIn.AddParameter("SlideInLoading", AnimatorControllerParameterType.Trigger);
            slideIn.AddParameter("Kickout", AnimatorControllerParameterType.Trigger);
            slideIn.AddParameter("EndLoadingIdle", AnimatorControllerParameterType.Trigger);
            slideIn.AddState("Idle");
            slideIn.AddState("SlideIn").AddEvent(1f, "PreloadingDone");
            slideIn.AddState("Kickout");
            slideIn.AddState("EndLoadingIdle");
            slideIn.AddTransition(null, "SlideIn", "SlideInLoading");
            slideIn.AddTransition(null, "Kickout", "Kickout");
            slideIn.AddTransition(null, "EndLoadingIdle", "EndLoadingIdle");
            var panel = wiring.Add<LoadingScreenPanel>("LoadingPanel", loadingScreen.transform, ("loadingScreen", loadingScreen));
            panel.gameObject.AddComponent<Animator>().runtimeAnimatorController = slideIn;
            Wiring.Set(loadingScreen, ("loadingAnimators", new[] { panel.GetComponent<Animator>() }));
            return root;
        }

        /// <summary>The error pop-ups: one PopupData a type, found by the linker under Resources PopupData/; their texts are I2 terms.</summary>
        private static GameObject BuildPopupManager()
        {
            var wiring = new Wiring();
            var popup = wiring.Add<Popup>("Popup", null);
            popup.gameObject.AddComponent<CanvasGroup>();
            var links = new System.Collections.Generic.List<PopupLinker.PopupLink>();
            foreach (PopupManager.ErrorPopup type in Enum.GetValues(typeof(PopupManager.ErrorPopup)))
            {
                var data = ScriptableObject.CreateInstance<PopupData>();
                data.name = type.ToString();
                data.PopupPrefab = popup;
                data.ConfirmTerm = "Popup/OK";
                data.Title = "Popup/" + type + "/Title";
                data.Description = "Popup/" + type + "/Description";
                Host.RegisterResource("PopupData/" + type, data);
                links.Add(new PopupLinker.PopupLink { type = type, path = type.ToString() });
            }
            Wiring.Asset<PopupLinker>().popups = links;

            var canvas = wiring.Add<Canvas>("PopupManager", null);
            wiring.Add<PopupManager>(canvas.gameObject, ("canvas", canvas.GetComponent<RectTransform>()));
            return canvas.gameObject;
        }

        /// <summary>DBIXMain: the step camera, the player's UI (DbixUI, its step panel and the parts panel) and the input and rendering singletons.</summary>
        private static void BuildMain()
        {
            var wiring = new Wiring();
            var camera = new GameObject("StepCamera", typeof(Camera));
            var light = new GameObject("Light", typeof(Light));
            light.transform.SetParent(camera.transform, false);
            wiring.Add<DbixRenderingCamera>(camera, ("defaultLight", light.GetComponent<Light>()));
            wiring.Add<StepCamera>(camera, ("brickSwapper", Parts.BuildBag(wiring, camera.GetComponent<Camera>())));
            Extras.WireAlignmentBackground(camera.GetComponent<StepCamera>());
            var input = wiring.Add<InputManager>("InputManager", null);
            wiring.Add<OnDemandRenderingController>("OnDemandRenderingController", null);
            var listCamera = wiring.Add<ElementListRenderingCamera>("ElementListCamera", null);
            Link(Parts.BuildElementList(wiring, listCamera).gameObject, "elementListLink");
            Extras.BuildWidget(wiring, camera.GetComponent<DbixRenderingCamera>());

            var canvas = wiring.Add<Canvas>("DbixCanvas", null);
            wiring.Add<CanvasGroupSOSetter>("RestrictedArea", canvas.transform, ("canvasGroupSO", Wiring.Asset<CanvasGroupSO>("restrictedAreaCanvas")))
                .gameObject.AddComponent<CanvasGroup>();
            EopManager eop = BuildEop(wiring, canvas.transform);
            Steps.WireEop(eop);
            Steps.BuildConflictingElements(wiring, canvas.transform);
            Parts.BuildEopWidgets(wiring, canvas.transform, eop);
            Steps.WireInputZones(input, eop, canvas.transform);
            var stepPanel = Host.BuildAsset(BuildStepPanel);
            Steps.Stretch((RectTransform)wiring.Add<DbixUI>("DbixUI", canvas.transform, ("stepPanelUiPrefab", stepPanel), ("eopManager", eop)).transform);
        }

        /// <summary>
        /// The parts panel: its canvas (the fullscreen canvas group) holding its counters and markers, the collapse and
        /// zoom buttons with their arrow animators, and the manager's orthographic camera object, saved inactive until
        /// a path starts.
        /// </summary>
        private static EopManager BuildEop(Wiring wiring, Transform parent)
        {
            var go = new GameObject("EopManager", typeof(RectTransform), typeof(Camera));
            go.GetComponent<Camera>().orthographic = true;
            go.transform.SetParent(parent, false);
            go.SetActive(false);
            var eopCanvas = wiring.Add<CanvasGroupSOSetter>("EopCanvas", go.transform, ("canvasGroupSO", Wiring.Asset<CanvasGroupSO>("fullscreenCanvasGroup")));
            eopCanvas.gameObject.AddComponent<Canvas>();
            eopCanvas.gameObject.AddComponent<CanvasGroup>();
            var elements = Parts.Child("EopElements", eopCanvas.transform);
            Steps.Stretch((RectTransform)elements.transform);
            var zoom = EopButton(wiring, "EopZoomButton", eopCanvas.transform, 2);
            var collapse = EopButton(wiring, "EopCollapseButton", eopCanvas.transform, 1);
            wiring.Add<EopCollapseController>(collapse.gameObject, ("zoomButtonController", zoom));
            Link(collapse.gameObject, "collapseButtonCanvasGroup");

            var eop = wiring.Add<EopManager>(go, ("eopCanvas", eopCanvas.GetComponent<Canvas>()), ("eopCollapseButton", collapse), ("eopZoomButton", zoom));
            Wiring.Set(go.GetComponent<EopUIElementFactory>(), ("parent", elements.transform),
                ("counterText2DPrefab", Host.BuildAsset(() => new Wiring().Add<EopCounterText>("BrickCounter", null).gameObject)),
                ("stickerNumberPrefab", Host.BuildAsset(() => new Wiring().Add<EopStickerNumber>("StickerNumber", null).gameObject)));
            Wiring.Set(go.GetComponent<EopCreator>(), ("eopBrickPrefab", Host.BuildAsset(() => new Wiring().Add<EopBrick>("EopBrick", null))));
            Wiring.Set(go.GetComponent<EopCamera>(), ("uiCanvas", eopCanvas.GetComponent<Canvas>()),
                ("collapseButtonRectTransform", collapse.GetComponent<RectTransform>()), ("zoomButtonRectTransform", zoom.GetComponent<RectTransform>()));
            return eop;
        }

        /// <summary>
        /// A parts-panel button whose arrow images turn with the panel (one animator per arrow, whose clips turn the
        /// arrow over or back); the button and its arrows show a blank placeholder sprite, which the panel's background
        /// effect reads with the arrows' angles.
        /// </summary>
        private static EopButtonSizeController EopButton(Wiring wiring, string name, Transform parent, int arrows)
        {
            var blank = Blank(name);
            var button = wiring.Add<EopButtonSizeController>(name, parent);
            button.gameObject.AddComponent<Image>().sprite = blank;
            button.gameObject.AddComponent<CanvasGroup>();
            var turn = new RuntimeAnimatorController("EopArrow");
            turn.AddState("Idle");
            foreach (string trigger in new[] { "Rotate", "RotateBack", "RotateImmediately", "RotateBackImmediately" })
            {
                turn.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
                turn.AddState(trigger).rotation = trigger.Contains("Back") ? 0f : 180f;
                turn.AddTransition(null, trigger, trigger);
            }
            button.imageAnimators = new List<Animator>();
            for (int i = 0; i < arrows; i++)
            {
                var arrow = Parts.Child("Arrow" + i, button.transform, typeof(Image), typeof(Animator));
                arrow.GetComponent<Animator>().runtimeAnimatorController = turn;
                arrow.GetComponent<Image>().sprite = blank;
                button.imageAnimators.Add(arrow.GetComponent<Animator>());
            }
            return button;
        }

        /// <summary>
        /// The step panel prefab DbixUI instantiates; its information panel opens only on request, and the small parts
        /// panel's background fades when the panel collapses or shows full screen on its own.
        /// </summary>
        private static GameObject BuildStepPanel()
        {
            var wiring = new Wiring();
            var bagSelector = Host.BuildAsset(() =>
            {
                var bag = Host.BuildAsset(Parts.BuildBrickBag);
                return new Wiring().Add<BrickBagSelector>("BrickBagSelector", null, ("brickBagPrefab", bag)).gameObject;
            });
            var panel = wiring.Add<StepPanelUI>("StepPanelUI", null, ("brickBagSelectorPrefab", bagSelector));
            Extras.VideoControls(Wiring.Get<Component>(panel, "stepVideoPlayer"));
            Wiring.Get<GameObject>(panel, "infoPanel").SetActive(false);
            Wiring.Get<Slider>(Wiring.Get<Component>(panel, "playerUIController"), "stepsSlider").wholeNumbers = true;
            Wiring.Set(panel.animator.GetComponent<UIAnimationController>(), ("canvasGroupsLinksToFade", new List<GameObjectLink> { Wiring.Asset<GameObjectLink>("alwaysOnEOPAnimator") }));
            wiring.Add<Button>("ExitButton", Wiring.Get<GameObject>(panel, "fakeTopRightPanel").transform).gameObject.AddComponent<Image>();
            Extras.WireSettings(panel);
            Extras.WireVariants(panel);
            Extras.WireRightVsWrong(panel);
            Steps.WireStepPanel(panel);
            Parts.WireBagHint(panel);
            Editing.Build(wiring, panel);

            // The prefab's root holds the panel, which hides itself until a path is shown, and beside it the panel's
            // state machine, which starts with the scene and so hears the first path's setup.
            var root = new GameObject("StepPanel", typeof(RectTransform));
            Steps.Stretch((RectTransform)root.transform);
            panel.transform.SetParent(root.transform, false);
            panel.animator.transform.SetParent(root.transform, false);
            return root;
        }

        /// <summary>A blank placeholder sprite for art the scenes don't have.</summary>
        internal static Sprite Blank(string name)
        {
            return Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
        }

        /// <summary>Points a GameObjectLink asset at the object when it wakes, as the scene's link setters do.</summary>
        internal static void Link(GameObject go, string link)
        {
            Wiring.Set(go.AddComponent<GameObjectLinkSetter>(), ("gameObjectLink", Wiring.Asset<GameObjectLink>(link)));
        }

        /// <summary>DBIX_BRITERO: the choose-path screen with its submodel and path cards.</summary>
        private static void BuildChoosePath()
        {
            var wiring = new Wiring();
            var canvas = wiring.Add<Canvas>("ChoosePathCanvas", null);
            var choosePath = wiring.Add<ChoosePathUI>("ChoosePathUI", canvas.transform,
                ("submodelElementPrefab", Element<SubmodelElement>()),
                ("pathElementPrefab", Element<PathElement>()),
                ("modularElementPrefab", Element<ModularElement>()),
                ("npsElementPrefab", Element<NpsElement>()));
            var scrollRect = choosePath.GetComponentInChildren<ScrollRect>();
            scrollRect.content = Wiring.Get<RectTransform>(choosePath, "contentParentRect");
            scrollRect.viewport = (RectTransform)scrollRect.transform;
            Steps.Stretch((RectTransform)choosePath.transform);
            Steps.Stretch(scrollRect.viewport);
            Component deleteProgress = Wiring.Get<Component>(choosePath, "scrollViewContentsDeleteProgress");
            UnityEngine.Object.DestroyImmediate(Wiring.Get<Component>(deleteProgress, "scrollViewController").gameObject);
            Wiring.Set(deleteProgress, ("scrollViewController", Wiring.Get<ScrollViewController>(choosePath, "scrollViewController")));
            Extras.WireSurvey(choosePath);
            Extras.VideoControls(Wiring.Get<Component>(choosePath, "videoPlayer"));
            Steps.AnimateCard(Wiring.Get<PathElement>(choosePath, "pathElementPrefab"));
            Steps.WireDeleteProgress(choosePath);
            // The cards slide in under the content they are made in, which carries the scroll view's animator.
            var content = Wiring.Get<RectTransform>(choosePath, "contentParentRect").gameObject;
            var scrollView = Wiring.Get<ScrollViewController>(choosePath, "scrollViewController");
            UnityEngine.Object.DestroyImmediate(Wiring.Get<Component>(scrollView, "scrollViewContentsAnimator").gameObject);
            Wiring.Set(scrollView, ("scrollViewContentsAnimator", wiring.Add<ScrollViewContentsAnimator>(content,
                ("cg_Content", content.AddComponent<CanvasGroup>()), ("parentCanvas", canvas))));
            // The trash cans a checkmark is dragged down into: each card's below the card, the one for all paths at the
            // bottom of the screen.
            foreach (string card in new[] { "pathElementPrefab", "modularElementPrefab", "npsElementPrefab" })
            {
                AtBottom(Wiring.Get<TrashcanController>(Wiring.Get<PathElement>(choosePath, card), "trashcan"), -1f);
            }
            AtBottom(Wiring.Get<TrashcanController>(deleteProgress, "trashcanController"), 1f);
            Extras.WireCards(choosePath);
        }

        /// <summary>
        /// Centres the object that many of its own heights above the middle of its parent's bottom edge (below it when
        /// negative).
        /// </summary>
        private static void AtBottom(Component item, float heights)
        {
            var rect = (RectTransform)item.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.anchoredPosition = new Vector2(0f, rect.sizeDelta.y * heights);
        }

        /// <summary>
        /// A card prefab of the choose-path screen, which sizes itself to its picture; saved inactive, the screen shows
        /// each card once it is set up.
        /// </summary>
        private static T Element<T>() where T : BaseElement
        {
            return Host.BuildAsset(() =>
            {
                var card = new GameObject(typeof(T).Name, typeof(RectTransform));
                var element = new Wiring().Add<T>(card, ("rectTransform", card.transform));
                foreach (ProgressBar bar in element.GetComponentsInChildren<ProgressBar>(true))
                {
                    Wiring.Set(bar, ("stumpsPositions", new[] { 0f }));
                }
                element.gameObject.SetActive(false);
                return element;
            });
        }
    }
}
