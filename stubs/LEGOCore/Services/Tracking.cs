// Stand-in for LEGO.Tracking (ITrackingService, TrackingService): the SDK's analytics, a plain stand-in that keeps the events it is given.
using System.Collections.Generic;
using LEGO.Core;
using LEGO.Core.Authentication;
using LEGO.Core.Configuration;
using LEGO.Core.LifeCycle;
using LEGO.Core.Network;

namespace LEGO.Tracking
{
    public interface ITrackingService
    {
        void TrackNavigation(string pageName);
        void TrackCustom(string eventName, Dictionary<string, string> properties);
    }

    /// <summary>
    /// Keeps the tracked events in Events, newest last, while tracking is enabled; sends nothing.
    /// </summary>
    public class TrackingService : ITrackingService
    {
        public readonly List<KeyValuePair<string, Dictionary<string, string>>> Events =
            new List<KeyValuePair<string, Dictionary<string, string>>>();

        public bool Enabled { get; }

        public TrackingService(INetworkManager networkManager, ConfigurationManager configurationManager,
            IAuthenticationProvider authenticationProvider, ILifeCycleService lifeCycleService, HubInfo hubInfo, bool enabled)
        {
            Enabled = enabled;
        }

        public void TrackNavigation(string pageName)
        {
            TrackCustom(pageName, null);
        }

        public void TrackCustom(string eventName, Dictionary<string, string> properties)
        {
            if (Enabled)
            {
                Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, properties));
            }
        }
    }
}
