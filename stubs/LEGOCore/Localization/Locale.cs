// Stand-in for LEGO.Core.Localization.Locale, Localize, PolicyType and LanguageItem: the SDK's locale, localized label and text records, written for this project's callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.Core.Localization
{
    /// <summary>
    /// A language the app can show. Language is the app's own code ("en", "zh_hans"), Region the
    /// country ("US", "CN"); a default Locale has a null Language.
    /// </summary>
    [Serializable]
    public struct Locale
    {
        public string Language;
        public string Region;

        /// <summary>Code the content services use, for example "en-US" or "zh-CN".</summary>
        public string SiteCoreLocale;

        public Locale(string language, string region, string siteCoreLocale)
        {
            Language = language;
            Region = region;
            SiteCoreLocale = siteCoreLocale;
        }

        /// <summary>Language and region joined by an underscore, for example "en_US".</summary>
        public string FullLocale => Language + "_" + Region;
    }

    /// <summary>
    /// The texts of one language, by key ("Generic/Loading"). Named "LanguageItem_" plus the
    /// locale's FullLocale.
    /// </summary>
    public class LanguageItem : ScriptableObject
    {
        public Dictionary<string, string> texts = new Dictionary<string, string>();
    }

    /// <summary>
    /// Base of the components that show localized text on a TextMeshPro label: the label on the same
    /// object shows the text of Term in the current language, and again after each language change,
    /// before the other listeners of the change hear of it. An empty Term leaves the label as it is.
    /// </summary>
    public class Localize : MonoBehaviour
    {
        public string Term = "";

        private void Awake()
        {
            LocalizationManager.Instance.OnLanguageChangedEvent += OnLanguageChanged;
            OnLocalize();
        }

        private void Start()
        {
            OnLocalize();
        }

        private void OnDestroy()
        {
            LocalizationManager.Instance.OnLanguageChangedEvent -= OnLanguageChanged;
        }

        private void OnLanguageChanged(Locale locale)
        {
            OnLocalize();
        }

        /// <summary>Puts the text of Term on the label, unless the label already shows it (inside a style tag, say).</summary>
        public void OnLocalize()
        {
            var label = GetComponent<TMPro.TMP_Text>();
            string text = string.IsNullOrEmpty(Term) ? null : LocalizationManager.Instance.GetText(Term);
            if (label != null && text != null && !label.text.Contains(text))
            {
                label.text = text;
            }
        }
    }
}

namespace LEGO.Core.Legal
{
    /// <summary>The policies the app shows; the values index the app's policy icons.</summary>
    public enum PolicyType
    {
        Legal,
        Privacy
    }
}
