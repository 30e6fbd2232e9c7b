/*
 * A base asset provider that also records the configuration load method and can load LXFML
 * documents through LxfmlAssetProviderHelper with a load method chosen by the caller.
 */
using UnityEngine.Networking;
using LEGO.ModelSDK.Assets;

namespace LEGO.ModelSDK.Providers
{
    public class ModelGeneratorAssetProvider : BaseAssetProvider
    {
        public ModelGeneratorAssetProvider(LoadMethod configMethod, LoadMethod resourcesMethod, WebBackend backend, ICacheManifest manifest, Storage.BaseEndpoints endpoints, bool useBrickRevisions)
            : base(configMethod, resourcesMethod, backend, manifest, endpoints, useBrickRevisions)
        {
            ConfigurationLoadMethod = configMethod;
        }

        public Asset LxfmlAsset(string url, LoadMethod loadMethod)
        {
            return LxfmlAssetProviderHelper.GetAsset(url, loadMethod);
        }
    }
}
