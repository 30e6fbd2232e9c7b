/*
 * Turns six axis buttons into movement deltas scaled by a step size. The step comes from either a
 * LEGO-unit dropdown or world-unit toggles, depending on the unit-type dropdown. Every listener
 * updates the shared _multiplier, which move clicks read when they fire. SetDefaultValues selects
 * the 10X world toggle, unit type 0 and LEGO index 3.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class PositioningManager : MonoBehaviour
    {
        public delegate void MoveHandler(Vector3 delta);

        [UnityEngine.Header("References")]
        [SerializeField]
        private TMP_Dropdown unitTypeSelector;

        [SerializeField]
        private TMP_Dropdown legoMultiplier;

        [SerializeField]
        private ToggleGroupC worldMultiplier;

        [SerializeField]
        private ToggleC multiplier1X;

        [SerializeField]
        private ToggleC multiplier10X;

        [SerializeField]
        private ToggleC multiplier100X;

        [SerializeField]
        private Button xMinus;

        [SerializeField]
        private Button xPlus;

        [SerializeField]
        private Button yMinus;

        [SerializeField]
        private Button yPlus;

        [SerializeField]
        private Button zMinus;

        [SerializeField]
        private Button zPlus;

        /// <summary>
        /// The current step length applied to every move. 0.8 equals _multiplierValues[3], the
        /// index SetDefaultValues gives legoMultiplier.
        /// </summary>
        private float _multiplier = 0.8f;

        /// <summary>
        /// The legoMultiplier dropdown's value is used directly as an index into this array, so the
        /// dropdown can offer at most five options.
        /// </summary>
        private float[] _multiplierValues = { 0.1f, 0.2f, 0.4f, 0.8f, 8f };

        /// <summary>
        /// Remembers the last world-unit step, so switching the unit type back to world restores it
        /// instead of keeping a LEGO step.
        /// </summary>
        private float _lastToggleMultiplier = 1f;

        public event MoveHandler MoveEvent;

        private void Start()
        {
            unitTypeSelector.onValueChanged.AddListener(UnitTypeChangedCallback);
            // The toggles report both on and off changes, and only the one turning on sets the
            // step: 1X gives 0.1, 10X gives 1, 100X gives 10.
            multiplier1X.onValueChanged.AddListener((on) => { if (on) WorldMultiplierChangedCallback(0.1f); });
            multiplier10X.onValueChanged.AddListener((on) => { if (on) WorldMultiplierChangedCallback(1f); });
            multiplier100X.onValueChanged.AddListener((on) => { if (on) WorldMultiplierChangedCallback(10f); });
            legoMultiplier.onValueChanged.AddListener(LegoMultiplierChangedCallback);

            // Each button sends a unit axis scaled by the step read at click time. Example: xPlus
            // with step 0.8 sends (0.8, 0, 0).
            xMinus.onClick.AddListener(() => { MoveEvent?.Invoke(Vector3.left * _multiplier); });
            xPlus.onClick.AddListener(() => { MoveEvent?.Invoke(Vector3.right * _multiplier); });
            yMinus.onClick.AddListener(() => { MoveEvent?.Invoke(Vector3.down * _multiplier); });
            yPlus.onClick.AddListener(() => { MoveEvent?.Invoke(Vector3.up * _multiplier); });
            zMinus.onClick.AddListener(() => { MoveEvent?.Invoke(Vector3.back * _multiplier); });
            zPlus.onClick.AddListener(() => { MoveEvent?.Invoke(Vector3.forward * _multiplier); });
        }

        private void OnDestroy()
        {
            unitTypeSelector.onValueChanged.RemoveAllListeners();
            multiplier1X.onValueChanged.RemoveAllListeners();
            multiplier10X.onValueChanged.RemoveAllListeners();
            multiplier100X.onValueChanged.RemoveAllListeners();
            legoMultiplier.onValueChanged.RemoveAllListeners();

            xMinus.onClick.RemoveAllListeners();
            xPlus.onClick.RemoveAllListeners();
            yMinus.onClick.RemoveAllListeners();
            yPlus.onClick.RemoveAllListeners();
            zMinus.onClick.RemoveAllListeners();
            zPlus.onClick.RemoveAllListeners();
        }

        public void SetDefaultValues()
        {
            worldMultiplier.Select(multiplier10X);
            unitTypeSelector.value = 0;
            legoMultiplier.value = 3;
        }

        /// <summary>
        /// Index 0 shows the LEGO dropdown and hides the world toggles, and index 1 does the
        /// reverse. Any other index hides both and uses the remembered world step. The LEGO step is
        /// read from the dropdown's value at the moment of switching.
        /// </summary>
        private void UnitTypeChangedCallback(int value)
        {
            worldMultiplier.gameObject.SetActive(value == 1);
            legoMultiplier.gameObject.SetActive(value == 0);

            _multiplier = value == 0 ? _multiplierValues[legoMultiplier.value] : _lastToggleMultiplier;
        }

        private void WorldMultiplierChangedCallback(float value)
        {
            _multiplier = value;
            _lastToggleMultiplier = value;
        }

        private void LegoMultiplierChangedCallback(int value)
        {
            _multiplier = _multiplierValues[value];
        }

        public void Clear()
        {
        }
    }
}
