/*
 * Sets up the app's shared services once and keeps them across scene loads; the class is marked
 * with an execution order of -1000. Awake builds the network, settings, native API and
 * configuration managers, hooks Init and the error handler to the configuration download,
 * initializes localization and then starts the download. Init runs on a changed configuration or
 * as an offline fallback, builds the session, authentication, lifecycle, tracking and product
 * registration services, and sets Initialized, which DBIXIntegrationManager waits for. Without a
 * kept configuration, the user gets a retry window that repeats the download.
 */
using UnityEngine;
using LEGO.Core;
using LEGO.Tracking;
using LEGO.Core.Configuration;
using LEGO.Core.Network;
using LEGO.Core.Authentication;
using LEGO.LEGOID;
using LEGO.Core.IO;
using LEGO.Core.LifeCycle;
using System.Collections;
using LEGO.Core.Localization;
using LEGO.Core.Native;
using LEGO.Core.ProductRegistration;
using LEGO.Core.Utilities;

namespace LEGO.CollectAndBuild
{
	[ScriptExecutionOrder(-1000)]
    public class IntegrationHubManager : MonoBehaviour
	{
		/// <summary>
		/// Set by the first instance to wake; any later instance destroys its own GameObject.
		/// </summary>
		public static IntegrationHubManager Instance;
        /// <summary>
        /// Initialized becomes true at the end of Init and is never reset; Offline is set by a
        /// failed download and cleared again by Init.
        /// </summary>
        public bool Initialized { get; protected set; } = false;
        public bool Offline { get; protected set; } = false;
        protected string productRegistrationConfigurationKey = "productregistration";

		public ITrackingService trackingService;
		public INetworkManager networkManager;
		public ConfigurationManager configurationManager;
		public ISettingsStorage settingsStorage;
		public IAuthenticationProvider authenticationProvider;
		public LEGO.LEGOID.ISession session;
        public ILifeCycleService lifeCycleService;
        protected IProductRegistrationChinaService productRegistrationService;
        
        private ResourcesManager resourcesManager;

        private NativeApiFactory nativeApiFactory;
        public INativeAPI nativeAPI;

        public ApplicationConfigurationGuard applicationConfigurationGuard;

        const string DBIXConfigurationWebQA = "https://qa.services.example/api/v1/componentconfiguration";
		const string DBIXConfigurationLIVE = "https://api.services.example/prod/api/v1/componentconfiguration";

		/// <summary>
		/// The public configuration address is the live one of the two constants.
		/// </summary>
		public const string DBIXConfigurationURL = DBIXConfigurationLIVE;

        public Overlay retryPanel;
        protected string productRegistrationURL;

        [SerializeField] protected AdditionalDownloadsDialog extraDownloadsDialog = null;


        /// <summary>
        /// Reads through resourcesManager, so it needs Awake to have run first.
        /// </summary>
        public string AppConfigurationURL => resourcesManager.CoreConfiguration.ApplicationConfigurationURL;
        public string ProductRegistrationURL => productRegistrationURL;
        public IProductRegistrationChinaService ProductRegistrationService
        {
            get => productRegistrationService;
            protected set => productRegistrationService = value;
        }
        
        void Awake()
		{
			if (Instance == null)
			{
				DontDestroyOnLoad(gameObject);
				Instance = this;

				resourcesManager = GetComponent<ResourcesManager>();

				networkManager = new NetworkManager(false);
				settingsStorage = new PlayerPrefsAdapter();

                nativeApiFactory = new NativeApiFactory();
                nativeAPI = nativeApiFactory.GetNativeApi();

                configurationManager = new ConfigurationManager(networkManager, this.resourcesManager, settingsStorage);

				// Init runs on a successful configuration download or, through
				// AppConfigDownloadError, on a failed one when a configuration is kept from an
				// earlier start.
				configurationManager.ApplicationConfigurationChanged += Init;
                // Both handlers are attached before UpdateConfigurations below, so the outcome of
                // that download reaches them.
                configurationManager.ApplicationConfigurationDownloadError += this.AppConfigDownloadError;


                this.applicationConfigurationGuard = new ApplicationConfigurationGuard(configurationManager);

                GetComponent<LocalizationManager>().Init(this.resourcesManager, this.nativeAPI, settingsStorage);

				UpdateConfigurations();
			}
            else
				Destroy(gameObject);
		}

