// Stand-in for LEGO.Core.ResourcesManager: the SDK's settings component (configuration URL, sign-in and tracking settings), written for this project's callers.
using System;
using UnityEngine;

namespace LEGO.Core
{
    /// <summary>
    /// Settings the SDK services are built from, set on the component like any serialized field.
    /// </summary>
    public class ResourcesManager : MonoBehaviour
    {
        public CoreConfiguration CoreConfiguration = new CoreConfiguration();
        public LegoSettings LegoSettings = new LegoSettings();
        public UiConfiguration UiConfiguration = new UiConfiguration();
    }

    [Serializable]
    public class CoreConfiguration
    {
        /// <summary>Where ConfigurationManager downloads the application configuration from.</summary>
        public string ApplicationConfigurationURL = "";
    }

    [Serializable]
    public class LegoSettings
    {
        public SessionSettings sessionSettings = new SessionSettings();
        public LEGOIDSettings legoidSettings = new LEGOIDSettings();
        public HubInfo _hubInfo = new HubInfo();
    }

    [Serializable]
    public class UiConfiguration
    {
        public bool useTrackingService;
    }

    [Serializable]
    public class SessionSettings
    {
    }

    [Serializable]
    public class LEGOIDSettings
    {
    }

    /// <summary>Identifies the app to the tracking service.</summary>
    [Serializable]
    public class HubInfo
    {
    }
}
