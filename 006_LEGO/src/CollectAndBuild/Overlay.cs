/*
 * Shows the no-connection popup on network errors and runs a retry action from it. Errors are
 * ignored until the RemoteDataService has initialized. Each handled error restores the default
 * retry, which reconfigures the IntegrationHubManager when it is offline and otherwise re-enters
 * the current state.
 */
using LEGO.CollectAndBuild.RDS;
using UnityEngine;
using UnityEngine.Events;

namespace LEGO.CollectAndBuild
{
	public class Overlay : MonoBehaviour
	{
		public StateManager stateManager;
		public RemoteDataService remoteDataService;

		public NoInternetPopUp noInternetPopup;
		/// <summary>
		/// Retry runs this action. ShowRetryWindow replaces it, and the next handled network error
		/// resets it to DefaultRetryAction.
		/// </summary>
		public System.Action OnRetry;

		public BottomStrip bottomStrip;

		private bool remoteDataServiceInitialized;
		private bool noInternetPopupIsShowing = false;

		private void OnEnable()
		{
			remoteDataService.onNetworkConnectionError += OnNetworkConnectionErrorHandler;
			remoteDataService.onInitialized += OnRemoteDataServiceInitialized;
		}

		public void ResetDefaultRetryAction()
		{
			OnRetry = DefaultRetryAction;
		}

		private void OnRemoteDataServiceInitialized()
		{
			remoteDataServiceInitialized = true;
		}

		void DefaultRetryAction()
		{
			if (IntegrationHubManager.Instance.Offline)
			{
				noInternetPopup.Hide();
				// If reconfiguration fails, the listener unsubscribes itself and shows the popup
				// again.
				IntegrationHubManager.Instance.ListenToConfigurationErrors(ReconfigureFailListener);
				IntegrationHubManager.Instance.UpdateConfigurations();
			}
			else
			{
				if (remoteDataServiceInitialized)
				{
					stateManager.ReenterCurrentState();
				}
			}
		}

		private void ReconfigureFailListener()
		{
			IntegrationHubManager.Instance.StopListeningToReconfigureErrors(ReconfigureFailListener);
			noInternetPopup.Show();
		}

		public void ShowRetryWindow(System.Action callback)
		{
			OnRetry = callback;
			ShowWindow();
		}

		void OnDisable()
		{
			remoteDataService.onNetworkConnectionError -= OnNetworkConnectionErrorHandler;
			remoteDataService.onInitialized -= OnRemoteDataServiceInitialized;
		}

		private void OnNetworkConnectionErrorHandler()
		{
			if (!remoteDataServiceInitialized)
			{
				return;
			}

			ResetDefaultRetryAction();

			// The popup is skipped only when both the hub and the data service report offline.
			if (!IntegrationHubManager.Instance.Offline || !remoteDataService.Offline)
			{
				ShowWindow();
			}
		}

		void ShowWindow()
		{
			// A popup that is already showing is not shown again.
			if (!noInternetPopup.gameObject.activeSelf)
			{
				noInternetPopup.Show();
			}
		}

		public void Retry()
		{
			if (OnRetry == null)
			{
				ResetDefaultRetryAction();
			}

			OnRetry();
		}
	}
}
