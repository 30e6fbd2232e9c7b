using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LEGO.DBIX.EditMode;
using LEGO.DBIX.PayAttention;
using LEGO.DBIX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Dbix
{
    /// <summary>
    /// The step panel's edit mode: the edit button (shown only when the host turned DbixApplication.EditMode on), the
    /// features menu with one button per content creator, and the pay-attention wizard and line designer they launch. Each
    /// creator's object is its own root UI, so its parts show only while it runs.
    /// </summary>
    internal static class Editing
    {
        private static readonly (string state, string title)[] Titles =
        {
            ("First", "Frame the part to look at"), ("SetWidgetButtonParameters", "Choose a button, or Next for none"),
            ("PositionWidgetButton", "Tap where the button goes"), ("WidgetWindowInfo", "The window shows the framed view"),
            ("PositionWidgetWindow", "Place the window"), ("SubmitConfirmation", "Next writes it into this step")
        };

        /// <summary>The line the line designer draws between two points, loaded from Resources.</summary>
        public static void RegisterPrefabs()
        {
            Host.RegisterResource("Prefabs/Line", Host.BuildAsset(() => new Wiring().Add<LEGO.DBIX.LineConfigureRenderer>("Line", null).gameObject));
        }

        /// <summary>Builds the edit mode into the step panel prefab.</summary>
        public static void Build(Wiring wiring, StepPanelUI panel)
        {
            var root = Steps.Stretch(wiring.Add<RectTransform>("EditMode", panel.transform));
            var editButton = Part<Button>(wiring, "EditButton", root);
            editButton.gameObject.AddComponent<CanvasGroup>();
            var menu = wiring.Add<RectTransform>("FeaturesMenu", root);
            var features = Steps.Stretch(wiring.Add<RectTransform>("Features", root));
            var lines = Steps.Stretch(wiring.Add<RectTransform>("LineDesigner", features)).gameObject;
            var lineButton = Prefab("LineButton", new[] { typeof(ToggleC) }, "Label", typeof(TextMeshProUGUI));
            var pointButton = Prefab("PointButton", new[] { typeof(ToggleC) }, "Label", typeof(TextMeshProUGUI));
            var lineDesigner = wiring.Add<LineDesignerContentCreator>(lines, ("rootUI", lines),
                ("linesManager", wiring.Add<LinesManager>("Lines", lines.transform, ("lineButtonPrefab", lineButton))),
                ("pointsManager", wiring.Add<PointsManager>("Points", lines.transform, ("pointButtonPrefab", pointButton))),
                ("pointPrefab", Prefab("Point", Type.EmptyTypes)), ("worldAxisPrefab", Prefab("WorldAxis", Type.EmptyTypes)));
            wiring.Add<EditModeController>(root.gameObject,
                ("editButtonCanvasGroup", editButton.GetComponent<CanvasGroup>()), ("editButton", editButton),
                ("featureMenu", menu.gameObject), ("exitButton", Part<Button>(wiring, "ExitEditButton", root)), ("featuresRoot", features.gameObject),
                ("features", new List<Feature>
                {
                    new Feature { buttonInFeaturesMenu = Part<Button>(wiring, "PayAttentionButton", menu), contentCreator = PayAttention(wiring, features) },
                    new Feature { buttonInFeaturesMenu = Part<Button>(wiring, "LineDesignerButton", menu), contentCreator = lineDesigner }
                }));

            // A toggle inside a group's object is one of its toggles; the others stand alone, without a group of their own.
            foreach (ToggleC toggle in root.GetComponentsInChildren<ToggleC>(true))
            {
                if (toggle.group.transform.parent == toggle.transform)
                {
                    UnityEngine.Object.DestroyImmediate(toggle.group.gameObject);
                    toggle.group = null;
                }
                else
                {
                    toggle.group.RegisterToggle(toggle);
                }
            }
        }

        /// <summary>
        /// The pay-attention wizard: its pages, a title per state, and the main/widget view toggles its visibility, focus
        /// and camera panels share. The widget's own prefabs are the difficult-step widget's.
        /// </summary>
        private static PayAttentionContentCreator PayAttention(Wiring wiring, Transform parent)
        {
            var ui = Steps.Stretch(wiring.Add<RectTransform>("PayAttention", parent));
            var visibility = wiring.Add<RectTransform>("Visibility", ui);
            var views = wiring.Add<ToggleGroupC>("Views", visibility);
            var main = wiring.Add<ToggleC>("MainView", views.transform);
            var widget = wiring.Add<ToggleC>("WidgetView", views.transform);
            (string, object)[] Views(params (string, object)[] more) =>
                new (string, object)[] { ("mainViewToggle", main), ("widgetViewToggle", widget) }.Concat(more).ToArray();

            var choices = wiring.Add<RectTransform>("WidgetButtonChoice", ui);
            var creator = wiring.Add<PayAttentionContentCreator>(ui.gameObject,
                ("rootUI", ui.gameObject),
                ("stepsUI", Steps.Stretch(wiring.Add<RectTransform>("StepsUI", ui)).gameObject),
                ("widgetUI", Steps.Stretch(wiring.Add<RectTransform>("WidgetUI", ui)).gameObject),
                ("touchCapturePanel", Steps.Stretch(Part<TouchCapture>(wiring, "TouchCapturePanel", ui).GetComponent<RectTransform>()).gameObject),
                ("visibilityRoot", visibility.gameObject),
                ("visibilityManager", wiring.Add<VisibilityManager>("VisibilityManager", visibility,
                    Views(("brickVisibilityButtonPrefab", ListEntry<BrickVisibilityButton>("BrickButton", "toggler"))))),
                ("focusManager", wiring.Add<FocusManager>("FocusManager", visibility, Views(
                    ("focusAreaPrefab", Prefab("FocusArea", new[] { typeof(Image), typeof(PayAttentionUIWorldPosition) }, "HighlightImage", typeof(Image))),
                    ("focusAreaCircleUIButtonPrefab", ListEntry<PayAttentionCircleButton>("FocusAreaButton", null))))),
                ("widgetCameraTransform", wiring.Add<WidgetCameraTransform>("WidgetCamera", visibility, Views())),
                ("setWidgetButtonParametersPanel", choices.gameObject),
                ("widgetButtonsContainer", wiring.Add<RectTransform>("WidgetButtons", choices).gameObject),
                ("stepInfo", wiring.Add<EditStepInfo>("StepInfo", ui, ("title", Part<TextMeshProUGUI>(wiring, "Title", ui)),
                    ("description", Part<TextMeshProUGUI>(wiring, "Description", ui))).gameObject),
                ("framePrefab", Prefab("Frame", new[] { typeof(Image) })),
                ("nextButton", Part<Button>(wiring, "NextButton", ui)),
                ("previousButton", Part<Button>(wiring, "PreviousButton", ui)));

            var texts = Wiring.Get<IList>(creator, "texts");
            Type text = texts.GetType().GetGenericArguments()[0];
            foreach (var (state, title) in Titles)
            {
                object page = Activator.CreateInstance(text);
                Wiring.Set(page, ("state", Enum.Parse(text.GetField("state").FieldType, state)), ("title", title), ("description", ""));
                texts.Add(page);
            }
            return creator;
        }

        /// <summary>An object under the parent with the component T and, unless it draws itself, an image to tap.</summary>
        private static T Part<T>(Wiring wiring, string name, Transform parent) where T : Component
        {
            var part = wiring.Add<T>(name, parent);
            if (part.GetComponent<Graphic>() == null)
            {
                part.gameObject.AddComponent<Image>();
            }
            return part;
        }

        /// <summary>A list entry prefab: a toggle with the component T filled in, its toggle field (if named) set to the toggle.</summary>
        private static GameObject ListEntry<T>(string name, string toggleField) where T : Component
        {
            return Host.BuildAsset(() =>
            {
                var entry = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(ToggleC));
                new Wiring().Add<T>(entry, toggleField == null ? new (string, object)[0] : new (string, object)[] { (toggleField, entry.GetComponent<ToggleC>()) });
                return entry;
            });
        }

        /// <summary>A UI prefab kept out of the scene: an object with the given components and, if named, a child with one more.</summary>
        private static GameObject Prefab(string name, Type[] components, string child = null, Type childComponent = null)
        {
            return Host.BuildAsset(() =>
            {
                var prefab = Parts.Child(name, null, components);
                if (child != null)
                {
                    Parts.Child(child, prefab.transform, childComponent);
                }
                return prefab;
            });
        }
    }
}
