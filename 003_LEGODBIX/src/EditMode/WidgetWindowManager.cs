/*
 * Lets the user size the widget window as fractions of the canvas. Width comes from a percentage
 * dropdown; height comes either from its own dropdown or from the width through a chosen aspect
 * ratio. Each change updates Size and raises WindowResizedEvent with the normalised width and
 * height. Awake fills the dropdowns and then calls Init, which sets the defaults without raising
 * the event.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class WidgetWindowManager : MonoBehaviour
    {
        /// <summary>
        /// Both values are fractions of the canvas size, not pixels.
        /// </summary>
        public delegate void WindowResizedHandler(float newWidth, float newHeight);

        public event WindowResizedHandler WindowResizedEvent;

        [Header("References")]
        [SerializeField] public TMP_Dropdown widthDropDown = null;

        [SerializeField] public ToggleC heightToggle = null;
        [SerializeField] public ToggleC aspectRatioToggle = null;
        [SerializeField] public TMP_Dropdown heightDropDown = null;
        [SerializeField] public TMP_Dropdown aspectRatioDropDown = null;

        private int _widthDefaultSelectedOption;
        private int _heightDefaultSelectedOption;
        private int _aspectRatioDefaultSelectedOption;
        
        private Vector2 _size = Vector2.zero;
        /// <summary>
        /// Normalised value for each dropdown index: index i holds (i + 1) × 0.05, so 20 entries
        /// from 0.05 to 1.
        /// </summary>
        private readonly List<float> _sizeValues = new List<float>();

        private const string AR1ON1 = "1:1";
        private const string AR3ON4 = "3:4";
        private const string AR4ON3 = "4:3";
        private const string AR9ON16 = "9:16";
        private const string AR16ON9 = "16:9";

        /// <summary>
        /// The order must match PayAttention.WindowAspectRatio, because dropdown indexes are cast
        /// straight to that enum.
        /// </summary>
        private readonly List<string> _aspectRatioOptions = new List<string>
        {
            AR1ON1,
            AR3ON4,
            AR4ON3,
            AR9ON16,
            AR16ON9
        };

        public Vector2 Size => _size;
        public float Width => _size.x;
        public float Height => _size.y;

        public bool UseAspectRatio { get; private set; }

        public PayAttention.WindowAspectRatio WindowAspectRatio { get; private set; }

        private void Awake()
        {
            heightToggle.onValueChanged.AddListener(HeightToggleCallback);
            aspectRatioToggle.onValueChanged.AddListener(AspectRatioToggleCallback);

            var valuesToPercentages = new List<string>();
            for (var i = 5; i <= 100; i += 5)
            {
                //Populate percentages
                valuesToPercentages.Add(i + "%");
                //Populate normalized values
                _sizeValues.Add((i / 100f));
            }

            // 20 options / 4 = index 5, so width and height both default to 30% (0.3).
            _widthDefaultSelectedOption = valuesToPercentages.Count / 4;
            _heightDefaultSelectedOption = valuesToPercentages.Count / 4;
            _aspectRatioDefaultSelectedOption = 0;

            widthDropDown.AddOptions(valuesToPercentages);
            widthDropDown.onValueChanged.AddListener(WidthChangedCallback);

            heightDropDown.AddOptions(valuesToPercentages);
            heightDropDown.onValueChanged.AddListener(HeightChangedCallback);

            aspectRatioDropDown.AddOptions(_aspectRatioOptions);
            aspectRatioDropDown.onValueChanged.AddListener(AspectRatioChangedCallback);

            Init();
        }

        private void OnDestroy()
        {
            heightToggle.onValueChanged.RemoveAllListeners();
            aspectRatioToggle.onValueChanged.RemoveAllListeners();
            widthDropDown.onValueChanged.RemoveAllListeners();
            heightDropDown.onValueChanged.RemoveAllListeners();
            aspectRatioDropDown.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// SetValueWithoutNotify keeps the dropdown callbacks from firing, so Size is written
        /// directly here; calling Init again restores these defaults.
        /// </summary>
        public void Init()
        {
            widthDropDown.SetValueWithoutNotify(_widthDefaultSelectedOption);
            heightDropDown.SetValueWithoutNotify(_heightDefaultSelectedOption);
            aspectRatioDropDown.SetValueWithoutNotify(_aspectRatioDefaultSelectedOption);
            WindowAspectRatio = (PayAttention.WindowAspectRatio)_aspectRatioDefaultSelectedOption;
            heightToggle.ToggleOn(true);

            _size.x = _sizeValues[_widthDefaultSelectedOption];
            _size.y = _sizeValues[_heightDefaultSelectedOption];
        }

        /// <summary>
        /// When enabled, the height and aspect-ratio dropdowns become interactable only if their
        /// toggles are on; when disabled, every control is turned off.
        /// </summary>
        public void SetInteractable(bool on)
        {
            widthDropDown.interactable = on;
            heightToggle.interactable = on;
            aspectRatioToggle.interactable = on;

            if (on)
            {
                heightDropDown.interactable = heightToggle.IsOn;
                aspectRatioDropDown.interactable = aspectRatioToggle.IsOn;
            }
            else
            {
                heightDropDown.interactable = false;
                aspectRatioDropDown.interactable = false;
            }
        }
        
        /// <summary>
        /// Turning it on recomputes the height from the current width and ratio; turning it off
        /// leaves the last height until another control changes it.
        /// </summary>
        private void AspectRatioToggleCallback(bool isOn)
        {
            UseAspectRatio = isOn;
            aspectRatioDropDown.interactable = isOn;

            if (isOn)
            {
                _size.y = GetHeightFromAspectRatio(WindowAspectRatio);
                WindowResizedEvent?.Invoke(_size.x, _size.y);
            }
        }

        /// <summary>
        /// Turning it on takes the height back from the height dropdown's current index.
        /// </summary>
        private void HeightToggleCallback(bool isOn)
        {
            heightDropDown.interactable = isOn;

            if (isOn)
            {
                _size.y = _sizeValues[heightDropDown.value];
                WindowResizedEvent?.Invoke(_size.x, _size.y);
            }
        }

        /// <summary>
        /// While an aspect ratio is in use, the height follows the new width.
        /// </summary>
        private void WidthChangedCallback(int value)
        {
            _size.x = _sizeValues[value];

            if(UseAspectRatio)
            {
                _size.y = GetHeightFromAspectRatio(WindowAspectRatio);
            }

            WindowResizedEvent?.Invoke(_size.x, _size.y);
        }

        /// <summary>
        /// Sets the height even while an aspect ratio is in use; the next width or ratio change
        /// overwrites it.
        /// </summary>
        private void HeightChangedCallback(int value)
        {
            _size.y = _sizeValues[value];

            WindowResizedEvent?.Invoke(_size.x, _size.y);
        }

        /// <summary>
        /// The height is recomputed whenever a ratio is picked, whether or not the aspect-ratio
        /// toggle is on.
        /// </summary>
        private void AspectRatioChangedCallback(int value)
        {
            WindowAspectRatio = (PayAttention.WindowAspectRatio)value;

            _size.y = GetHeightFromAspectRatio(WindowAspectRatio);

            WindowResizedEvent?.Invoke(_size.x, _size.y);
        }

        /// <summary>
        /// Returns a normalised height whose pixel size is the width's pixel size times ratio on
        /// the outermost canvas. For example, on a 1920×1080 canvas with width 0.3 at 3:4: 0.3 ×
        /// 0.75 × 1920 / 1080 = 0.4, which is 576 px wide and 432 px tall. The result is not
        /// limited to 1; width 1 at 16:9 gives about 3.16.
        /// </summary>
        private float GetHeightFromAspectRatio(PayAttention.WindowAspectRatio windowAspectRatio)
        {
            //Assuming at least one parent is a canvas, the widget cannot be instantiated outside a "bigger" canvas in order for this to work.
            var parentCanvas = GetComponentsInParent<Canvas>();
            // GetComponentsInParent lists the nearest canvas first, so the last element is the
            // outermost canvas.
            var canvasRect = parentCanvas[parentCanvas.Length - 1].GetComponent<RectTransform>().rect;

            var ratio = 1f;

            // 1:1 and any value not listed keep a ratio of 1.
            switch (windowAspectRatio)
            {
                case PayAttention.WindowAspectRatio.Ratio1ON1:
                    break;
                case PayAttention.WindowAspectRatio.Ratio3ON4:
                    ratio = 0.75f;
                    break;
                case PayAttention.WindowAspectRatio.Ratio4ON3:
                    ratio = 1.3333334f;
                    break;
                case PayAttention.WindowAspectRatio.Ratio9ON16:
                    ratio = 0.5625f;
                    break;
                case PayAttention.WindowAspectRatio.Ratio16ON9:
                    ratio = 1.7777778f;
                    break;
            }

            return _size.x * ratio * canvasRect.width / canvasRect.height;
        }
    }
}
