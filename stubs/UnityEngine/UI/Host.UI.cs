// Stand-in for the engine's touch input module: the host's pointer commands (tap, press, release, drag on a named UI
// object) dispatched to the handler interfaces as the engine's input module does.
// The pointer lands on the centre of the object's rect; an object is reached only when it is active in the
// hierarchy, no canvas group above it lets raycasts through, and it (or, when it has no graphic of its own, a
// graphic under it) is an enabled raycast target. Graphics stacked above it are not taken into account.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        private static PointerEventData s_Pointer;

        /// <summary>
        /// Taps the object: pointer enter, down, up, click (Button.onClick, Toggle flip) and exit. Returns whether a
        /// click handler received the tap and, when that handler is a Selectable, it was interactable.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (!PointerDown(target))
                return false;
            return PointerUp(target);
        }

        /// <summary>
        /// Presses the pointer on the object; returns false when the object cannot be reached.
        /// </summary>
        public static bool PointerDown(GameObject target)
        {
            var hit = RaycastTarget(target);
            if (hit == null)
                return false;
            var position = RectTransformUtility.ScreenCenter(target);
            var eventData = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = position,
                delta = Vector2.zero,
                eligibleForClick = true,
                pointerEnter = hit
            };
            for (var t = hit.transform; t != null; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerEnterHandler);

            var pressed = ExecuteEvents.ExecuteHierarchy(hit, eventData, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            eventData.pointerPress = pressed;
            eventData.rawPointerPress = hit;
            eventData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
            if (eventData.pointerDrag != null)
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.initializePotentialDrag);
            s_Pointer = eventData;
            return true;
        }

        /// <summary>
        /// Releases the pointer over the object: pointer up on the pressed object, a click when it is also the
        /// object's click handler and no drag happened, end of drag, and pointer exit. Returns whether a click was sent
        /// to an interactable handler.
        /// </summary>
        public static bool PointerUp(GameObject target)
        {
            var eventData = s_Pointer;
            s_Pointer = null;
            var hit = RaycastTarget(target);
            if (eventData == null)
            {
                if (hit == null)
                    return false;
                var position = RectTransformUtility.ScreenCenter(target);
                eventData = new PointerEventData(EventSystem.current) { position = position };
                ExecuteEvents.ExecuteHierarchy(hit, eventData, ExecuteEvents.pointerUpHandler);
                return false;
            }

            ExecuteEvents.Execute(eventData.pointerPress, eventData, ExecuteEvents.pointerUpHandler);
            var clickHandler = hit != null ? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit) : null;
            var clicked = false;
            if (clickHandler != null && eventData.pointerPress == clickHandler && eventData.eligibleForClick)
            {
                var selectable = clickHandler.GetComponent<Selectable>();
                clicked = selectable == null || (selectable.IsActive() && selectable.IsInteractable());
                ExecuteEvents.Execute(clickHandler, eventData, ExecuteEvents.pointerClickHandler);
            }
            if (eventData.pointerDrag != null && eventData.dragging)
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.endDragHandler);
            eventData.dragging = false;
            eventData.pointerPress = null;
            eventData.pointerDrag = null;
            var entered = eventData.pointerEnter;
            eventData.pointerEnter = null;
            for (var t = entered != null ? entered.transform : null; t != null; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerExitHandler);
            return clicked;
        }

        /// <summary>
        /// Presses on the object, moves the pointer by delta (screen pixels) and releases. The drag events are sent
        /// when the move reaches the event system's drag threshold (then true is returned); a shorter move ends as a
        /// tap.
        /// </summary>
        public static bool Drag(GameObject target, Vector2 delta)
        {
            if (!PointerDown(target))
                return false;
            var eventData = s_Pointer;
            var start = eventData.position;
            var threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
            var dragged = eventData.pointerDrag != null && delta.sqrMagnitude >= threshold * threshold;
            if (dragged)
            {
                eventData.delta = delta;
                eventData.dragging = true;
                eventData.eligibleForClick = false;
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.beginDragHandler);
                eventData.position = start + delta;
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.dragHandler);
            }
            PointerUp(target);
            return dragged;
        }

        /// <summary>
        /// The object the pointer hits when it presses target, or null when target cannot be reached.
        /// </summary>
        private static GameObject RaycastTarget(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !CanvasGroup.Allows(target, false))
                return null;
            var own = target.GetComponent<Graphic>();
            if (own != null)
                return own.isActiveAndEnabled && own.raycastTarget ? target : null;
            var graphics = target.GetComponentsInChildren<Graphic>();
            if (graphics.Length == 0)
                return target;
            foreach (var g in graphics)
            {
                if (g.isActiveAndEnabled && g.raycastTarget && CanvasGroup.Allows(g.gameObject, false))
                    return g.gameObject;
            }
            return null;
        }
    }
}
