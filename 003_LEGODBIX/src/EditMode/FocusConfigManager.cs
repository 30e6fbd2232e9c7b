/*
 * Watches one view's radius text field and create-mode toggle. Typed integers become
 * FocusRadiusChangedEvent, and disabling the object switches create mode off and hides its area
 * buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class FocusConfigManager : MonoBehaviour
    {
        public event FocusRadiusChangedHandler FocusRadiusChangedEvent;
        public delegate void FocusRadiusChangedHandler(int radius);

        [SerializeField] private ToggleC focusSelectionMode;
        [SerializeField] private TMP_InputField focusRadius;
        [SerializeField] private GameObject focusAreaButtonsContainer;

        public bool IsCreateModeEnabled => focusSelectionMode.IsOn;

        private void Awake()
        {
            focusRadius.onValueChanged.AddListener(RadiusChangedCallback);
        }

        private void OnDestroy()
        {
            focusRadius.onValueChanged.RemoveAllListeners();
        }

        private void OnEnable() => focusAreaButtonsContainer.SetActive(true);

        private void OnDisable()
        {
            // Create mode is cleared before hiding, so a hidden panel cannot leave taps still
            // creating focus areas.
            DisableCreateMode();
            focusAreaButtonsContainer.SetActive(false);
        }

        public void DisableCreateMode() => GetComponent<ToggleGroupC>().DeselectAll();

        private void RadiusChangedCallback(string input)
        {
            // Text that is not a whole number, such as "" or "12a", raises nothing, while "-5"
            // parses and is forwarded as -5.
            if(int.TryParse(input, out int radius))
                FocusRadiusChangedEvent?.Invoke(radius);
        }
    }
}
