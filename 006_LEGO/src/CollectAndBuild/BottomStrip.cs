/*
 * Controls the bottom navigation strip: it shows or hides its own game object, toggles input
 * through a CanvasGroup, and maps a selection enum onto one of four buttons that it hands to
 * BottomButtonsHighlighter. On the first enable nothing is selected; later enables leave the
 * highlight as it was.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class BottomStrip : MonoBehaviour
    {
        public BottomButtonsHighlighter highlighter;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Order matters: indexes 0 to 3 must hold the catalog, home, camera and settings buttons,
        /// because SelectButton reads them by position.
        /// </summary>
        public HighlightableButton[] highlightableButtons;

        #region properties
        /// <summary>
        /// Makes the initial clear happen only once per component lifetime, so re-enabling the
        /// strip keeps the current selection.
        /// </summary>
        private bool firstRun = true;

        public enum BottomButtonSelectionOption
        {
            NONE                = 0,
            /// <summary>
            /// DONT_TOUCH leaves the current highlight unchanged, unlike NONE, which clears it.
            /// </summary>
            DONT_TOUCH          = 1,
            CATALOG             = 2,
            HOME                = 3,
            CAMERA              = 4,
            SETTINGS            = 5
        };
        #endregion

        #region Unity Lifecycle
        private void Awake()
        {
            firstRun = true;
        }

        private void OnEnable()
        {
            // On startup no button is selected
            if (firstRun)
            {
                SelectButton(BottomButtonSelectionOption.NONE);
                firstRun = false;
            }
        }
        #endregion

        #region methods

        public void ShowHide(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void SetInteractable(bool interactable)
        {
            // Only blocks input; the strip stays visible and its alpha is not changed.
            canvasGroup.interactable = interactable;
        }

        public void SelectButton(BottomButtonSelectionOption buttomButtonToSelect)
        {
            HighlightableButton selectedButton = null;

            // Example: CAMERA picks highlightableButtons[2]; NONE and DONT_TOUCH both leave
            // selectedButton null, but only NONE reaches the highlighter and clears it.
            switch (buttomButtonToSelect)
            {
                case BottomButtonSelectionOption.NONE:
                    selectedButton = null;
                    break;
                case BottomButtonSelectionOption.CATALOG:
                    selectedButton = highlightableButtons[0];
                    break;
                case BottomButtonSelectionOption.HOME:
                    selectedButton = highlightableButtons[1];
                    break;
                case BottomButtonSelectionOption.CAMERA:
                    selectedButton = highlightableButtons[2];
                    break;
                case BottomButtonSelectionOption.SETTINGS:
                    selectedButton = highlightableButtons[3];
                    break;
            }

            if (buttomButtonToSelect != BottomButtonSelectionOption.DONT_TOUCH)
            {
                highlighter.Highlight(selectedButton);
            }
        }

        #endregion
    }
}
