/*
 * Switches among the settings, policy content and font policies panels by activating one and
 * deactivating the others. Some of these moves also show or hide the bottom strip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class PoliciesController : MonoBehaviour
	{
		[SerializeField] public GameObject PanelSettingsContainer;
		[SerializeField] public GameObject PanelPolicyContents;
		[SerializeField] public GameObject PanelFontsPolicies;
		public ScrollRect policyContentScrollRect;
		public Sprite[] PolicyIcons;
		public BottomStrip buttomStrip;
		/// <summary>
		/// Sets where ButtonBackFromPolicyContentPanel returns: the font policies panel when true,
		/// otherwise settings with the bottom bar.
		/// </summary>
		public bool IsFontPolicyContent;

		public void ButtonBackFromFontPoliciesPanel()
		{
			this.PanelPolicyContents.SetActive(false);
			this.PanelFontsPolicies.SetActive(false);
			this.PanelSettingsContainer.SetActive(true);
			ShowBottomBar(true);
		}

		public void ButtonBackFromPolicyContentPanel()
		{
			this.PanelPolicyContents.SetActive(false);

			if (IsFontPolicyContent)
			{
				this.PanelFontsPolicies.SetActive(true);
			}
			else
			{
				this.PanelSettingsContainer.SetActive(true);
				ShowBottomBar(true);
			}
		}

		void OnDisable()
		{
		}

		public void ResetContentScrollPosition()
		{
			// On a vertical ScrollRect, 1 is the top, so the content opens at its start.
			policyContentScrollRect.verticalNormalizedPosition = 1.0f;
		}

		public void GoToFontsPoliciesPanel()
		{
			this.PanelPolicyContents.SetActive(false);
			this.PanelSettingsContainer.SetActive(false);
			this.PanelFontsPolicies.SetActive(true);
			ShowBottomBar(false);
		}

		public void GoToPolicyContentPanel()
		{
			// This method and GoToSettingsPanel leave the bottom bar as it is.
			this.PanelPolicyContents.SetActive(true);
			this.PanelSettingsContainer.SetActive(false);
			this.PanelFontsPolicies.SetActive(false);
		}

		public void GoToSettingsPanel()
		{
			this.PanelPolicyContents.SetActive(false);
			this.PanelSettingsContainer.SetActive(true);
			this.PanelFontsPolicies.SetActive(false);
		}

		public void ShowBottomBar(bool show)
		{
			// A missing strip is allowed; the call is then skipped.
			if (buttomStrip != null)
			{
				buttomStrip.ShowHide(show);
			}
		}
	}
}