        /// <summary>
        /// Waits frame by frame for the remote data service to exist, then fills in the dialog's
        /// theme count once it arrives through the callback.
        /// </summary>
        public IEnumerator SetAdditionalDownloadDialogTextCo(AdditionalDownloadsDialog dialog)
        {
            while (RDS.RemoteDataService.Instance == null)
            {
                yield return null;
            }

            RDS.RemoteDataService.Instance.GetThemesCount((count) => {
                dialog.SetThemesCount(count);
            });
        }

        /// <summary>
        /// Hides the extra downloads dialog and starts the configuration download again.
        /// </summary>
        public void UserConfirmedExtraDownloads()
        {
            if (extraDownloadsDialog != null)
            {
                extraDownloadsDialog.Show(false);
            }

            UpdateConfigurations();
        }

        void AppConfigDownloadError()
        {
            // Stays true until a later Init clears it.
            Offline = true;
            // Without a configuration kept from an earlier start there is no endpoint to work
            // with, so the user is asked to retry the download instead.
            if (!configurationManager.applicationConfiguration.Endpoints.ContainsKey(productRegistrationConfigurationKey))
            {
                RetryConfigDownload();
                return;
            }
            Init();
        }

        /// <summary>
        /// Extra listeners share the download error event that AppConfigDownloadError handles;
        /// removal through StopListeningToReconfigureErrors needs the same delegate instance.
        /// </summary>
        public void ListenToConfigurationErrors(System.Action listener)
        {
            this.configurationManager.ApplicationConfigurationDownloadError += listener;
        }

        public void StopListeningToReconfigureErrors(System.Action listener)
        {
            this.configurationManager.ApplicationConfigurationDownloadError -= listener;
        }

        private void RetryConfigDownload()
        {
            // The retry button reruns the download, which again ends in Init or in
            // AppConfigDownloadError.
            this.retryPanel.ShowRetryWindow(() => configurationManager.UpdateConfigurations());
        }
		
		/// <summary>
		/// Runs on every configuration change, so each call replaces the session, authentication,
		/// tracking and registration services built by the call before.
		/// </summary>
		void Init(ApplicationConfiguration newConfig = null)
		{
            session = new Session(networkManager.HTTPService, resourcesManager.LegoSettings.sessionSettings, configurationManager, resourcesManager.LegoSettings.legoidSettings, settingsStorage);

			authenticationProvider = new AuthenticationProvider(session, settingsStorage);
			// Authentication is built on this session and handed to the shared HTTP service.
			networkManager.HTTPService.SetAuthentificationProvider(authenticationProvider);

            lifeCycleService = this.gameObject.AddComponent<LifeCycleManager>();

			trackingService = new TrackingService(networkManager, configurationManager, authenticationProvider, lifeCycleService, resourcesManager.LegoSettings._hubInfo, resourcesManager.UiConfiguration.useTrackingService);
            IntegrationHubTracking.Instance.TrackingService = trackingService;

            // Reads the "productregistration" endpoint from the application configuration, the
            // downloaded one or, offline, the one kept from an earlier start.
            productRegistrationURL = configurationManager.applicationConfiguration.Endpoints[productRegistrationConfigurationKey].ToString();
            productRegistrationService = new ProductRegistrationChinaService(networkManager, session, productRegistrationURL);

			Initialized = true;
            Offline = false;

            // The remote data service is initialized only if it already exists.
            LEGO.CollectAndBuild.RDS.RemoteDataService.Instance?.Init();
        }

		public void RedeemCode(string code)
		{
			// Uses the service created in Init, so redeeming needs Initialized to be true.
			productRegistrationService.RedeemCode(code, MainManager.GUID);
		}

		public void UpdateConfigurations()
		{
			configurationManager.UpdateConfigurations();
		}
	}
}
