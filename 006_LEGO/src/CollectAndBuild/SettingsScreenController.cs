/*
 * Manages the settings screen's language toggles and sound switch. On enable it reads the current
 * locale, normalises it and marks the matching toggle, then reads the saved sound setting for the
 * switch, treating missing data as sound on. Language changes go through one method that ignores
 * unchanged or unsupported languages, so the toggle sound plays only when a change really
 * happened. Canvas pixel-perfect rendering is turned off while the screen is active and restored
 * afterwards.
 */
using LEGO.Core.Localization;
using LEGO.CollectAndBuild;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.DBIX.UI;
using LEGO.DBIX;

namespace LEGO.CollectAndBuild 
{
    public class SettingsScreenController : MonoBehaviour
    {
        private LocalizationManager localizationManager;
        public string CurrentLanguage;
        public List<Toggle> LanguagesToggles;
        
        private SoundSetting soundSetting;
        public SwitchButton soundButton;

        public Canvas canvas;
        private bool hadPixelPerfect;

        private void Awake()
        {
            localizationManager = LocalizationManager.Instance;
            soundSetting = new SoundSetting();
        }

        private void OnDisable()
        {
            canvas.pixelPerfect = hadPixelPerfect;
        }

        private void OnEnable()
        {
            // Remembered so that OnDisable restores the canvas's previous setting.
            hadPixelPerfect = canvas.pixelPerfect;
            canvas.pixelPerfect = false;

            CurrentLanguage = localizationManager.CurrentLocale.Language;

            ChangeLanguageInternally(CurrentLanguage);
            SetSoundButtonState();
        }

        private void SetSoundButtonState()
        {
            var data = PlayerPrefsSerializer.Load<UserSettings>(soundSetting.featurePath);

            bool isSoundOn = data == null || data.IsFeatureOn();
            soundButton.SetState(isSoundOn);
        }

        public void TglChangeLanguageToEnglish()
        {
            if (ChangeLanguage("en"))
            {
                PlayToggleSound("en");
            }
        }

        public void TglChangeLanguageToChinese()
        {
            if (ChangeLanguage("zh_hans"))
            {
                PlayToggleSound("zh_hans");
            }
        }

        private void PlayToggleSound(string language)
        {
            LanguagesToggles.Find(x => x.GetComponent<ToggleLanguage>().Language == language).GetComponent<SoundPlayer>().PlaySound();
        }

        public void OnSoundSwitch(bool active)
        {
            // Saved to PlayerPrefs under the same feature path that SetSoundButtonState reads, so
            // the switch shows this value on the next enable.
            soundSetting.SetFeatureOn(active);
            PlayerPrefsSerializer.Save(soundSetting.featurePath, soundSetting);
            IntegrationHubTracking.Instance.TrackCustomSoundToggled(active, true);
            SoundManager.Instance.SetSoundState(active);
        }

        private void ChangeLanguageInternally(string lang)
        {
            // Might be an issue with the server responding with the language.
            if (lang.ToLower() == "zh")
            {
                // A language reported as "zh", in any letter case, becomes "zh_hans", the code the
                // Chinese toggle uses.
                lang = "zh_hans";
            }
            // When lang equals CurrentLanguage, as on a normal enable, this returns false and
            // changes nothing, but the toggle below is still switched on.
            ChangeLanguage(lang);

            var toggle = LanguagesToggles.Find(x => x.GetComponent<ToggleLanguage>().Language == lang);

            if (toggle != null)
            {
                toggle.isOn = true;
            }
        }

        private bool ChangeLanguage(string lang)
        {
            // Skip if it's the same
            if (lang == CurrentLanguage)
            {
                return false;
            }

            // List.Find returns the element type's default when no supported locale matches. A
            // null Language is taken as no match and leaves everything unchanged.
            var newLocale = localizationManager.SupportedLocales.Find(x => x.Language == lang);
            if (newLocale.Language == null)
            {
                return false;
            }

            localizationManager.ChangeLanguage(newLocale);

            CurrentLanguage = lang;

            IntegrationHubTracking.Instance.TrackCustomLanguageToggled(newLocale.FullLocale, true);

            return true;
        }
    }
}
