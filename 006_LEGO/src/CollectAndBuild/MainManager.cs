/*
 * Boots the app. Awake sets frame rate, quality, input and the initial screen state, and
 * subscribes to RemoteDataService events. Start shows the loading screen and applies the saved
 * sound setting a frame later, and progress events drive the splash bar. When the service reports
 * it is initialized, the manager hides the loading screen and forces the StateManager into its
 * initial state, first clearing the service's data if a network error was seen during loading.
 */
using System;
using System.Collections;
using LEGO.CollectAndBuild.RDS;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.Serialization;

namespace LEGO.CollectAndBuild
{
	public class MainManager : MonoBehaviour
	{
		public QRCodeDecodeController qrDecodeController;
		public ScreenManager ScreenManager;
		public StateManager stateManager;
		/// <summary>
		/// Proxy to the StateManager. Awake sets it to WELCOME, and OnInitialized enters whatever
		/// value it holds at that point.
		/// </summary>
		public StateManager.State InitialState { get { return this.stateManager.InitialState; } set { this.stateManager.InitialState = value; } }
		public static string FIRSTTIME_APPLOADED_PREFPATH = "appFirstLoadFlag";

		public GameObject qrCameraScanner;

		[SerializeField] protected RemoteDataService remoteDataService;
		public Overlay bottomBarOverlay;

		[FormerlySerializedAs("loading")] public GameObject loadingScreen;

		protected const string guidPrefPath = "appGUID";
		/// <summary>
		/// The first read creates a random GUID and stores it in PlayerPrefs; later reads return
		/// that stored value.
		/// </summary>
		public static string GUID
		{
			get
			{
				if (!PlayerPrefs.HasKey(guidPrefPath))
				{
					string uuid = Guid.NewGuid().ToString();
					PlayerPrefs.SetString(guidPrefPath, uuid);

					return uuid;
				}

				return PlayerPrefs.GetString(guidPrefPath);
			}
		}

		public SplashProgressBar progressBar;

		private bool loadErrorDuringInitialization;

		void Awake()
		{
			this.stateManager.InitialState = StateManager.State.WELCOME;
			Application.targetFrameRate = 60;
			QualitySettings.SetQualityLevel(0);
			this.ScreenManager.HideAllScreens();
			Input.multiTouchEnabled = false;

			this.qrCameraScanner.SetActive(false);
			this.bottomBarOverlay.bottomStrip.ShowHide(false);

			remoteDataService.onInitialized += OnInitialized;
			remoteDataService.onLoadThemesProgress += OnRDSInitProgress;
			remoteDataService.onNetworkConnectionError += OnNetworkConnectionErrorHandler;
		}

		private void SetSoundState()
		{
			var soundSetting = PlayerPrefsSerializer.Load<UserSettings>(new SoundSetting().featurePath);
			bool state;

			if (soundSetting == null)
			{
				// With no saved settings, sound defaults to on.
				state = true;
			}
			else
			{
				state = soundSetting.IsFeatureOn();
			}

			SoundManager.Instance.SetSoundState(state);
		}

		IEnumerator Start()
		{
			loadingScreen.SetActive(true);
			yield return null;

			SetSoundState();
		}

		/// <summary>
		/// The network error handler is removed in OnInitialized instead.
		/// </summary>
		void OnDisable()
		{
			remoteDataService.onInitialized -= OnInitialized;
			remoteDataService.onLoadThemesProgress -= OnRDSInitProgress;
		}

		private void OnRDSInitProgress(int progress, int assetsCount)
		{
			progressBar.SetProgress(progress, assetsCount);
		}

		private void OnNetworkConnectionErrorHandler()
		{
			this.loadErrorDuringInitialization = true;
		}

		private void OnInitialized()
		{
			PlayerPrefs.SetInt(FIRSTTIME_APPLOADED_PREFPATH, 1);

			if (this.loadErrorDuringInitialization)
			{
				remoteDataService.ClearData();
			}

			remoteDataService.onNetworkConnectionError -= OnNetworkConnectionErrorHandler;
			loadingScreen.SetActive(false);

			stateManager.ForceGoToState(stateManager.InitialState);
		}
	}
}
