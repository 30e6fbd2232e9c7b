/*
 * Greys out and locks a Button, and restores its previous look when it is enabled again. Requests
 * made before the franchise colour component first reports an image change are buffered, and the
 * last one wins. That first ImageChangedEvent applies the buffered state and unsubscribes.
 * Disabling saves the current fill and stroke colours and switches to the disabled colours and
 * alpha. Enabling puts the saved colours back with full alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class DisableButton : MonoBehaviour
    {
        #region Constants

        private const float DEFAULT_ENABLED_ALPHA = 1f;
        private const float DEFAULT_DISABLED_ALPHA = 0.6f;

        #endregion

        #region Variables

        [SerializeField] private Color disabledButtonFillColor;
        [SerializeField] private Color disabledButtonStrokeColor;
        [SerializeField] private Image fillImage = null;
        [SerializeField] private Image strokeImage = null;
        [SerializeField] private FranchisableImageColor franchiseColor = null;
        [SerializeField] private float disabledAlpha = DEFAULT_DISABLED_ALPHA;

        private Color _enabledButtonFillColor;
        private Color _enabledButtonStrokeColor;
        private bool _disabled = false;
        private Button _button;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// True from Awake until the first franchise image change, and while it is true no visual
        /// changes are made.
        /// </summary>
        private bool _waitForFranchiseColorChange;
        /// <summary>
        /// Holds the most recent request made during the wait, defaulting to enabled.
        /// </summary>
        private bool _stateWhenFranchiseColorIsChanged;
        private float _enabledAlpha = DEFAULT_ENABLED_ALPHA;

        #endregion

        #region Functions

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Requires a Button and a CanvasGroup on the same object.
            _canvasGroup = GetComponent<CanvasGroup>();

            _waitForFranchiseColorChange = true;
            _stateWhenFranchiseColorIsChanged = false;
        }

        private void Start()
        {
            // Subscribing in Start means an image change raised before Start is not seen, and the
            // button stays in waiting mode.
            franchiseColor.ImageChangedEvent += OnImageChangedEvent;
        }

        private void OnImageChangedEvent()
        {
            // One-shot: later image changes no longer reach this component.
            franchiseColor.ImageChangedEvent -= OnImageChangedEvent;

            if (_waitForFranchiseColorChange)
            {
                _waitForFranchiseColorChange = false;
                DisableButtonInteraction(_stateWhenFranchiseColorIsChanged);
            }
        }

        public void DisableButtonInteraction(bool disable)
        {
            // While waiting, only the requested state is recorded. For example, disable(true)
            // followed by disable(false) applies nothing once the colour arrives.
            if (_waitForFranchiseColorChange)
            {
                _stateWhenFranchiseColorIsChanged = disable;
                return;
            }

            // Only real state changes act, so disabling twice doesn't overwrite the saved enabled
            // colours with the disabled ones.
            if (_disabled == false && disable == true)
            {
                // The enabled fill is taken from the franchise colour component, while the enabled
                // stroke is taken from the image itself.
                _enabledButtonFillColor = franchiseColor.GetUsedColor();
                _enabledButtonStrokeColor = strokeImage.color;
                _disabled = true;
                _button.interactable = false;
                fillImage.color = disabledButtonFillColor;
                strokeImage.color = disabledButtonStrokeColor;
                _canvasGroup.alpha = disabledAlpha;
            }
            else if (disable == false && _disabled == true)
            {
                _disabled = false;
                _button.interactable = true;
                fillImage.color = _enabledButtonFillColor;
                strokeImage.color = _enabledButtonStrokeColor;
                // Re-enabling always sets alpha to 1, not to whatever alpha the CanvasGroup had
                // before it was disabled.
                _canvasGroup.alpha = _enabledAlpha;
            }
        }

        #endregion
    }
}
