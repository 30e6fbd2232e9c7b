// Stand-in for LEGO.Tracking (ITrackingService, TrackingService): the SDK's analytics, a plain stand-in that sends nothing.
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

    /// <summary>Takes the tracked events and sends nothing.</summary>
    public class TrackingService : ITrackingService
    {
        public TrackingService(INetworkManager networkManager, ConfigurationManager configurationManager,
            IAuthenticationProvider authenticationProvider, ILifeCycleService lifeCycleService, HubInfo hubInfo, bool enabled)
        {
        }

        public void TrackNavigation(string pageName)
        {
        }

        public void TrackCustom(string eventName, Dictionary<string, string> properties)
        {
        }
    }
}
