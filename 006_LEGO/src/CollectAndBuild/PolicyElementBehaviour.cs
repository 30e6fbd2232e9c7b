/*
 * Shows one legal policy in a shared contents panel when its button is pressed. The localized
 * title is cached on enable and refreshed through the language-changed event, while the body is
 * fetched fresh on every open. ButtonOpenContents switches the PoliciesController's panels, passes
 * on the font-policy flag, fills the title, text and icon, then forces a layout rebuild.
 */
using System.Text;
using LEGO.Core.Localization;
using LEGO.Core.Legal;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LEGO.CollectAndBuild
{
	public class PolicyElementBehaviour : MonoBehaviour
    {
		/// <summary>
		/// Also used as an index into PolicyIcons, so that array must be ordered by the enum's
		/// integer values.
		/// </summary>
		public PolicyType Type;
        [SerializeField] TextMeshProUGUI titleInContentsText;
        string title;
        [SerializeField] TextMeshProUGUI PolicyContentsText;
        [SerializeField]  Image Icon;
        [SerializeField] PoliciesController panelPoliciesController;

        [SerializeField] RectTransform Content;

        public bool isFontPolicyContent;

        void Start()
        {
            title = LocalizationManager.Instance.GetPolicyTitle(Type);
        }

        private void OnEnable()
        {
            LocalizationManager.Instance.OnLanguageChangedEvent += LanguageChangedCallback;
            title = LocalizationManager.Instance.GetPolicyTitle(Type);
        }

        private void OnDisable()
        {
            LocalizationManager.Instance.OnLanguageChangedEvent -= LanguageChangedCallback;
        }
        /// <summary>
        /// Subscribed in OnEnable and removed in OnDisable, so only an enabled element follows
        /// language changes.
        /// </summary>
        public void LanguageChangedCallback(Locale locale) 
        {
            title = LocalizationManager.Instance.GetPolicyTitle(Type);
		}

        public void ButtonOpenContents()
        {
            panelPoliciesController.ResetContentScrollPosition();
            panelPoliciesController.PanelPolicyContents.SetActive(true);
            panelPoliciesController.PanelFontsPolicies.SetActive(false);
            panelPoliciesController.PanelSettingsContainer.SetActive(false);
            panelPoliciesController.IsFontPolicyContent = isFontPolicyContent;

            panelPoliciesController.ShowBottomBar(false);

            titleInContentsText.text = title;

            var list = LocalizationManager.Instance.GetPolicyBody(Type);
            var body = new StringBuilder();
            // Every paragraph, the last included, gets a trailing newline: ["A", "B"] becomes
            // "A\nB\n".
            foreach (string paragraph in list)
            {
                body.Append(paragraph + "\n");
            }
            PolicyContentsText.text = body.ToString();
            Icon.sprite = panelPoliciesController.PolicyIcons[(int)Type];
            // Rebuilds at once so the content rect is sized to the new text in this frame rather
            // than at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Content);       
        }
	}
}
