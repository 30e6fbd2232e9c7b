/*
 * Builds the settings and version screens at runtime, adding controller components to each
 * screen's game object and filling their fields with children made here. BuildSettings makes three
 * panels, a toggle group of language toggles, the sound switch, one entry per policy type and the
 * version button. Every policy entry is wired to the single contents panel that PolicyContents
 * builds, and only the settings panel stays active. Labels made by Localized get their text from a
 * LocalizeAndStyle term rather than a fixed string. AudioData fills a DBIXAudioData with empty
 * named clips found by reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using LEGO.CollectAndBuild;
using LEGO.Core.Legal;
using LEGO.DBIX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AppScreen = LEGO.CollectAndBuild.ScreenManagement.Screen;

namespace Player
{
    public partial class AppScenes
    {
        /// <summary>
        /// The settings screen: the settings panel (title, language toggles in a group, the sound switch, the policy
        /// entries and the version button), the policy contents panel the entries fill, and the font policies panel.
        /// Its texts follow the language by their keys in Resources/Localization. Returns the panels' controller, whose
        /// bottom strip is set once the strip is built.
        /// </summary>
        private PoliciesController BuildSettings(AppScreen screen, Canvas canvas)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<SettingsScreenController>();
            controller.canvas = canvas;
            // Both controllers sit on the screen's own game object; the settings controller gets
            // the toggles and the sound switch, and the policies controller gets the panels.
            var policies = go.AddComponent<PoliciesController>();
            policies.PanelSettingsContainer = Ui("SettingsPanel", go.transform);
            policies.PanelPolicyContents = Ui("PolicyContentsPanel", go.transform, typeof(Image));
            policies.PanelFontsPolicies = Ui("FontPoliciesPanel", go.transform, typeof(Image));
            // Two icons, both the shared blank sprite.
            policies.PolicyIcons = new[] { blank, blank };
            var panel = policies.PanelSettingsContainer.transform;

            Localized("Title", panel, "Settings/Title");
            Localized("LanguageTitle", panel, "Settings/Language");
            controller.LanguagesToggles = new List<Toggle>();
            var group = Ui("Languages", panel, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
            // Each tuple holds the object name, the language code given to ToggleLanguage, the
            // label's fixed text and the controller's handler; English then Chinese is also the
            // order of LanguagesToggles.
            foreach (var (name, language, text, action) in new (string, string, string, UnityAction)[]
                     {
                         ("English", "en", "English", controller.TglChangeLanguageToEnglish),
                         ("Chinese", "zh_hans", "中文", controller.TglChangeLanguageToChinese)
                     })
            {
                var toggle = Ui(name, group.transform, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
                // Joining the group keeps at most one language on: switching one on switches the
                // other off.
                toggle.group = group;
                toggle.gameObject.AddComponent<ToggleLanguage>().Language = language;
                toggle.gameObject.AddComponent<SoundPlayer>().sound = SoundPlayer.Sound.CLICK;
                // onValueChanged fires both when a toggle is switched on and when it is switched
                // off; the check lets only the toggle switched on call its handler, so the one the
                // group turns off stays silent.
                toggle.onValueChanged.AddListener(on => { if (on) action(); });
                Label("Label", toggle.transform, text);
                controller.LanguagesToggles.Add(toggle);
            }

            var sound = Ui("SoundSwitch", panel, typeof(Image), typeof(Button));
            controller.soundButton = sound.AddComponent<SwitchButton>();
            controller.soundButton.Groove = sound.GetComponent<Image>();
            controller.soundButton.Handle = Ui("Handle", sound.transform, typeof(Image)).GetComponent<Image>();
            controller.soundButton.switchEvent = new SwitchEvent();
            controller.soundButton.switchEvent.AddListener(controller.OnSoundSwitch);
            // The Button's onClick calls SwitchButton.Toggle, and controller.OnSoundSwitch listens
            // on the switch's own switchEvent.
            sound.GetComponent<Button>().onClick.AddListener(controller.soundButton.Toggle);
            Localized("Label", sound.transform, "Settings/Sound");

            // The policy contents panel the entries fill.
            var (icon, title, scroll, bodyText) = PolicyContents(policies.PanelPolicyContents.transform, policies.ButtonBackFromPolicyContentPanel);
            // The controller keeps the scroll rect, and its content is also handed to each policy
            // entry below.
            policies.policyContentScrollRect = scroll;
            // Both secondary panels start hidden, so the settings panel is what shows first.
            policies.PanelPolicyContents.SetActive(false);
            // The font policies panel holds only a back button, labelled "<", that calls the
            // controller.
            Btn("CloseButton", policies.PanelFontsPolicies.transform, "<", policies.ButtonBackFromFontPoliciesPanel);
            policies.PanelFontsPolicies.SetActive(false);

            Localized("PoliciesTitle", panel, "Settings/Policies");
            // For Legal, the entry is named "LegalPolicyButton" and its title term is
            // "Policy/Legal/Title"; Privacy follows the same pattern.
            foreach (var type in new[] { PolicyType.Legal, PolicyType.Privacy })
            {
                // No click handler is given here; it is added once the PolicyElementBehaviour
                // exists.
                var entry = Btn(type + "PolicyButton", panel, "", null);
                // Passing true includes inactive children, so the label that Btn made is found
                // even while it is hidden.
                entry.GetComponentInChildren<TextMeshProUGUI>(true).gameObject.AddComponent<LocalizeAndStyle>().Term = "Policy/" + type + "/Title";
                var element = entry.gameObject.AddComponent<PolicyElementBehaviour>();
                element.Type = type;
                // Every entry gets the same title, body text, icon, controller and scroll content
                // under these names, so all entries share one contents panel.
                Dbix.Wiring.Set(element, ("titleInContentsText", title), ("PolicyContentsText", bodyText), ("Icon", icon),
                    ("panelPoliciesController", policies), ("Content", scroll.content));
                entry.onClick.AddListener(element.ButtonOpenContents);
            }

            // The version button's label comes from the "Settings/Version" term; its click goes
            // through stateManager to the version screen.
            var version = Btn("VersionButton", panel, "", stateManager.GoToVersion);
            version.GetComponentInChildren<TextMeshProUGUI>(true).gameObject.AddComponent<LocalizeAndStyle>().Term = "Settings/Version";
            return policies;
        }

        /// <summary>A policy's contents panel: its icon, title, a scrolling body and the button that closes it.</summary>
        private (Image icon, TextMeshProUGUI title, ScrollRect scroll, TextMeshProUGUI body) PolicyContents(Transform contents, UnityAction close)
        {
            var icon = Ui("Icon", contents, typeof(Image)).GetComponent<Image>();
            var title = Label("PolicyTitle", contents, "");
            var scroll = Ui("PolicyScroll", contents).AddComponent<ScrollRect>();
            var body = Ui("Content", scroll.transform, typeof(VerticalLayoutGroup));
            // The cast needs the body to carry a RectTransform; its VerticalLayoutGroup stacks the
            // body text inside the scrolled content.
            scroll.content = (RectTransform)body.transform;
            var bodyText = Label("PolicyBody", body.transform, "");
            // The close button calls the handler passed in, which for the settings screen is the
            // controller's back action for the contents panel.
            Btn("CloseButton", contents, "<", close);
            return (icon, title, scroll, bodyText);
        }

        /// <summary>The version screen: the app version under its label, the building-instruction player's version and back.</summary>
        private void BuildVersion(AppScreen screen)
        {
            var go = screen.gameObject;
            var controller = go.AddComponent<VersionScreenController>();
            // A new VersionInformation is made for this screen, with only its Android version set,
            // taken from Application.version of the running build.
            controller.versionInformation = ScriptableObject.CreateInstance<VersionInformation>();
            controller.versionInformation.AppVersionAndroid = Application.version;
            controller.appVersionTextfield = Label("AppVersion", go.transform, "");
            controller.dbixVersionTextfield = Label("DBIXVersion", go.transform, "");
            // Back returns through stateManager rather than to a fixed screen.
            BackButton(go, stateManager.Back);
        }

        /// <summary>A label showing the text of the key in the current language, styled as the app's texts are.</summary>
        private static TextMeshProUGUI Localized(string name, Transform parent, string term)
        {
            // The label starts empty; LocalizeAndStyle supplies its text from the term.
            var label = Label(name, parent, "");
            label.gameObject.AddComponent<LocalizeAndStyle>().Term = term;
            return label;
        }

        /// <summary>The sound manager's clips: one clip per sound, named after its field.</summary>
        private static DBIXAudioData AudioData()
        {
            var data = ScriptableObject.CreateInstance<DBIXAudioData>();
            // Only public instance fields are read, and only those of type AudioClip are set;
            // every other field keeps its default.
            foreach (FieldInfo field in typeof(DBIXAudioData).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType == typeof(AudioClip))
                    field.SetValue(data, new AudioClip { name = field.Name });
            }
            return data;
        }
    }
}
