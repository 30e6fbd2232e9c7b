/*
 * A two-image toggle driven by its Button: each click flips the state, swaps which image is
 * visible and raises onToggle with the new value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace LEGO.CollectAndBuild {

	[System.Serializable]
	public class FavouriteToggleEvent : UnityEvent<bool> {
	}

	public class FavouriteToggle : MonoBehaviour {

		public Image Active;
		public Image InActive;
		private bool isActive;


		public FavouriteToggleEvent onToggle;

		public void Awake() {
			Active.gameObject.SetActive(false);
			GetComponent<Button>().onClick.AddListener(Toggle);
		}

		public void Enable(bool enable) {
			GetComponent<Button>().enabled = enable;
		}

		/// <summary>
		/// Pass preventDispatch true to set the state from code without invoking the onToggle
		/// listeners.
		/// </summary>
		public void Activate(bool active, bool preventDispatch = false) {
			isActive = active;
			SetGraphics(isActive);
			if (!preventDispatch) onToggle.Invoke(isActive);
		}

		private void SetGraphics(bool active) {
			Active.gameObject.SetActive(active);
			InActive.gameObject.SetActive(!active);
		}

		public void Toggle() {
			Activate(!isActive);
		}
	}
}
