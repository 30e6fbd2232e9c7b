/*
 * Shows and hides the no-connection popup. While the on-screen keyboard is open, the search field
 * is disabled, then refocused on Hide.
 */
using TMPro;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
	public class NoInternetPopUp : MonoBehaviour
	{
		[SerializeField] public BottomStrip overlay;
		public TMP_InputField searchField;

		private bool inputWasEnabled = false;

		public void Hide()
		{
			gameObject.SetActive(false);

			// Only a field that Show disabled is re-enabled.
			if (inputWasEnabled)
			{
				searchField.enabled = true;
				searchField.ActivateInputField();

				inputWasEnabled = false;
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);

			overlay.gameObject.SetActive(true);
			overlay.SelectButton(BottomStrip.BottomButtonSelectionOption.NONE);

			if (TouchScreenKeyboard.visible)
			{
				searchField.enabled = false;
				inputWasEnabled = true;
			}
		}
	}
}
