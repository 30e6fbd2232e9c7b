// Stand-in for LEGO.LEGOID.ISession/Session and LEGO.Core.Authentication (IAuthenticationProvider, AuthenticationProvider): sign-in, a plain stand-in that keeps values.
using LEGO.Core;
using LEGO.Core.Configuration;
using LEGO.Core.IO;
using LEGO.Core.Network;
using LEGO.LEGOID;

namespace LEGO.LEGOID
{
    public interface ISession
    {
    }

    /// <summary>A session nobody has signed in to.</summary>
    public class Session : ISession
    {
        public IHTTPService HttpService { get; }
        public SessionSettings SessionSettings { get; }
        public ConfigurationManager ConfigurationManager { get; }
        public LEGOIDSettings LegoIdSettings { get; }
        public ISettingsStorage Storage { get; }

        public Session(IHTTPService httpService, SessionSettings sessionSettings, ConfigurationManager configurationManager,
            LEGOIDSettings legoIdSettings, ISettingsStorage storage)
        {
            HttpService = httpService;
            SessionSettings = sessionSettings;
            ConfigurationManager = configurationManager;
            LegoIdSettings = legoIdSettings;
            Storage = storage;
        }
    }
}

namespace LEGO.Core.Authentication
{
    public interface IAuthenticationProvider
    {
    }

    public class AuthenticationProvider : IAuthenticationProvider
    {
        public ISession Session { get; }
        public ISettingsStorage Storage { get; }

        public AuthenticationProvider(ISession session, ISettingsStorage storage)
        {
            Session = session;
            Storage = storage;
        }
    }
}
