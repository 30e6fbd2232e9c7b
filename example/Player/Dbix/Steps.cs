using System.Collections.Generic;
using LEGO.DBIX;
using LEGO.DBIX.AlignmentElements;
using LEGO.DBIX.ConflictingElements;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Dbix
{
    /// <summary>
    /// What stepping through a path rests on, as the scenes and prefabs hold it: the step panel's state machine
    /// (the parts panel growing to full screen and back, a new step's resize, collapsing, hiding with the UI), the
    /// canvas groups and links its animations fade, the input zones' canvas groups, the slider's handle, the
    /// conflicting-elements singleton the parts panel asks when it shrinks, and the path card's animations that let
    /// its checkmark be dragged to the trash can.
    /// </summary>
    internal static class Steps
    {
        private static readonly string[] PanelTriggers =
        {
            "Enlarge", "TransitionAutoEop", "TransitioAutoEopSkipFade", "NewStep", "ForceNewStep", "Collapse", "Hide", "Unhide",
            "UnhideFromPinchRotate", "HideInstant", "UnhideInstant", "Unhidden", "ConflictingElements"
        };

        private static readonly string[] PanelFlags =
        {
            "FullEop", "AutoEop", "TemporaryManualEop", "MustEnlarge", "Collapsed", "TemporaryHideEop", "ForceBorderBigEop",
            "AntiFullEop", "AntiMiniEop", "SetAntiMiniEopAtEnd", "OpenBag", "DisableLockUnlockInput"
        };

        private static readonly string[] CardTriggers =
        {
            "Complete", "JustCompleted", "ShowResetProgress", "CloseResetProgress", "ResetProgress", "CheckmarkShake",
            "CheckmarkIdle", "BunchIn", "BunchOut", "PickupCheckmark", "ResetAllProgress"
        };

        /// <summary>
        /// The step panel: its state machine; the step controls sit in the bottom area the panel hides with its
        /// buttons; the buttons the animations fade and the input zones lock, the slider's handle and the bookmark over
        /// the slider; the celebration's exit button shown only while it plays.
        /// </summary>
        public static void WireStepPanel(StepPanelUI panel)
        {
            Animator animator = Wiring.Get<Animator>(panel, "animator");
            animator.runtimeAnimatorController = PanelStates();
            Wiring.Set(animator.GetComponent<UIAnimationController>(), ("animator", animator));
            Wiring.Get<GameObject>(panel, "fakeTopRightPanel").SetActive(false);

            Component controls = Wiring.Get<Component>(panel, "playerUIController");
            controls.transform.SetParent(Wiring.Get<GameObject>(panel, "bottomAreaPanel").transform, false);
            ZoneGroup(Wiring.Get<Button>(controls, "nextStepButton").gameObject, "nextButtonCanvasGroup").AddComponent<CanvasGroup>();
            ZoneGroup(Wiring.Get<Button>(controls, "prevStepButton").gameObject, "previousButtonCanvasGroup");

            // The panel covers the screen with its bottom strip along the lower edge; the model's gestures are read
            // above the strip.
            Stretch((RectTransform)panel.transform);
            var bottom = Wiring.Get<RectTransform>(panel, "bottomPanel");
            bottom.anchorMin = Vector2.zero;
            bottom.anchorMax = new Vector2(1f, 0f);
            bottom.pivot = new Vector2(0.5f, 0f);
            bottom.sizeDelta = new Vector2(0f, 150f);
            bottom.anchoredPosition = Vector2.zero;

            var slider = Wiring.Get<Slider>(controls, "stepsSlider");
            ZoneGroup(slider.gameObject, "stepsSliderCanvasGroup").AddComponent<CanvasGroup>();
            var handle = (RectTransform)Wiring.Get<Transform>(controls, "handle");
            handle.SetParent(slider.transform, false);
            ((RectTransform)slider.transform).sizeDelta = new Vector2(600f, 40f);
            handle.sizeDelta = new Vector2(40f, 40f);
            handle.gameObject.AddComponent<Image>();
            slider.handleRect = handle;
            Wiring.Get<Image>(controls, "bookmarkImage").transform.SetParent(slider.transform, false);
        }

        /// <summary>Hands the object's canvas group to the asset of that name when it wakes, as the step panel's setters do.</summary>
        private static GameObject ZoneGroup(GameObject go, string asset)
        {
            Wiring.Set(go.AddComponent<CanvasGroupSOSetter>(), ("canvasGroupSO", Wiring.Asset<CanvasGroupSO>(asset)));
            return go;
        }

        /// <summary>
        /// The input zones' canvas groups, which the zones' locks block: the slider for the main zone (which the parts
        /// panel also frees or blocks as it shows full screen), the previous and next buttons, the parts panel's canvas
        /// and its background, and the alignment ruler.
        /// </summary>
        public static void WireInputZones(InputManager input, EopManager eop, Transform canvas)
        {
            foreach (string field in new[] { "eopCanvasGroup", "eopBackgroundCanvasGroup" })
            {
                UnityEngine.Object.DestroyImmediate(Wiring.Get<CanvasGroup>(input, field).gameObject);
            }
            Wiring.Set(input, ("mainZoneCanvasGroups", new[] { Wiring.Asset<CanvasGroupSO>("stepsSliderCanvasGroup") }),
                ("prevNextZoneCanvasGroups", new[] { Wiring.Asset<CanvasGroupSO>("previousButtonCanvasGroup"), Wiring.Asset<CanvasGroupSO>("nextButtonCanvasGroup") }),
                ("eopCanvasGroup", Wiring.Get<Canvas>(eop, "eopCanvas").GetComponent<CanvasGroup>()),
                ("eopBackgroundCanvasGroup", Wiring.Get<Button>(eop, "eopButton").gameObject.AddComponent<CanvasGroup>()),
                ("alignmentCanvasGroups", new List<CanvasGroup> { canvas.GetComponentInChildren<AlignmentLayoutElement>(true).gameObject.AddComponent<CanvasGroup>() }));
        }

        /// <summary>Makes the object cover its parent.</summary>
        public static RectTransform Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            return rect;
        }

        /// <summary>The parts panel: the previous button it fades in auto mode, and its background, whose group the step panel fades.</summary>
        public static void WireEop(EopManager eop)
        {
            object previous = Wiring.Get<object>(eop, "previousButtonCanvasGroup");
            Wiring.Set(previous, ("canvasGroupLink", Wiring.Asset<CanvasGroupSO>("previousButtonCanvasGroup")));
            GameObject background = Wiring.Get<Image>(eop, "backgroundEOPImage").gameObject;
            DbixScenes.Link(background, "alwaysOnEOPAnimator");
            background.AddComponent<CanvasGroup>();
        }

        /// <summary>The conflicting-elements widget of the main scene, hidden until a step has conflicts.</summary>
        public static void BuildConflictingElements(Wiring wiring, Transform parent)
        {
            var widget = wiring.Add<ConflictingElementsController>("ConflictingElements", parent);
            Wiring.Get<GameObject>(widget, "mainPanel").AddComponent<CanvasGroup>();
        }

        /// <summary>
        /// The choose-path screen's scroll content: the object the cards are made under carries the delete-progress
        /// view, which gathers its children as the cards; the trash can and the other parts it was made with go
        /// beside it.
        /// </summary>
        public static void WireDeleteProgress(ChoosePathUI choosePath)
        {
            var content = (RectTransform)Wiring.Get<Component>(choosePath, "scrollViewContentsDeleteProgress").transform;
            while (content.childCount > 0)
            {
                content.GetChild(0).SetParent(choosePath.transform, false);
            }
            var scrollRect = choosePath.GetComponentInChildren<ScrollRect>();
            content.SetParent(scrollRect.transform, false);
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(0f, 0.5f);
            scrollRect.content = content;
            Wiring.Set(choosePath, ("contentParentRect", content));
        }

        /// <summary>
        /// The path card's animations: completing, which shows the confetti, and the checkmark's shake until the
        /// reset view is first opened; the reset view whose opening lets the checkmark be dragged and whose closing
        /// reports its end and clears it, so that it opens again; the reset and bunch moves of deleting progress.
        /// </summary>
        public static void AnimateCard(PathElement card)
        {
            var c = new RuntimeAnimatorController("PathCard");
            foreach (string trigger in CardTriggers)
            {
                c.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            }
            c.AddState("IdleNotComplete");
            c.AddState("IdleComplete");
            c.AddState("CheckmarkShake");
            c.AddState("JustCompleted").AddEvent(0f, "EnableParticleCamera", 1);
            c.AddState("ShowResetProgress").AddEvent(1f, "AllowDrag");
            var close = c.AddState("CloseResetProgress");
            close.AddEvent(0f, "DoNotAllowDrag");
            close.AddEvent(1f, "CloseProgressAnimationEnd");
            close.AddEvent(1f, "ShowTrashcanCleanup");
            c.AddState("ResetProgress");
            c.AddState("BunchIn");
            c.AddState("PickupCheckmark");
            c.AddState("ResetAllProgress");
            c.AddState("BunchOut");
            c.AddTransition(null, "IdleComplete", "Complete");
            c.AddTransition("IdleComplete", "CheckmarkShake", "CheckmarkShake");
            c.AddTransition("CheckmarkShake", "IdleComplete", "CheckmarkIdle");
            c.AddTransition("CheckmarkShake", "IdleComplete").exitTime = 1f;
            c.AddTransition(null, "JustCompleted", "JustCompleted");
            c.AddTransition("JustCompleted", "IdleComplete").exitTime = 1f;
            c.AddTransition(null, "ShowResetProgress", "ShowResetProgress");
            c.AddTransition("ShowResetProgress", "CloseResetProgress", "CloseResetProgress");
            c.AddTransition("CloseResetProgress", "IdleComplete").exitTime = 1f;
            c.AddTransition(null, "ResetProgress", "ResetProgress");
            c.AddTransition("ResetProgress", "IdleNotComplete").exitTime = 1f;
            c.AddTransition(null, "BunchIn", "BunchIn");
            c.AddTransition(null, "PickupCheckmark", "PickupCheckmark");
            c.AddTransition(null, "ResetAllProgress", "ResetAllProgress");
            c.AddTransition("ResetAllProgress", "IdleNotComplete").exitTime = 1f;
            c.AddTransition(null, "BunchOut", "BunchOut");
            c.AddTransition("BunchOut", "IdleComplete").exitTime = 1f;
            card.GetComponent<Animator>().runtimeAnimatorController = c;
        }

        private static RuntimeAnimatorController PanelStates()
        {
            var c = new RuntimeAnimatorController("StepPanel");
            foreach (string trigger in PanelTriggers)
            {
                c.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            }
            foreach (string flag in PanelFlags)
            {
                c.AddParameter(flag, AnimatorControllerParameterType.Bool);
            }
            // The resting states free the input on entering and lock it all on leaving, so the moves between them play
            // with the input locked; the hidden UI's keeps it locked when the UI hides again while coming back from a
            // pinch or a turn.
            c.AddState("Default", State<DefaultEopState>(), State<EopLockUnlockInputStateConditions>());
            c.AddState("FadeOutEop", State<EopFade>(("fadeIn", false))).length = 0.2f;
            c.AddState("TransitionAutoEop", State<EopTransitionAutoEop>()).length = 0.2f;
            c.AddState("PrepareEop", State<EopPrepare>()).length = 0.1f;
            c.AddState("Enlarging", State<EopEnlargingState>()).length = 0.5f;
            c.AddState("FullEop", State<EopLockUnlockInputStateConditions>());
            c.AddState("CloseFullScreen", State<EopCloseFullScreen>());
            c.AddState("Shrinking", State<EopShrinkState>()).length = 0.5f;
            c.AddState("TransitionManualEop", State<EopTransitionManualEop>()).length = 0.3f;
            c.AddState("NewStep", State<EopNewStepState>()).length = 0.3f;
            c.AddState("ForceNewStep", State<EopForceNewStepState>());
            c.AddState("Collapsing", State<EopCollapseState>()).length = 0.3f;
            c.AddState("CollapsedEop", State<EopLockUnlockInputStateConditions>());
            c.AddState("Restoring", State<EopRestoreState>()).length = 0.3f;
            c.AddState("ConflictingElements", State<EopFade>(("fadeIn", false), ("alsoCollapseButton", false), ("alsoZoomButton", false))).length = 0.2f;
            c.AddState("ConflictingElementsClosed", State<EopFade>(("alsoCollapseButton", false), ("alsoZoomButton", false))).length = 0.2f;
            c.AddState("Hiding", State<EopHideState>()).length = 0.4f;
            c.AddState("HiddenUI", State<EopLockUnlockInputState>());
            c.AddState("Unhide", State<EopUnhideState>());
            c.AddState("UnhideFromPinchRotate", State<EopUnhideState>());
            c.AddState("HideInstant", State<EopHideInstantState>());
            c.AddState("HideToManual", State<EopHideStateToManual>());
            c.AddState("UnhideInstant", State<EopUnhideInstantState>());

            // The parts shown full screen on their own (auto mode): the small panel fades out (unless it was not
            // shown yet), moves off screen, takes the new step's parts and grows with them. The code asks for it only
            // while the panel is neither full screen nor moving.
            c.AddTransition(null, "FadeOutEop", "TransitionAutoEop");
            c.AddTransition(null, "TransitionAutoEop", "TransitioAutoEopSkipFade");
            c.AddTransition("FadeOutEop", "TransitionAutoEop").exitTime = 1f;
            c.AddTransition("TransitionAutoEop", "PrepareEop").exitTime = 1f;
            c.AddTransition("PrepareEop", "Enlarging").exitTime = 1f;

            // Full screen on request and back; each move ends by telling the parts panel where it stands. Shrunk
            // from the auto mode's full screen, the panel goes on to the small one of the manual mode, collapsed if
            // the user had collapsed it. The UI hiding while the parts are full screen closes them first.
            c.AddTransition("Default", "Enlarging", "MustEnlarge");
            c.AddTransition("Enlarging", "FullEop").exitTime = 1f;
            c.AddTransition("FullEop", "Shrinking", "Enlarge");
            c.AddTransition("FullEop", "CloseFullScreen", "Hide");
            c.AddTransition("CloseFullScreen", "Shrinking", "Enlarge");
            c.AddTransition("Shrinking", "TransitionManualEop", "TemporaryManualEop", "!ForceBorderBigEop").exitTime = 1f;
            c.AddTransition("Shrinking", "CollapsedEop", "Collapsed").exitTime = 1f;
            c.AddTransition("Shrinking", "Default").exitTime = 1f;
            c.AddTransition("TransitionManualEop", "HideToManual", "Hide");
            c.AddTransition("TransitionManualEop", "Collapsing", "AntiMiniEop").exitTime = 1f;
            c.AddTransition("TransitionManualEop", "Default").exitTime = 1f;

            // A look-alike part's widget opening over the full-screen parts fades their background out until it closes.
            c.AddTransition("FullEop", "ConflictingElements", "ConflictingElements");
            c.AddTransition("ConflictingElements", "ConflictingElementsClosed", "ConflictingElements");
            c.AddTransition("ConflictingElementsClosed", "FullEop").exitTime = 1f;

            // A new step resizes the small panel; one coming during the resize starts it again.
            c.AddTransition("Default", "NewStep", "NewStep");
            c.AddTransition("NewStep", "ForceNewStep", "NewStep");
            c.AddTransition("ForceNewStep", "NewStep", "ForceNewStep");
            c.AddTransition("NewStep", "Default").exitTime = 1f;
            c.AddTransition("Default", "Collapsing", "Collapse");
            c.AddTransition("Collapsing", "CollapsedEop").exitTime = 1f;
            c.AddTransition("CollapsedEop", "Restoring", "Collapse");
            c.AddTransition("Restoring", "Default").exitTime = 1f;

            // The UI hides while the model is turned or a transition plays, and comes back after; coming back reports
            // its end. A hide while the panel goes to the manual mode is done at once.
            c.AddTransition("Default", "Hiding", "Hide");
            c.AddTransition("UnhideFromPinchRotate", "Hiding", "Hide");
            foreach (string from in new[] { "Hiding", "HiddenUI" })
            {
                c.AddTransition(from, "Unhide", "Unhide");
                c.AddTransition(from, "UnhideFromPinchRotate", "UnhideFromPinchRotate");
            }
            c.AddTransition("Hiding", "HiddenUI").exitTime = 1f;
            c.AddTransition("Unhide", "Default", "Unhidden");
            c.AddTransition("UnhideFromPinchRotate", "Default", "Unhidden");
            c.AddTransition("Default", "HideInstant", "HideInstant");
            c.AddTransition("HideInstant", "HiddenUI").exitTime = 0f;
            c.AddTransition("HideToManual", "HiddenUI").exitTime = 0f;
            c.AddTransition("HiddenUI", "UnhideInstant", "UnhideInstant");
            c.AddTransition("UnhideInstant", "Default").exitTime = 0f;
            return c;
        }

        /// <summary>A state's behaviour with its serialized settings.</summary>
        private static T State<T>(params (string field, object value)[] values) where T : StateMachineBehaviour
        {
            T behaviour = ScriptableObject.CreateInstance<T>();
            Wiring.Set(behaviour, values);
            return behaviour;
        }
    }
}
