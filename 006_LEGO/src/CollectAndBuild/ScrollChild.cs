/*
 * A ScrollRect nested in another scroll view that hands drags along an axis it does not scroll to
 * the nearest ancestor ScrollRect and ScrollController. OnEnable finds those ancestors.
 * OnBeginDrag picks the receiver from the first drag delta and latches the choice in sendToParent,
 * so OnDrag and OnEndDrag follow the same route until OnEndDrag clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LEGO.CollectAndBuild
{
    public class ScrollChild : ScrollRect
    {
        private ScrollRect parentScrollRect;

        private ScrollController parentScrollController;

        private bool sendToParent;

        void OnEnable()
        {
            base.OnEnable();
            this.parentScrollRect = this.GetParentScrollRect<ScrollRect>();
            this.parentScrollController = this.GetParentScrollRect<ScrollController>();
        }

        /// <summary>
        /// Walks up from the parent, not this object, checking every component, and returns the
        /// first match of T or null. A parent that is itself a ScrollChild would match ScrollRect.
        /// </summary>
        private T GetParentScrollRect<T>() where T : IEventSystemHandler
        {
            Transform parent = transform.parent;
            while (parent != null)
            {
                Component[] components = parent.GetComponents<Component>();
                foreach (var component in components)
                {
                    if (component is T)
                    {
                        return (T)(object)component;
                    }
                }
                parent = parent.parent;
            }
            return default(T);
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // The parent is always told of the potential drag as well, since which of the two
            // views takes the drag is only decided in OnBeginDrag.
            if (this.parentScrollRect)
            {
                this.parentScrollRect.OnInitializePotentialDrag(eventData);
            }
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (sendToParent)
            {
                if (this.parentScrollRect)
                {
                    // ScrollController only handles the begin and end of a drag, so per-frame drag
                    // moves go only to the ancestor ScrollRect.
                    this.parentScrollRect.OnDrag(eventData);
                }
            }
            else
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // For a vertical-only child, a mostly horizontal first delta goes to the parent, and
            // the reverse holds for a horizontal-only child. Equal components stay with this view.
            if (!horizontal && System.Math.Abs(eventData.delta.x) > System.Math.Abs(eventData.delta.y))
            {
                sendToParent = true;
            }
            else if (!vertical && System.Math.Abs(eventData.delta.x) < System.Math.Abs(eventData.delta.y))
            {
                sendToParent = true;
            } 
            else
            {
                sendToParent = false;
            }

            if (sendToParent)
            {
                if (this.parentScrollRect)
                {
                    this.parentScrollRect.OnBeginDrag(eventData);
                }
                if (this.parentScrollController)
                {
                    this.parentScrollController.OnBeginDrag(eventData);
                }
            }
            else
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (sendToParent) {
                if (this.parentScrollRect)
                {
                    this.parentScrollRect.OnEndDrag(eventData);
                }
                if (this.parentScrollController)
                {
                    this.parentScrollController.OnEndDrag(eventData);
                }
            } else {
                base.OnEndDrag(eventData);
            }
            sendToParent = false;
        }
    }
}
