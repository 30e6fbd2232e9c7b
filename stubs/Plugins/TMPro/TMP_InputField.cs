// Stand-in for TMPro.TMP_InputField (TextMesh Pro): an editable text field; the user's typing is setting text, and the
// focused field has the touch keyboard open.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A text field. Typing is setting <see cref="text"/>: the characters that the content type does not allow
    /// are dropped, and a changed value raises onValueChanged. A click selects and focuses the field.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType
        {
            Standard,
            IntegerNumber
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] protected bool m_HideMobileInput;
        [SerializeField] protected bool m_OnFocusSelectAll = true;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        private TouchScreenKeyboard m_Keyboard;

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                SetText(m_Text);
            }
        }

        public TouchScreenKeyboardType keyboardType
        {
            get { return m_KeyboardType; }
            set { m_KeyboardType = value; }
        }

        public bool shouldHideMobileInput
        {
            get { return m_HideMobileInput; }
            set { m_HideMobileInput = value; }
        }

        public bool onFocusSelectAll
        {
            get { return m_OnFocusSelectAll; }
            set { m_OnFocusSelectAll = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public SelectionEvent onSelect
        {
            get { return m_OnSelect; }
        }

        /// <summary>Whether the field has the focus, with the touch keyboard open for it.</summary>
        public bool isFocused
        {
            get { return m_Keyboard != null && m_Keyboard.active; }
        }

        /// <summary>Gives an active, interactable field the focus and opens the touch keyboard for it.</summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                m_Keyboard = TouchScreenKeyboard.Open(m_Text, m_KeyboardType, true, false, false, false);
            }
        }

        /// <summary>A field turned off loses the focus, and its keyboard closes.</summary>
        protected override void OnDisable()
        {
            if (m_Keyboard != null)
            {
                m_Keyboard.active = false;
                m_Keyboard = null;
            }
            base.OnDisable();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        private void SetText(string value)
        {
            string valid = Validate(value ?? "");
            if (valid == m_Text)
            {
                return;
            }
            m_Text = valid;
            onValueChanged.Invoke(m_Text);
        }

        private string Validate(string value)
        {
            if (m_ContentType != ContentType.IntegerNumber)
            {
                return value;
            }
            var digits = new StringBuilder();
            foreach (char c in value)
            {
                if ((c >= '0' && c <= '9') || (c == '-' && digits.Length == 0))
                {
                    digits.Append(c);
                }
            }
            return digits.ToString();
        }
    }
}
