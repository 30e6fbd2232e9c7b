using LEGO.DBIX;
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
    /// canvas groups and links its animations fade, the slider's handle, the conflicting-elements singleton the
    /// parts panel asks when it shrinks, and the path card's animations that let its checkmark be dragged to the
    /// trash can.
    /// </summary>
    internal static class Steps
    {
        private static readonly string[] PanelTriggers =
        {
            "Enlarge", "TransitionAutoEop", "TransitioAutoEopSkipFade", "NewStep", "Collapse", "Hide", "Unhide",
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
        /// buttons; the buttons the animations fade, the slider's handle and the bookmark over the slider; the
        /// celebration's exit button shown only while it plays.
        /// </summary>
        public static void WireStepPanel(StepPanelUI panel)
        {
            Animator animator = Wiring.Get<Animator>(panel, "animator");
            animator.runtimeAnimatorController = PanelStates();
            Wiring.Set(animator.GetComponent<UIAnimationController>(), ("animator", animator));
            Wiring.Get<GameObject>(panel, "fakeTopRightPanel").SetActive(false);

            Component controls = Wiring.Get<Component>(panel, "playerUIController");
            controls.transform.SetParent(Wiring.Get<GameObject>(panel, "bottomAreaPanel").transform, false);
            Wiring.Get<Button>(controls, "nextStepButton").gameObject.AddComponent<CanvasGroup>();
            Wiring.Set(Wiring.Get<Button>(controls, "prevStepButton").gameObject.AddComponent<CanvasGroupSOSetter>(),
                ("canvasGroupSO", Wiring.Asset<CanvasGroupSO>("previousButtonCanvasGroup")));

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
            var handle = (RectTransform)Wiring.Get<Transform>(controls, "handle");
            handle.SetParent(slider.transform, false);
            ((RectTransform)slider.transform).sizeDelta = new Vector2(600f, 40f);
            handle.sizeDelta = new Vector2(40f, 40f);
            handle.gameObject.AddComponent<Image>();
            slider.handleRect = handle;
            Wiring.Get<Image>(controls, "bookmarkImage").transform.SetParent(slider.transform, false);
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

        /// <summary>The parts panel: the previous button it fades in auto mode, and its background, which the step panel fades.</summary>
        public static void WireEop(EopManager eop)
        {
            object previous = Wiring.Get<object>(eop, "previousButtonCanvasGroup");
            Wiring.Set(previous, ("canvasGroupLink", Wiring.Asset<CanvasGroupSO>("previousButtonCanvasGroup")));
            DbixScenes.Link(Wiring.Get<Image>(eop, "backgroundEOPImage").gameObject, "alwaysOnEOPAnimator");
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
            // The resting states free the input on entering and lock it all on leaving,
            // so the moves between them play with the input locked.
            c.AddState("Default", State<DefaultEopState>(), State<EopLockUnlockInputStateConditions>());
            c.AddState("Enlarging", State<EopEnlargingState>()).length = 0.5f;
            c.AddState("FullEop", State<EopLockUnlockInputStateConditions>());
            c.AddState("Shrinking", State<EopShrinkState>()).length = 0.5f;
            c.AddState("NewStep", State<EopNewStepState>()).length = 0.3f;
            c.AddState("Collapsing", State<EopCollapseState>()).length = 0.3f;
            c.AddState("CollapsedEop", State<EopLockUnlockInputStateConditions>());
            c.AddState("Restoring", State<EopRestoreState>()).length = 0.3f;
            c.AddState("Hiding", State<EopHideState>()).length = 0.4f;
            c.AddState("HiddenUI", State<EopLockUnlockInputStateConditions>());
            c.AddState("Unhiding", State<EopUnhideState>()).length = 0.4f;
            c.AddState("HideInstant", State<EopHideInstantState>());
            c.AddState("UnhideInstant", State<EopUnhideInstantState>());

            // Full screen and back; each move ends by telling the parts panel where it stands.
            foreach (string from in new[] { "Default", "CollapsedEop" })
            {
                c.AddTransition(from, "Enlarging", "Enlarge");
                c.AddTransition(from, "Enlarging", "TransitionAutoEop");
                c.AddTransition(from, "Enlarging", "TransitioAutoEopSkipFade");
            }
            c.AddTransition("Enlarging", "FullEop").exitTime = 1f;
            c.AddTransition("FullEop", "Shrinking", "Enlarge");
            c.AddTransition("Shrinking", "Default").exitTime = 1f;

            c.AddTransition("Default", "NewStep", "NewStep");
            c.AddTransition("NewStep", "Default").exitTime = 1f;
            c.AddTransition("Default", "Collapsing", "Collapse");
            c.AddTransition("Collapsing", "CollapsedEop").exitTime = 1f;
            c.AddTransition("CollapsedEop", "Restoring", "Collapse");
            c.AddTransition("Restoring", "Default").exitTime = 1f;

            // The UI hides while the model is turned or a transition plays, and comes back after.
            c.AddTransition("Default", "Hiding", "Hide");
            c.AddTransition("Hiding", "HiddenUI").exitTime = 1f;
            c.AddTransition("HiddenUI", "Unhiding", "Unhide");
            c.AddTransition("HiddenUI", "Unhiding", "UnhideFromPinchRotate");
            c.AddTransition("Unhiding", "Default").exitTime = 1f;
            c.AddTransition("Default", "HideInstant", "HideInstant");
            c.AddTransition("HideInstant", "HiddenUI").exitTime = 0f;
            c.AddTransition("HiddenUI", "UnhideInstant", "UnhideInstant");
            c.AddTransition("UnhideInstant", "Default").exitTime = 0f;
            return c;
        }

        private static T State<T>() where T : StateMachineBehaviour
        {
            return ScriptableObject.CreateInstance<T>();
        }
    }
}
