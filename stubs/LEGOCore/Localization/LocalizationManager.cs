// Stand-in for LEGO.Core.Localization.LocalizationManager: the SDK's language switch and text lookup, written for this project's callers.
using System;
using System.Collections.Generic;
using LEGO.Core.IO;
using LEGO.Core.Legal;
using LEGO.Core.Native;
using LEGO.Core.Utilities;
using Newtonsoft.Json;
using UnityEngine;

namespace LEGO.Core.Localization
{
    /// <summary>
    /// Holds the current locale and the texts of every supported one. The texts the app ships are
    /// JSON objects of key to text, read as TextAssets from Resources at
    /// "Localization/&lt;FullLocale&gt;" (for example Localization/en_US.json). A policy has the keys
    /// "Policy/&lt;PolicyType&gt;/Title" and "Policy/&lt;PolicyType&gt;/Body", the body's paragraphs
    /// separated by line breaks. The chosen language is kept in the settings storage.
    /// </summary>
    [ScriptExecutionOrder(-2000)]
    public class LocalizationManager : MonoBehaviour
    {
        public const string LanguageSettingKey = "LEGO.Core.Localization.Language";
        public const string ResourcesFolder = "Localization/";

        public static LocalizationManager Instance { get; private set; }

        public List<Locale> SupportedLocales = new List<Locale>
        {
            new Locale("en", "US", "en-US"),
            new Locale("zh_hans", "CN", "zh-CN")
        };

        public event Action<Locale> OnLanguageChangedEvent;

        public Locale CurrentLocale { get; private set; }

        private readonly Dictionary<string, LanguageItem> languageItems = new Dictionary<string, LanguageItem>();
        private ISettingsStorage settingsStorage;

        private void Awake()
        {
            Instance = this;
            if (CurrentLocale.Language == null && SupportedLocales.Count > 0)
            {
                CurrentLocale = SupportedLocales[0];
            }
        }

        /// <summary>
        /// Loads the texts and picks the saved language, else the device's, else the first
        /// supported one.
        /// </summary>
        public void Init(ResourcesManager resourcesManager, INativeAPI nativeAPI, ISettingsStorage storage)
        {
            Instance = this;
            settingsStorage = storage;
            languageItems.Clear();
            foreach (Locale locale in SupportedLocales)
            {
                var item = ScriptableObject.CreateInstance<LanguageItem>();
                item.name = "LanguageItem_" + locale.FullLocale;
                TextAsset asset = Resources.Load<TextAsset>(ResourcesFolder + locale.FullLocale);
                if (asset != null)
                {
                    item.texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
                }
                languageItems[locale.FullLocale] = item;
            }

            string saved = storage != null && storage.HasKey(LanguageSettingKey) ? storage.GetString(LanguageSettingKey) : null;
            Locale chosen = SupportedLocales.Find(x => x.Language == saved);
            if (chosen.Language == null && nativeAPI != null)
            {
                string device = nativeAPI.GetDeviceLocale() ?? "";
                chosen = SupportedLocales.Find(x => string.Equals(x.SiteCoreLocale, device, StringComparison.OrdinalIgnoreCase));
                if (chosen.Language == null)
                {
                    string deviceLanguage = device.Split('-', '_')[0];
                    chosen = SupportedLocales.Find(x => x.Language.Split('_')[0] == deviceLanguage);
                }
            }
            if (chosen.Language != null)
            {
                CurrentLocale = chosen;
            }
        }

        /// <summary>Switches the language, remembers it and tells the listeners.</summary>
        public void ChangeLanguage(Locale locale)
        {
            CurrentLocale = locale;
            if (settingsStorage != null)
            {
                settingsStorage.SetString(LanguageSettingKey, locale.Language);
                settingsStorage.Save();
            }
            OnLanguageChangedEvent?.Invoke(locale);
        }

        /// <summary>The text for the key in the current language; the key itself when it has none.</summary>
        public string GetText(string key)
        {
            LanguageItem item;
            string text;
            if (languageItems.TryGetValue(CurrentLocale.FullLocale, out item) && item.texts != null &&
                item.texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        public string GetPolicyTitle(PolicyType type)
        {
            return GetText("Policy/" + type + "/Title");
        }

        public List<string> GetPolicyBody(PolicyType type)
        {
            string key = "Policy/" + type + "/Body";
            string body = GetText(key);
            return body == key ? new List<string>() : new List<string>(body.Split('\n'));
        }
    }
}
