// Stand-in for LEGO.LEGOID.ISession/Session and LEGO.Core.Authentication (IAuthenticationProvider, AuthenticationProvider): sign-in, a plain stand-in where nobody signs in.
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
        public Session(IHTTPService httpService, SessionSettings sessionSettings, ConfigurationManager configurationManager,
            LEGOIDSettings legoIdSettings, ISettingsStorage storage)
        {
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
        public AuthenticationProvider(ISession session, ISettingsStorage storage)
        {
        }
    }
}
