// Stand-in for LEGO.Core.Network (INetworkManager, NetworkManager, IHTTPService): the SDK's HTTP front, a plain stand-in that sends nothing.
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
        public void SetAuthentificationProvider(IAuthenticationProvider provider)
        {
        }
    }

    public class NetworkManager : INetworkManager
    {
        public IHTTPService HTTPService { get; } = new HTTPService();

        public NetworkManager(bool verboseLogging)
        {
        }
    }
}
