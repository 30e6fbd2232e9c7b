using System.Collections.Generic;
using LEGO.AVPROBRIDGE;
using LEGO.DBIX;
using LEGO.DBIX.PayAttention;
using LEGO.DBIX.UI;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Player.Dbix
{
    /// <summary>
    /// The player's extras as its scenes and prefabs hold them: the video players on the AVPro plug-in that the
    /// settings name, the settings menu of the step panel, the survey panel with its parental gate and the survey
    /// card's fade on the choose-path screen, and the difficult-step widget with its prefabs.
    /// </summary>
    internal static class Extras
    {
        /// <summary>Turns the survey and the difficult-step widget on and hands the settings their video players.</summary>
        public static void Configure(DBIXAppSettings settings)
        {
            settings.EnableNPS = true;
            settings.PayAttentionEnabled = true;
            settings.stepsPanelAVProPrefab = Host.BuildAsset(BuildStepsVideo);
            settings.chooseYourPathAVProPrefab = Host.BuildAsset(BuildPathVideo);
            settings.NPSPanelAVProPrefab = Host.BuildAsset(BuildNpsVideo);
        }

        /// <summary>
        /// The step panel's video: a window over the steps whose close and mute buttons take the places of the
        /// panel's exit and settings buttons while it plays.
        /// </summary>
        private static GameObject BuildStepsVideo()
        {
            var player = new Wiring().Add<VideoPlayerAVProSteps>(new GameObject("StepsVideoPlayer", typeof(RectTransform)));
            VideoWindow(player);
            foreach (string button in new[] { "closeButton", "muteButton" })
            {
                DbixScenes.Link(Parts.Child(button, player.transform, typeof(Image), typeof(Button)), button + "Link");
            }
            return player.gameObject;
        }

        /// <summary>The choose-path screen's video of a path, played from the path card, with its close and mute buttons.</summary>
        private static GameObject BuildPathVideo()
        {
            var player = new Wiring().Add<VideoPlayerAVProBRITERO>(new GameObject("PathVideoPlayer", typeof(RectTransform)));
            VideoWindow(player);
            Wiring.Get<GameObject>(player, "closeButton").AddComponent<Button>().onClick.AddListener(player.OnVideoCloseEvent);
            Wiring.Get<GameObject>(player, "muteButton").AddComponent<Button>().onClick.AddListener(player.OnVideoMuteEvent);
            Wiring.Get<GameObject>(player, "muteButton").AddComponent<Image>();
            Wiring.Get<GameObject>(player, "muteButton").SetActive(false);
            Wiring.Get<GameObject>(player, "closeButton").SetActive(false);
            return player.gameObject;
        }

        /// <summary>The survey's video, shown in the survey panel's video area.</summary>
        private static GameObject BuildNpsVideo()
        {
            var player = new Wiring().Add<VideoPlayerAVProNPS>(new GameObject("NpsVideoPlayer", typeof(RectTransform)));
            VideoScreen(player);
            Wiring.Get<GameObject>(player, "muteButton").AddComponent<Image>();
            return player.gameObject;
        }

        /// <summary>A video window's parts: its screen, rounded border, cover, buttons' images and progress bar, hidden until a video loads.</summary>
        private static void VideoWindow(Component player)
        {
            VideoScreen(player);
            Wiring.Get<GameObject>(player, "videoBorder").AddComponent<Image>().gameObject.AddComponent<ImageWithRoundedCorners>();
            Wiring.Get<GameObject>(player, "loadingContainer").AddComponent<Image>().gameObject.AddComponent<AspectRatioFitter>();
            Wiring.Get<GameObject>(player, "fullscreenButton").AddComponent<Image>();
            Wiring.Get<GameObject>(player, "videoProgressBar").AddComponent<Slider>();
            Wiring.Get<GameObject>(player, "videoContainer").SetActive(false);
            VideoControls(player);
        }

        /// <summary>A video's progress bar and full-screen button sit in its control container, shown while a video plays.</summary>
        public static void VideoControls(Component player)
        {
            Transform controls = Wiring.Get<GameObject>(player, "videoControlContainer").transform;
            Wiring.Get<GameObject>(player, "videoProgressBar").transform.SetParent(controls, false);
            Wiring.Get<GameObject>(player, "fullscreenButton").transform.SetParent(controls, false);
            controls.gameObject.SetActive(false);
        }

        /// <summary>The surface the player's video is drawn on, kept at the video's aspect.</summary>
        private static void VideoScreen(Component player)
        {
            var screen = Wiring.Get<GameObject>(player, "videoScreen");
            screen.AddComponent<DisplayUGUI>().CurrentMediaPlayer = Wiring.Get<MediaPlayer>(player, "playerAVPro");
            screen.AddComponent<AspectRatioFitter>();
            screen.AddComponent<ImageWithRoundedCorners>();
        }

        /// <summary>The player's sounds play through one mixer, which its snapshots leave heard ("normal") or silent ("silence").</summary>
        public static void WireAudio(DBIXAudioManager audioManager)
        {
            var mixer = new AudioMixer { name = "DBIXMixer" };
            var master = new AudioMixerGroup(mixer) { name = "Master" };
            Wiring.Set(Wiring.Get<DBIXAudioData>(audioManager, "_dbixAudioData"),
                ("normal", new AudioMixerSnapshot(mixer, false) { name = "normal" }), ("silence", new AudioMixerSnapshot(mixer, true) { name = "silence" }));
            foreach (AudioSource source in audioManager.GetComponentsInChildren<AudioSource>(true))
            {
                source.outputAudioMixerGroup = master;
            }
        }

        /// <summary>
        /// The step panel's settings: the more-settings button also toggles the settings menu open and shut, whose
        /// slide shows its ghost-view, sound and parts-panel buttons only while it is open; holding the settings
        /// button opens the info panel (its own canvas group, so it takes touches while the panel is locked), and
        /// the exit and more-settings buttons are the places the step video's buttons take.
        /// </summary>
        public static void WireSettings(StepPanelUI panel)
        {
            var menu = new Wiring().Add<Settings>("SettingsMenu", panel.transform);
            Animator animator = Wiring.Get<Animator>(menu, "animator");
            var buttons = Parts.Child("Buttons", animator.transform);
            Wiring.Get<ToggleButton>(panel, "ghostViewButton").transform.SetParent(buttons.transform, false);
            Wiring.Get<ToggleButton>(panel, "soundButton").transform.SetParent(buttons.transform, false);
            var partsPanel = Parts.Child("PartsPanelSetting", buttons.transform);
            Wiring.Get<ToggleButton>(panel, "alwaysShowEOPButton").transform.SetParent(partsPanel.transform, false);
            var slide = new RuntimeAnimatorController("SettingsMenu");
            slide.AddParameter("ShowSettings", AnimatorControllerParameterType.Trigger);
            slide.AddParameter("HideSettings", AnimatorControllerParameterType.Trigger);
            slide.AddState("Hidden").AddActive("Buttons", false);
            slide.AddState("Shown").AddActive("Buttons", true);
            slide.AddTransition(null, "Shown", "ShowSettings");
            slide.AddTransition(null, "Hidden", "HideSettings");
            animator.runtimeAnimatorController = slide;

            GameObject more = Wiring.Get<Button>(panel, "moreSettingsButton").gameObject;
            more.AddComponent<Toggle>().onValueChanged.AddListener(menu.ShowSettingsMenu);
            Wiring.Get<HoldButton>(panel, "settingsButton").gameObject.AddComponent<Image>();
            Wiring.Get<GameObject>(panel, "infoPanel").AddComponent<CanvasGroup>().ignoreParentGroups = true;
            DbixScenes.Link(more, "stepPaneSettingsButtonLink");
            DbixScenes.Link(Wiring.Get<Button>(panel, "exitBiButton").gameObject, "stepPanelExitButtonLink");
        }

        /// <summary>
        /// The step variants' panel: the small button showing the other variant and the button opening the swap panel,
        /// which holds both variants' pictures, the swap button and its close button.
        /// </summary>
        public static void WireVariants(StepPanelUI panel)
        {
            var variants = Wiring.Get<ChooseCustomize>(panel, "customization");
            Transform buttons = Wiring.Get<GameObject>(variants, "buttonPanel").transform;
            Transform swap = Wiring.Get<GameObject>(variants, "swapPanel").transform;
            Wiring.Get<Button>(variants, "showSwapButton").transform.SetParent(buttons, false);
            Wiring.Get<Button>(variants, "smallDoSwapButton").transform.SetParent(buttons, false);
            Wiring.Get<RawImage>(variants, "imageButton").transform.SetParent(Wiring.Get<Button>(variants, "smallDoSwapButton").transform, false);
            foreach (string part in new[] { "image1", "image2", "doSwapButton", "closeButton" })
            {
                Wiring.Get<Component>(variants, part).transform.SetParent(swap, false);
            }
        }

        /// <summary>The alignment backdrop sits in front of the step camera's far plane, hidden until a step validates alignment.</summary>
        public static void WireAlignmentBackground(StepCamera stepCamera)
        {
            AlignmentBackground background = stepCamera.alignmentBackground;
            UnityEngine.Object.DestroyImmediate(Wiring.Get<Camera>(background, "stepCamera").gameObject);
            Wiring.Set(background, ("stepCamera", stepCamera.GetComponent<Camera>()));
            background.gameObject.SetActive(false);
        }

        /// <summary>
        /// The right-versus-wrong panel fades in once the bricks have faded out ("visible"); the end of its fade
        /// unlocks the previous and next buttons.
        /// </summary>
        public static void WireRightVsWrong(StepPanelUI panel)
        {
            var rightVsWrong = Wiring.Get<RightVsWrong>(panel, "rightVsWrong");
            var fade = new RuntimeAnimatorController("RightVsWrong");
            fade.AddParameter("visible", AnimatorControllerParameterType.Bool);
            fade.AddState("Hidden");
            fade.AddState("Shown").AddEvent(1f, "PanelFadeAnimationDone").length = 0.5f;
            fade.AddTransition("Hidden", "Shown", "visible");
            fade.AddTransition("Shown", "Hidden", "!visible");
            var animator = rightVsWrong.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = fade;
            Wiring.Set(rightVsWrong, ("animator", animator));
            rightVsWrong.gameObject.SetActive(false);
        }

        /// <summary>
        /// The survey panel of the choose-path screen: the video area, the "get a parent" page and the parents' page,
        /// which is the parental gate itself; hidden until a survey card is tapped.
        /// </summary>
        public static void WireSurvey(ChoosePathUI choosePath)
        {
            var survey = Wiring.Get<NpsController>(choosePath, "npsController");
            var gate = Wiring.Get<ParentalGate>(survey, "parentalGate");
            UnityEngine.Object.DestroyImmediate(Wiring.Get<RectTransform>(survey, "forParentsPanel").gameObject);
            Wiring.Set(survey, ("forParentsPanel", gate.GetComponent<RectTransform>()));
            Wiring.Get<TMP_InputField>(gate, "inputField").name = "AnswerField";

            var videoArea = Parts.Child("VideoArea", survey.transform);
            Wiring.Get<RectTransform>(survey, "videoPanel").SetParent(videoArea.transform, false);
            survey.gameObject.SetActive(false);
        }

        /// <summary>
        /// The cards' video button is saved hidden (a card with a video shows it), the screen's back button is the one
        /// a path's video hides, and a done survey card fades out and then tells the card so.
        /// </summary>
        public static void WireCards(ChoosePathUI choosePath)
        {
            DbixScenes.Link(Wiring.Get<Button>(choosePath, "backButton").gameObject, "pathUIBackButtonLink");
            foreach (string card in new[] { "pathElementPrefab", "modularElementPrefab", "npsElementPrefab" })
            {
                Wiring.Get<Button>(Wiring.Get<PathElement>(choosePath, card), "playVideoButton").gameObject.SetActive(false);
            }

            var fade = new RuntimeAnimatorController("NpsCard");
            fade.AddParameter("FadeNps", AnimatorControllerParameterType.Trigger);
            fade.AddState("Shown");
            fade.AddState("Fade").AddEvent(1f, "NpsFadeFinished");
            fade.AddTransition(null, "Fade", "FadeNps");
            Wiring.Get<NpsElement>(choosePath, "npsElementPrefab").GetComponent<Animator>().runtimeAnimatorController = fade;
        }

        /// <summary>
        /// The difficult-step widget on its own canvas, with one button, window and focus-circle prefab, and the
        /// canvas of the step camera's UI camera that the widget's snapshot draws.
        /// </summary>
        public static void BuildWidget(Wiring wiring, DbixRenderingCamera renderingCamera)
        {
            var canvas = wiring.Add<Canvas>("PayAttentionCanvas", null);
            wiring.Add<CanvasGroupSOSetter>(canvas.gameObject, ("canvasGroupSO", Wiring.Asset<CanvasGroupSO>("stepsCanvasSO")))
                .gameObject.AddComponent<CanvasGroup>();
            var widget = wiring.Add<PayAttentionWidgetController>("PayAttentionWidget", canvas.transform, ("canvas", canvas));
            Wiring.Get<GameObject>(widget, "rootObject").AddComponent<CanvasGroup>();
            DbixScenes.Link(widget.gameObject, "payAttentionControllerLink");

            var prefabs = Wiring.Asset<PayAttentionSO>();
            prefabs.buttonPrefabs = new List<GameObject> { Host.BuildAsset(() => Parts.Child("ImportantPartButton", null, typeof(Toggle), typeof(Image), typeof(CanvasGroup))) };
            prefabs.windowPrefabs = new List<GameObject>
            {
                Host.BuildAsset(() =>
                {
                    GameObject window = Parts.Child("WidgetWindow", null, typeof(CanvasGroup));
                    Parts.Child("Snapshot", window.transform, typeof(RawImage));
                    return window;
                })
            };
            prefabs.focusAreaPrefabs = new List<GameObject>
            {
                Host.BuildAsset(() =>
                {
                    GameObject circle = Parts.Child("FocusCircle", null, typeof(PayAttentionUIWorldPosition));
                    Parts.Child("HighlightImage", circle.transform, typeof(Image));
                    return circle;
                })
            };

            wiring.Add<Canvas>("UICanvas", renderingCamera.UICamera.transform);
        }
    }
}
