/*
 * Returns the asset for the manifest XML. Every real load method goes through the same path: use
 * the cached XML string if it is non-empty, or otherwise download it from the manifest endpoint
 * with the auth header. An unlisted method returns null.
 */
using LEGO.ModelSDK.Assets;

namespace LEGO.ModelSDK.Providers
{
    public class BaseManifestProviderHelper
    {
        public static Asset GetAsset(string manifestXml, LoadMethod loadMethod, Storage.BaseEndpoints baseEndpoints)
        {
            // The manifest always comes from the cache or the web, whichever local load method is
            // asked for.
            switch(loadMethod)
            {
                case LoadMethod.WEB:
                case LoadMethod.RESOURCES:
                case LoadMethod.FILESYSTEM:
                case LoadMethod.STREAMING_ASSETS:
                    return LoadFromWeb(manifestXml, baseEndpoints);
            }
            return null;
        }

        static Asset LoadFromWeb(string manifestXml, Storage.BaseEndpoints baseEndpoints)
        {
            Asset manifestAsset = default(Asset);

            // Use the cached manifest if there is one
            if (!string.IsNullOrEmpty(manifestXml))
            {
                // The cached XML is wrapped straight away, with no network request.
                manifestAsset = new XmlAsset(null, manifestXml);
            }

            // Otherwise, download the manifest from the backend
            if (manifestAsset == null)
            {
                var loader = AssetFactory<XmlLoader>.Create(new AssetArgs
                {
                    FullUrl = baseEndpoints.ManifestEndpoint,
                    PreferredResponseType = ResponseRequest.XML,
                    CustomHeaders = AssetProvider.GetAuthHeader()
                }, LoadMethod.WEB);
                manifestAsset = loader;
            }
            return manifestAsset;
        }
    }
}
