/*
 * Shows a dialog that starts with a loading indicator and, once SetThemesCount supplies a theme
 * count, switches to a localized message with an estimated download size and an OK button. The
 * loadingIndicatorAnimation flag remembers which of the two states Show should restore.
 */
using System;
using TMPro;
using UnityEngine;
using LEGO.Core.Localization;

namespace LEGO.CollectAndBuild
{
    public class AdditionalDownloadsDialog : MonoBehaviour
    {
        public TextMeshProUGUI dialogMessage;
        public GameObject loadingIndicator;
        public GameObject okButton;

        float sizePerTheme = 0.15f; //MB
        bool loadingIndicatorAnimation = true;

        public void Show(bool on)
        {
            gameObject.SetActive(on);
            // Restores the state last reached: the spinner until SetThemesCount has run, and the
            // OK button after it.
            loadingIndicator.SetActive(loadingIndicatorAnimation);
            okButton.SetActive(!loadingIndicatorAnimation);
        }

        public void SetThemesCount(int themesNo)
        {
            // The estimate is 1 MB plus sizePerTheme for each theme, rounded to one decimal: 10
            // themes give 10 * 0.15 + 1 = 2.5 MB.
            string sizeMB = Math.Round(themesNo * sizePerTheme + 1, 1).ToString() + " MB";
            string dlgMessage = LocalizationManager.Instance.GetText("ExtraDownload/Message");
            TMProUtils._SetTextWithStyle(dialogMessage, string.Format(dlgMessage, sizeMB), LocalizeAndStyle.TMProStyle.H5);
            loadingIndicatorAnimation = false;
            loadingIndicator.SetActive(false);
            okButton.SetActive(true);
        }

    }
}
