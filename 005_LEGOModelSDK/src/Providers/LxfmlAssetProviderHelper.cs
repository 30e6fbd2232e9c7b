/*
 * Returns an XML loader asset for an LXFML document, based on the load method. Resources and
 * filesystem loads pass the url unchanged. Streaming assets resolve it under the streaming-assets
 * folder and load through WEB, and the web path adds an XML response type and the auth header. Any
 * other method gives null.
 */
using System.IO;
using UnityEngine;
using LEGO.ModelSDK.Assets;

namespace LEGO.ModelSDK.Providers
{
    public class LxfmlAssetProviderHelper
    {
        public static Asset GetAsset(string url, LoadMethod loadMethod)
        {
            switch (loadMethod)
            {
                case LoadMethod.WEB:
                    return LoadFromWeb(url);
                case LoadMethod.RESOURCES:
                    return LoadFromResources(url);
                case LoadMethod.FILESYSTEM:
                    return LoadFromDisk(url);
                case LoadMethod.STREAMING_ASSETS:
                    return LoadFromStreamingAssets(url);
                default:
                    return null;
            }
        }

        static Asset LoadFromResources(string url)
        {
            return AssetFactory<XmlLoader>.Create(new AssetArgs { FullUrl = url }, LoadMethod.RESOURCES);
        }

        static Asset LoadFromStreamingAssets(string url)
        {
            // For url "models/a.lxfml" this reads streamingAssetsPath/models/a.lxfml through the
            // WEB loader.
            return AssetFactory<XmlLoader>.Create(new AssetArgs { FullUrl = Path.Combine(Application.streamingAssetsPath, url) }, LoadMethod.WEB);
        }
        static Asset LoadFromDisk(string url)
        {
            return AssetFactory<XmlLoader>.Create(new AssetArgs { FullUrl = url }, LoadMethod.FILESYSTEM);
        }

        static Asset LoadFromWeb(string url)
        {
            var loader = AssetFactory<XmlLoader>.Create(new AssetArgs
            {
                FullUrl = url,
                PreferredResponseType = ResponseRequest.XML,
                CustomHeaders = AssetProvider.GetAuthHeader()
            }, LoadMethod.WEB);
            return loader;
        }
    }
}
