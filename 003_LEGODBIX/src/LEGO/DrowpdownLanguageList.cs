/*
 * Fills a TextMeshPro dropdown with the language names from I2 Localization and records the code
 * of the selected language. Names and codes come from two separate calls and are matched by index.
 * The default selection is the first name containing "english", or else the first entry.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace LEGO
{
    public class DrowpdownLanguageList : MonoBehaviour
    {
        private TMP_Dropdown _dropdown;

        private List<string> _languageCodesList = new List<string>();
        
        private string _currentLanguageCode;

        private void Awake()
        {
            _dropdown = GetComponent<TMP_Dropdown>();

            List<string> languages = LocalizationManager.GetAllLanguages(true);
            _languageCodesList = LocalizationManager.GetAllLanguagesCode(true, true);

            _dropdown.ClearOptions();
            _dropdown.AddOptions(languages);

            _dropdown.onValueChanged.AddListener(ChangeLanguage);

            int index = 0;
            for (int i = 0; i < languages.Count; i++)
            {
                // The match ignores case and takes the first name that contains "english", e.g. a
                // name like "English (UK)" would match.
                if (languages[i].ToLower().Contains("english"))
                {
                    index = i;
                    break;
                }
            }
            // Assigning value raises onValueChanged only when it differs from the current
            // selection, so ChangeLanguage is also called directly. The bounds check guards
            // against a code list shorter than the name list.
            _dropdown.value = index;
            if (index < _languageCodesList.Count)
                ChangeLanguage(index);
        }

        private void ChangeLanguage(int arg0)
        {
            // The dropdown index is used directly as an index into the code list.
            _currentLanguageCode = _languageCodesList[arg0];
        }

        public string GetLanguage()
        {
            // Returns null if no language has been recorded yet.
            return _currentLanguageCode;
        }
    }
}
