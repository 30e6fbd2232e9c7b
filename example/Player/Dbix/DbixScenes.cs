using System;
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
            Host.RegisterScene(Scenes.SCENE_DBIX_MAIN, BuildMain);
            Host.RegisterScene(Scenes.SCENE_DBIX_BRITERO, BuildChoosePath);

            var settings = ScriptableObject.CreateInstance<DBIXAppSettings>();
            settings.name = "DBIXAppSettings";
            settings.AppName = "Player";
            settings.LoadScenesAdditively = true;
            settings.DisableBags = true;
            settings.DbixApplicationPrefab = Host.BuildAsset(BuildApplication);
            return settings;
        }

        /// <summary>The brick colours of the sets served (white, tan, red) and a base material for each surface shader.</summary>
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
            var root = new GameObject("DbixApplication");
            var canvas = wiring.Add<Canvas>("LoadingCanvas", root.transform);
            var loadingScreen = wiring.Add<LoadingScreen>("LoadingScreen", canvas.transform);
            wiring.Add<DbixApplication>(root, ("audioManagerPrefab", audioManager), ("loadingScreen", loadingScreen));

            // The loading panel's slide-in clip ends with an event telling the screen the path image is in place.
            var slideIn = new RuntimeAnimatorController("LoadingPanel");
            slideIn.AddParameter("SlideInLoading", AnimatorControllerParameterType.Trigger);
            slideIn.AddState("Idle");
            slideIn.AddState("SlideIn").AddEvent(1f, "PreloadingDone");
            slideIn.AddTransition(null, "SlideIn", "SlideInLoading");
            var panel = wiring.Add<LoadingScreenPanel>("LoadingPanel", loadingScreen.transform, ("loadingScreen", loadingScreen));
            panel.gameObject.AddComponent<Animator>().runtimeAnimatorController = slideIn;
            Wiring.Set(loadingScreen, ("loadingAnimators", new[] { panel.GetComponent<Animator>() }));
            return root;
        }

        /// <summary>The error pop-ups: one PopupData a type, found by the linker under Resources PopupData/.</summary>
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
                data.ConfirmTerm = "OK";
                data.Title = PopupTitles[(int)type];
                data.Description = PopupDescriptions[(int)type];
                Host.RegisterResource("PopupData/" + type, data);
                links.Add(new PopupLinker.PopupLink { type = type, path = type.ToString() });
            }
            Wiring.Asset<PopupLinker>().popups = links;

            var canvas = wiring.Add<Canvas>("PopupManager", null);
            wiring.Add<PopupManager>(canvas.gameObject, ("canvas", canvas.GetComponent<RectTransform>()));
            return canvas.gameObject;
        }

        private static readonly string[] PopupTitles =
        {
            "No internet connection", "Could not load this build", "No internet connection",
            "Could not load these instructions", "Update the app", "Debug"
        };

        private static readonly string[] PopupDescriptions =
        {
            "Connect to the internet to load the bricks of this build.",
            "The bricks of this build could not be loaded.",
            "Connect to the internet to load the building instructions.",
            "The building instructions for this set could not be loaded.",
            "These instructions need a newer version of the app.",
            ""
        };

        /// <summary>DBIXMain: the step camera, the player's UI (DbixUI and its step panel) and the input and rendering singletons.</summary>
        private static void BuildMain()
        {
            var wiring = new Wiring();
            var camera = new GameObject("StepCamera", typeof(Camera));
            wiring.Add<StepCamera>(camera);
            wiring.Add<InputManager>("InputManager", null);
            wiring.Add<OnDemandRenderingController>("OnDemandRenderingController", null);
            wiring.Add<ElementListController>("ElementList", null).gameObject.AddComponent<GameObjectLinkSetter>();
            Wiring.Set(UnityEngine.Object.FindObjectOfType<GameObjectLinkSetter>(), ("gameObjectLink", Wiring.Asset<GameObjectLink>("elementListLink")));

            var canvas = wiring.Add<Canvas>("DbixCanvas", null);
            wiring.Add<CanvasGroupSOSetter>("RestrictedArea", canvas.transform, ("canvasGroupSO", Wiring.Asset<CanvasGroupSO>("restrictedAreaCanvas")))
                .gameObject.AddComponent<CanvasGroup>();
            var stepPanel = Host.BuildAsset(() => new Wiring().Add<StepPanelUI>("StepPanelUI", null).gameObject);
            wiring.Add<DbixUI>("DbixUI", canvas.transform, ("stepPanelUiPrefab", stepPanel));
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
            foreach (TrashcanController trashcan in choosePath.GetComponentsInChildren<TrashcanController>(true))
            {
                trashcan.gameObject.AddComponent<Image>();
            }
        }

        /// <summary>A card prefab of the choose-path screen; saved inactive, the screen shows each card once it is set up.</summary>
        private static T Element<T>() where T : Component
        {
            return Host.BuildAsset(() =>
            {
                var element = new Wiring().Add<T>(typeof(T).Name, null);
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
