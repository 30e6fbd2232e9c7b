/*
 * Shows a badge with the data manager's count of recently added products and keeps it parented
 * under the HighlightableButton's active or inactive object, whichever matches the button's state.
 * The count is read again when the button changes state, and the data manager's update event
 * pushes new values while the component is enabled.
 */
using UnityEngine;
using TMPro;

namespace LEGO.CollectAndBuild
{
	public class RecentlyAddedProductsCounter : MonoBehaviour
	{
		public DataManager dataManager;
		public GameObject counterGO;
		public TextMeshProUGUI counterText;

		private HighlightableButton highlatableButton;
		private int counterValue;
		
		public void Awake()
		{
			highlatableButton = GetComponent<HighlightableButton>();
		}

		private void OnStateChangeHandler(bool obj)
		{
			int value = dataManager.GetRecentlyAddedProductsCounter();
			SetCounter(value);
		}

		void OnEnable()
		{
			highlatableButton.OnStateChange += OnStateChangeHandler;
			UpdateCounterParent();

			int counter = dataManager.GetRecentlyAddedProductsCounter();
			SetCounter(counter);

			dataManager.OnRecentlyAddedProductCounterUpdated += SetCounter;
		}

		void OnDisable()
		{
			highlatableButton.OnStateChange -= OnStateChangeHandler;
			UpdateCounterParent();

			dataManager.OnRecentlyAddedProductCounterUpdated -= SetCounter;
		}

		public void UpdateCounterParent()
		{
			// Fetched here as well because this public method may run before Awake has cached the
			// component.
			if (highlatableButton == null)
			{
				highlatableButton = GetComponent<HighlightableButton>();
			}
			
			if (highlatableButton.active)
			{
				counterGO.transform.SetParent(highlatableButton.ActiveGameObject.transform, false);
			}
			else
			{
				counterGO.transform.SetParent(highlatableButton.InactiveGameObject.transform, false);
			}
		}

		public void SetCounter(int value)
		{
			counterValue = value;	
			
			// The badge is hidden at zero or below, but its text is still updated.
			counterGO.SetActive(value > 0);
			TMProUtils._SetTextWithStyle(counterText,value.ToString(), LocalizeAndStyle.TMProStyle.Body);
			counterText.text = value.ToString();
			UpdateCounterParent();
		}
	}
}
