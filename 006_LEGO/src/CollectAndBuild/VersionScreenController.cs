/*
 * Fills the version screen on each enable: the localized "Settings/Version" label with the app
 * version on the next line, and the DBIX version in its own field.
 */
using LEGO.Core.Localization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LEGO.CollectAndBuild 
{
    public class VersionScreenController : MonoBehaviour
    {

        public VersionInformation versionInformation;
        public TextMeshProUGUI appVersionTextfield;
        public TextMeshProUGUI dbixVersionTextfield;

        void Awake()
        {
            
        }

        private void OnEnable()
        {
            appVersionTextfield.text = LocalizationManager.Instance.GetText("Settings/Version") + "\n" + versionInformation.AppVersion;
            dbixVersionTextfield.text = versionInformation.DBIXVersion;
        }

    }
}
