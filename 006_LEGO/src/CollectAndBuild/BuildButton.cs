using UnityEngine;
using LEGO.Core.Localization;
using UnityEngine.UI;
using TMPro;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Build button which toggles its appearance depending on progress.
    /// </summary>
    public class BuildButton : MonoBehaviour
    {
        public enum State
        {
            StartBuilding,
            ContinueBuilding,
            ComingSoon
        }

        private State _state;

        /// <summary>
        /// The label used on this button.
        /// </summary>
        public TextMeshProUGUI buildButtonLabel;

        /// <summary>
        /// Image used as background for button.
        /// </summary>
        Image buttonBackground;

        /// <summary>
        /// Update the button for a change in progress.
        /// </summary>
        /// <param name="progress"></param>
        public void UpdateButtonForProgress(float progress)
        {
            // Any progress below 0.001 counts as not started, so tiny float noise near zero still
            // shows the start label.
            if (progress < 0.001f)
            {
                SetState(State.StartBuilding);
            }
            else
            {
                SetState(State.ContinueBuilding);
            }
        }

        /// <summary>
        /// Show this button.
        /// </summary>
        public void Show( bool show )
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Set this build button.
        /// </summary>
        public void SetState(State state)
        {
            _state = state;
            // The Image is looked up again on every call, so SetState works even if it runs before
            // any other setup.
            buttonBackground = GetComponent<Image>();

            switch (state)
            {
                case State.StartBuilding:
                    GetComponent<Button>().interactable = true;
                    buttonBackground.sprite = SpriteResources.Instance.sprBuildButtonGreen;
                    TMProUtils._SetTextWithStyle(buildButtonLabel, LocalizationManager.Instance.GetText("Product/StartBuilding"), LocalizeAndStyle.TMProStyle.H4_white);
                    break;
                case State.ContinueBuilding:
                    GetComponent<Button>().interactable = true;
                    buttonBackground.sprite = SpriteResources.Instance.sprBuildButtonBlue;
                    TMProUtils._SetTextWithStyle(buildButtonLabel, LocalizationManager.Instance.GetText("Product/ContinueBuilding"), LocalizeAndStyle.TMProStyle.H4_white);
                    break;
                // Coming soon disables interaction and writes the label directly, without
                // localization or a TMPro style.
                case State.ComingSoon:
                    GetComponent<Button>().interactable = false;
                    buttonBackground.sprite = SpriteResources.Instance.sprBuildButtonYellow;
                    buildButtonLabel.text = "COMING SOON";
                    break;
            }
        }

        /// <summary>
        /// Enable or disable the button component.
        /// </summary>
        public void Enable(bool enable)
        {
            // This turns the Button component on or off, unlike ComingSoon, which only clears its
            // interactable flag.
            GetComponent<Button>().enabled = enable;
        }
    }
}
