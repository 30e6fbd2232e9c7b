/*
 * Keeps at most one highlighted button among the HighlightableButton children: Highlight switches
 * every child off and then switches the target on, so passing null clears all highlights.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class BottomButtonsHighlighter : MonoBehaviour
    {

        private HighlightableButton[] Buttons;

        void Awake()
        {
            // includeInactive is true so buttons on disabled children are also gathered and reset.
            Buttons = transform.GetComponentsInChildren<HighlightableButton>(true);
        }
        // Primary highlighted button
        // Every other button will not be highlighted
        public void Highlight(HighlightableButton target)
        {
            DeactivateAllButtons();

            if (target != null)
            {
                target.Activate(true);
            }
        }

        // Disable the other buttons
        private void DeactivateAllButtons()
        {
            // Fills the array lazily if Highlight runs before this component's Awake has cached
            // it.
            if (Buttons == null)
            {
                Buttons = transform.GetComponentsInChildren<HighlightableButton>(true);
            }
            
            foreach (HighlightableButton button in Buttons)
            {
                button.Activate(false);
            }
        }
    }
}
