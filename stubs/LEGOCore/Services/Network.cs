// Stand-in for LEGO.Core.Network (INetworkManager, NetworkManager, IHTTPService): the SDK's HTTP front, a plain stand-in that keeps values.
using LEGO.Core.Authentication;

namespace LEGO.Core.Network
{
    public interface IHTTPService
    {
        void SetAuthentificationProvider(IAuthenticationProvider provider);
    }

    public interface INetworkManager
    {
        IHTTPService HTTPService { get; }
    }

    public class HTTPService : IHTTPService
    {
        public IAuthenticationProvider AuthenticationProvider { get; private set; }

        public void SetAuthentificationProvider(IAuthenticationProvider provider) => AuthenticationProvider = provider;
    }

    public class NetworkManager : INetworkManager
    {
        public bool VerboseLogging { get; }

        public IHTTPService HTTPService { get; } = new HTTPService();

        public NetworkManager(bool verboseLogging)
        {
            VerboseLogging = verboseLogging;
        }
    }
}
