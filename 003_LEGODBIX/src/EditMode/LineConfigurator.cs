/*
 * Binds a style dropdown, a numeric size field and a color dropdown to line settings, exposes them
 * as the Style, Size and Color properties, and raises an event when a control changes. Start fills
 * the dropdowns from the LineStyle enum and a fixed four-color table, then applies the defaults.
 * Dropdown indices map directly into the enum values and the color table, so option order must
 * match those arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class LineConfigurator : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private TMP_Dropdown       dropdownStyle;

        [SerializeField] private TMP_InputField     inputSize;

        [SerializeField] private TMP_Dropdown       dropdownColor;

        public delegate void StyleChangedHandler(LineStyle style);
        public event StyleChangedHandler StyleChangedEvent;

        public delegate void SizeChangedHandler(float size);
        public event SizeChangedHandler SizeChangedEvent;

        public delegate void ColorChangedHandler(Color color);
        public event ColorChangedHandler ColorChangedEvent;

        /// <summary>
        /// Colors and ColorName are parallel: index i of one names index i of the other, and the
        /// color dropdown's value indexes both.
        /// </summary>
        private static readonly Color[] Colors =
        {
            Color.red,
            Color.blue,
            Color.yellow,
            Color.green
        };

        private static readonly string[] ColorName =
        {
            "Red",
            "Blue",
            "Yellow",
            "Green"
        };

        /// <summary>
        /// DEFAULT_STYLE is an index into the LineStyle values (the second one), not an enum value;
        /// DEFAULT_COLOR selects Red.
        /// </summary>
        private const int DEFAULT_STYLE = 1;
        private const int DEFAULT_COLOR = 0;

        private void Start()
        {
            // DROPDOWN MENU STYLES
            dropdownStyle.onValueChanged.AddListener(StyleChangedCallback);
            var styleNames = (from LineStyle style
                        in Enum.GetValues(typeof(LineStyle)) select style.ToString())
                .ToList();
            dropdownStyle.ClearOptions();
            dropdownStyle.AddOptions(styleNames);
            dropdownStyle.value = DEFAULT_STYLE;

            // UI INPUT FIELD FOR THICKNESS
            inputSize.onValueChanged.AddListener(SizeChangedCallback);
            inputSize.keyboardType = TouchScreenKeyboardType.NumberPad;
            inputSize.text = $"{0.05f:0.##}";

            // DROPDOWN MENU COLORS
            dropdownColor.onValueChanged.AddListener(ColorChangedCallback);
            dropdownColor.ClearOptions();
            dropdownColor.AddOptions(ColorName.ToList());
            dropdownColor.value = DEFAULT_COLOR;
        }

        private void OnDestroy()
        {
            dropdownStyle.onValueChanged.RemoveAllListeners();
            inputSize.onValueChanged.RemoveAllListeners();
            dropdownColor.onValueChanged.RemoveAllListeners();
        }

        public void SetDefaultValues()
        {
            dropdownStyle.value = DEFAULT_STYLE;
            inputSize.text      = $"{0.05f:0.##}";
            dropdownColor.value = DEFAULT_COLOR;
        }

        /// <summary>
        /// Rebuilt on every access in Enum.GetValues order, the same order Start used for the
        /// dropdown options, so the two indices agree.
        /// </summary>
        private List<LineStyle> LineStyleValues =>
            ((LineStyle[]) Enum.GetValues(typeof(LineStyle))).ToList();

        public Color Color
        {
            get => Colors[dropdownColor.value];
            // A color not in the table falls back to Red at index 0, while for example Color.green
            // maps to index 3; matching is by exact color equality.
            set => dropdownColor.value = Colors.ToList().Contains(value) ? Colors.ToList().IndexOf(value) : DEFAULT_COLOR;
        }

        public float Size
        {
            // An empty field, or text that will not parse such as a lone "." or a comma decimal
            // in some cultures, counts as 0.05.
            get => float.TryParse(inputSize.text, out var size) ? size : 0.05f;
            // Written with at most two decimals, so setting 1.5f stores "1.5" and 0.333f stores
            // "0.33", which Size then reads back as 0.33.
            set => inputSize.text = $"{value:0.##}";
        }

        public LineStyle Style {
            get => LineStyleValues[dropdownStyle.value];
            set => dropdownStyle.value = LineStyleValues.IndexOf(value);
        }

        private void ColorChangedCallback(int index)
        {
            ColorChangedEvent?.Invoke(Colors[index]);
        }

        private void SizeChangedCallback(string value)
        {
            // Empty or unparsable text raises no event, even though the Size getter reports 0.05
            // for that same text.
            if (string.IsNullOrEmpty(value))
                return;

            if (float.TryParse(value, out var size))
                SizeChangedEvent?.Invoke(size);
        }

        private void StyleChangedCallback(int index)
        {
            StyleChangedEvent?.Invoke(LineStyleValues[index]);
        }

        public void Clear()
        {
        }
    }
}
