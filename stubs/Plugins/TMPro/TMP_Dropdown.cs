// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro): a list of options with one chosen.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A dropdown. Picking an option is setting <see cref="value"/>, which is kept within the options and raises
    /// onValueChanged when it changes.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<string> m_Options = new List<string>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
