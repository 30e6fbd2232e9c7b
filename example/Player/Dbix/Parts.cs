using System;
using System.Collections.Generic;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.AlignmentElements;
using LEGO.DBIX.ConflictingElements;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Dbix
{
    /// <summary>
    /// The parts the player shows besides the steps, as its scenes and prefabs hold them: the bag opened before a
    /// bag's first step (the 3D bag, its number camera, the loose-brick panel), the list of every part of the set,
    /// and the parts panel's look-alike and alignment markers with their widgets.
    /// </summary>
    internal static class Parts
    {
        /// <summary>Turns bags, look-alike parts and alignment rulers on.</summary>
        public static void Configure(DBIXAppSettings settings)
        {
            settings.DisableBags = false;
            settings.EnableConflictingElements = true;
            settings.EnableEOPAlignmentElements = true;
        }

        /// <summary>
        /// The bag in front of the step camera: its opening animator (the bag shakes halfway through the clip it
        /// appears with, playing its sound) holding the plastic bag and a brick slot, the camera that renders the bag's
        /// number, the snapshot camera of loose bricks and the loose-brick panel.
        /// </summary>
        public static BricksSwapper BuildBag(Wiring wiring, Camera stepCamera)
        {
            var bag = new GameObject("Bag");
            var open = new GameObject("BagOpen", typeof(Animator), typeof(BagAnimationHelper));
            open.transform.SetParent(bag.transform, false);
            var opening = new RuntimeAnimatorController("BagOpen");
            opening.AddParameter("BagOpeningOut", AnimatorControllerParameterType.Trigger);
            opening.AddState("Closed").AddEvent(0.5f, "PlayBagShakeSound");
            opening.AddState("OpeningOut");
            opening.AddTransition(null, "OpeningOut", "BagOpeningOut");
            open.GetComponent<Animator>().runtimeAnimatorController = opening;
            var plastic = new GameObject("PlasticBag", typeof(SkinnedMeshRenderer));
            plastic.transform.SetParent(open.transform, false);
            new GameObject("BrickSlot", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(open.transform, false);
            var swapper = wiring.Add<BricksSwapper>(bag, ("bagOpenInstance", open), ("plasticBagObject", plastic),
                ("bagRenderer", plastic.GetComponent<SkinnedMeshRenderer>()));

            wiring.Add<BagNumberGenerator>("BagNumberGenerator", null, ("bagNumberPrefab", Host.BuildAsset(() => new GameObject("BagNumber", typeof(TextMeshPro)))));
            wiring.Add<ScreenshotCamera>("ScreenshotCamera", null);

            var canvas = wiring.Add<Canvas>("LooseBricksCanvas", null);
            var plus = Child("PlusSign", canvas.transform, typeof(TextMeshProUGUI));
            plus.GetComponent<TextMeshProUGUI>().text = "+";
            var panel = wiring.Add<LooseBrickPanelController>("LooseBricksPanel", canvas.transform, ("brickBagLink", Wiring.Asset<GameObjectLink>("brickBagLink")));
            panel.gameObject.AddComponent<CanvasGroup>();
            var image = Host.BuildAsset(() => new Wiring().Add<LooseBrickImage>(new GameObject("LooseBrickImage", typeof(RectTransform))).gameObject);
            wiring.Add<BagScreenController>("BagScreen", null, ("bagObject", bag), ("stepCamera", stepCamera), ("looseBricksCanvas", canvas),
                ("looseBricksPanel", panel.GetComponent<RectTransform>()), ("plusSignRectTransform", plus.GetComponent<RectTransform>()), ("looseBrickImagePrefab", image));
            wiring.Add<MultiBuildAnimationController>("MultiBuildAnimation", null);
            canvas.gameObject.SetActive(false);
            return swapper;
        }

        /// <summary>The bag of the step panel, which the bag screen finds through its link, and the hint shown with it.</summary>
        public static GameObject BuildBrickBag()
        {
            var brickBag = new Wiring().Add<BrickBag>("BrickBag", null);
            DbixScenes.Link(brickBag.gameObject, "brickBagLink");
            return brickBag.gameObject;
        }

        /// <summary>The hint shown while a bag waits to be opened.</summary>
        public static void WireBagHint(StepPanelUI panel)
        {
            var hint = Child("BagHint", Wiring.Get<GameObject>(panel, "bagNextButton").transform, typeof(TextMeshProUGUI));
            hint.GetComponent<TextMeshProUGUI>().text = "Tap the bag to open it";
        }

        /// <summary>
        /// The list of every part of the set: its canvas (hidden until the list is shown) with the back button and the
        /// scroll bar, and the count and part-number labels set beside each part.
        /// </summary>
        public static ElementListController BuildElementList(Wiring wiring, ElementListRenderingCamera listCamera)
        {
            var canvas = wiring.Add<Canvas>("ElementListCanvas", null);
            var group = canvas.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            group.interactable = group.blocksRaycasts = false;
            var back = wiring.Add<Button>("ElementListBackButton", canvas.transform);
            back.gameObject.AddComponent<Image>();
            var info = Host.BuildAsset(() =>
            {
                var go = new GameObject("ElementInfo", typeof(TextMeshPro));
                var count = Child("Count", go.transform, typeof(TextMeshPro));
                var number = Child("ItemNumber", go.transform, typeof(TextMeshPro));
                return new Wiring().Add<ElementInfo>(go, ("count", count.GetComponent<TextMeshPro>()), ("sap", number.GetComponent<TextMeshPro>())).gameObject;
            });
            return wiring.Add<ElementListController>("ElementList", null, ("renderingCamera", listCamera), ("backButton", back),
                ("scrollBarRect", Child("ScrollBar", canvas.transform).GetComponent<RectTransform>()), ("elementInfoPrefab", info));
        }

        /// <summary>
        /// The parts panel's markers (look-alike parts, alignment rulers), the look-alike widget laid out under its
        /// root panel and closed by tapping its background (the widget is the one the steps' wiring added to the
        /// canvas), and the alignment ruler: its zero mark, the length text in its bubble, the unit selector showing
        /// the unit and the brick picture filling the brick image.
        /// </summary>
        public static void BuildEopWidgets(Wiring wiring, Transform parent, EopManager eop)
        {
            var conflictButton = Host.BuildAsset(() =>
            {
                var go = new GameObject("ConflictIndicator", typeof(RectTransform), typeof(CanvasGroup), typeof(Animator));
                var container = Child("ButtonContainer", go.transform, typeof(CanvasGroup));
                var button = Child("ConflictButton", container.transform, typeof(Image), typeof(Button));
                return new Wiring().Add<ConflictingElementsButton>(go, ("button", button.GetComponent<Button>()), ("buttonContainer", container),
                    ("checkMarkContainer", Child("CheckMark", go.transform, typeof(CanvasGroup))), ("animator", go.GetComponent<Animator>())).gameObject;
            });
            var alignmentButton = Host.BuildAsset(() =>
            {
                var go = new GameObject("AlignmentIndicator", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Button), typeof(Animator));
                return new Wiring().Add<AlignmentElementsButton>(go, ("button", go.GetComponent<Button>()),
                    ("brickLength", Child("Length", go.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()), ("animator", go.GetComponent<Animator>())).gameObject;
            });
            Wiring.Set(eop.GetComponent<EopUIElementFactory>(), ("conflictButtonPrefab", conflictButton), ("alignmentIndicatorPrefab", alignmentButton));

            var conflicts = parent.GetComponentInChildren<ConflictingElementsController>(true);
            var root = Wiring.Get<GameObject>(conflicts, "rootPanel");
            var targetPanel = Wiring.Get<GameObject>(conflicts, "targetPanel");
            foreach (string field in new[] { "mainPanel", "targetPanel" })
            {
                Wiring.Get<GameObject>(conflicts, field).transform.SetParent(root.transform, false);
            }
            Wiring.Get<Image>(conflicts, "widgetBackground").transform.SetParent(root.transform, false);
            Wiring.Get<Image>(conflicts, "widgetBackground").gameObject.AddComponent<Button>();
            Wiring.Get<GameObject>(conflicts, "target").transform.SetParent(targetPanel.transform, false);
            Wiring.Get<GameObject>(conflicts, "bricksPanel").transform.SetParent(Wiring.Get<GameObject>(conflicts, "mainPanel").transform, false);
            Wiring.Set(conflicts, ("brickImagePrefab", Host.BuildAsset(() => new Wiring().Add<BrickImage>(new GameObject("BrickImage", typeof(RectTransform))).gameObject)));

            var ruler = wiring.Add<AlignmentLayoutElement>("AlignmentRuler", parent,
                ("unitsIconImages", new List<Sprite> { DbixScenes.Blank("MetricIcon"), DbixScenes.Blank("BrickUnitsIcon") }));
            Child("Number", Wiring.Get<GameObject>(ruler, "rulerBrickBlueprint").transform, typeof(TextMeshProUGUI));
            Child("Number", Wiring.Get<RectTransform>(ruler, "rulerText"), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "0";
            Wiring.Get<TextMeshProUGUI>(ruler, "brickLengthBubbleText").transform.SetParent(Wiring.Get<RectTransform>(ruler, "brickLengthBubble"), false);
            Wiring.Get<TextMeshProUGUI>(ruler, "unitsText").transform.SetParent(Wiring.Get<RectTransform>(ruler, "unitSelector"), false);
            Wiring.Get<Image>(ruler, "unitsIconImage").transform.SetParent(Wiring.Get<RectTransform>(ruler, "unitSelector"), false);
            Steps.Stretch(Wiring.Get<RectTransform>(ruler, "brickImage").GetComponent<AlignmentBrickImage>().Image.rectTransform);
            ruler.gameObject.SetActive(false);
            wiring.Add<AlignmentElementsController>("AlignmentElements", parent, ("layoutElement", ruler));
        }

        /// <summary>A UI object with the given components under the parent (a prefab's root when the parent is null).</summary>
        internal static GameObject Child(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
