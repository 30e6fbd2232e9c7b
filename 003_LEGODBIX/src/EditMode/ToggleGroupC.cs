/*
 * Coordinates a set of ToggleC components as a group. It keeps a list of registered toggles and a
 * separate record of which ones count as active. Select switches on the chosen toggle and, unless
 * multi-selection is allowed, deselects every other registered toggle. Registration sets each
 * toggle's group back-reference.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class ToggleGroupC : MonoBehaviour
    {
        /// <summary>
        /// This record is kept apart from each toggle's own on state and is kept in step by Select,
        /// Deselect, DeselectAll and UnregisterToggle.
        /// </summary>
        [SerializeField]
        private List<ToggleC> currentActiveToggle;

        [SerializeField]
        private List<ToggleC> toggles;

        [SerializeField]
        private bool allowToggleOff;

        [SerializeField]
        private bool allowMultiSelection;

        public bool AllowToggleOff => allowToggleOff;

        /// <summary>
        /// Without allowToggleOff, the record is reset to just this toggle. With multi-selection,
        /// only this toggle is switched and the others stay as they are. Otherwise every other
        /// registered toggle is deselected, which also removes it from the record.
        /// </summary>
        public void Select(ToggleC toggle)
        {
            if (!allowToggleOff)
            {
                currentActiveToggle.Clear();
            }

            if (!currentActiveToggle.Contains(toggle))
            {
                currentActiveToggle.Add(toggle);
            }

            if (allowMultiSelection)
            {
                toggle.internalToggleOn(toggle);
                return;
            }

            foreach (var t in toggles)
            {
                if (t == toggle)
                {
                    t.internalToggleOn(true);
                }
                else
                {
                    Deselect(t);
                }
            }
        }

        public void Deselect(ToggleC toggle)
        {
            if (currentActiveToggle.Contains(toggle))
            {
                currentActiveToggle.Remove(toggle);
            }

            toggle.internalToggleOn(false);
        }

        public void DeselectAll()
        {
            currentActiveToggle.Clear();
            foreach (var t in toggles)
            {
                t.internalToggleOn(false);
            }
        }

        /// <summary>
        /// Duplicates are ignored. A new registration points the toggle's group back at this group.
        /// </summary>
        public void RegisterToggle(ToggleC toggle)
        {
            if (toggles.Contains(toggle))
            {
                return;
            }

            toggles.Add(toggle);
            toggle.group = this;
        }

        /// <summary>
        /// The toggle leaves the active record even if it was never registered, but its group
        /// reference is cleared only when it was registered.
        /// </summary>
        public void UnregisterToggle(ToggleC toggle)
        {
            if (currentActiveToggle.Contains(toggle))
            {
                currentActiveToggle.Remove(toggle);
            }

            if (!toggles.Contains(toggle))
            {
                return;
            }

            toggles.Remove(toggle);
            toggle.group = null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without affecting the group.
        /// </summary>
        public List<ToggleC> ActiveToggles()
        {
            return currentActiveToggle.ToList();
        }

        public List<ToggleC> RegisteredToggles()
        {
            return toggles.ToList();
        }

        public void SetInteractable(bool interactable)
        {
            foreach (var t in toggles)
            {
                t.interactable = interactable;
            }
        }

        /// <summary>
        /// Empties both lists without switching any toggle off or clearing its group reference.
        /// </summary>
        public void Clear()
        {
            currentActiveToggle.Clear();
            toggles.Clear();
        }
    }
}
