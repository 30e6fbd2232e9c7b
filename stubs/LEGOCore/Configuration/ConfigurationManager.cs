// Stand-in for LEGO.Core.Configuration (ConfigurationManager, ApplicationConfiguration, ApplicationConfigurationGuard): the SDK's application configuration download, written for this project's callers.
using System;
using System.Collections.Generic;
using LEGO.Core.IO;
using LEGO.Core.Network;
using LEGO.Core.ProductRegistration;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.Core.Configuration
{
    /// <summary>
    /// The application configuration, a JSON object such as
    /// {"Endpoints": {"productregistration": "https://..."}}.
    /// </summary>
    [Serializable]
    public class ApplicationConfiguration
    {
        public Dictionary<string, string> Endpoints = new Dictionary<string, string>();
    }

    /// <summary>
    /// Downloads the application configuration from the ResourcesManager's URL, with the
    /// platform and culture as query parameters. A downloaded configuration is kept in the
    /// settings storage, and a failed download leaves the last kept one (an empty one on a first
    /// start) in applicationConfiguration.
    /// </summary>
    public class ConfigurationManager
    {
        public const string StorageKey = "LEGO.Core.Configuration.ApplicationConfiguration";

        public event Action<ApplicationConfiguration> ApplicationConfigurationChanged;
        public event Action ApplicationConfigurationDownloadError;

        public ApplicationConfiguration applicationConfiguration;

        private readonly ResourcesManager resourcesManager;
        private readonly ISettingsStorage storage;

        public ConfigurationManager(INetworkManager networkManager, ResourcesManager resourcesManager, ISettingsStorage storage)
        {
            this.resourcesManager = resourcesManager;
            this.storage = storage;
            applicationConfiguration = Parse(storage.HasKey(StorageKey) ? storage.GetString(StorageKey) : null) ??
                                       new ApplicationConfiguration();
        }

        public void UpdateConfigurations()
        {
            string platform = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
            string url = resourcesManager.CoreConfiguration.ApplicationConfigurationURL + "?platform=" + platform +
                         "&culture=" + ProductRegistrationChinaService.Culture();

            UnityWebRequest request = UnityWebRequest.Get(url);
            request.SendWebRequest().completed += operation =>
            {
                ApplicationConfiguration downloaded = null;
                string json = null;
                if (!request.isNetworkError && !request.isHttpError)
                {
                    json = request.downloadHandler.text;
                    downloaded = Parse(json);
                }
                request.Dispose();

                if (downloaded == null)
                {
                    Debug.Log("Application configuration download failed: " + url);
                    ApplicationConfigurationDownloadError?.Invoke();
                    return;
                }

                applicationConfiguration = downloaded;
                storage.SetString(StorageKey, json);
                storage.Save();
                ApplicationConfigurationChanged?.Invoke(downloaded);
            };
        }

        private static ApplicationConfiguration Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                var configuration = JsonConvert.DeserializeObject<ApplicationConfiguration>(json);
                if (configuration != null && configuration.Endpoints == null)
                {
                    configuration.Endpoints = new Dictionary<string, string>();
                }
                return configuration;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A guard on a ConfigurationManager's configuration; no caller asks it anything.
    /// </summary>
    public class ApplicationConfigurationGuard
    {
        public ApplicationConfigurationGuard(ConfigurationManager configurationManager)
        {
        }
    }
}
