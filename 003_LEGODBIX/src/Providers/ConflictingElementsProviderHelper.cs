/*
 * Loads the single conflicting-elements JSON document from one of four sources through
 * AssetFactory<JsonLoader>. GetAsset first lets a non-None overrideMethod replace the caller's
 * method, then dispatches on the result. Web adds the auth header and asks for a JSON response,
 * while the other sources use fixed paths under StreamingAssets, the data folder or Resources.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class ConflictingElementsProviderHelper
    {

        public static Asset GetAsset(LoadMethod loadMethod, LoadMethod overrideMethod, DbixEndpoints endpoints)
        {
            // None means no override, so a caller method of Web with an override of Resources
            // loads from Resources.
            if (overrideMethod != LoadMethod.None)
            {
                loadMethod = overrideMethod;
            }
            switch (loadMethod)
            {
                case LoadMethod.Web:
                    return LoadFromWeb(endpoints);
                case LoadMethod.Resources:
                    return LoadFromResources();
                case LoadMethod.StreamingAssets:
                    return LoadFromStreamingAssets();
                case LoadMethod.Filesystem:
                    // loadMethod is Filesystem at this point, so LoadFromDisk creates the asset
                    // with the Filesystem method.
                    return LoadFromDisk(loadMethod);
                default:
                    // Reached for None without an override and for unlisted methods such as
                    // AssetDatabase, which give null rather than an exception.
                    return null;
            }
        }

        private static Asset LoadFromStreamingAssets()
        {
            var fullUrl = Path.Combine(Application.streamingAssetsPath, "Text/DBIXConflictingElements.json");
            var args = new AssetArgs
            {
                FullUrl = fullUrl
            };

            // The streaming-assets path is handed to the Web method rather than Filesystem.
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromDisk(LoadMethod method)
        {
            var fullUrl = Path.Combine(Application.dataPath, "OfflineFiles/Text/DBIXConflictingElements.json");
            var args = new AssetArgs
            {
                FullUrl = fullUrl
            };
            return AssetFactory<JsonLoader>.Create(args, method);
        }

        private static Asset LoadFromResources()
        {
            var args = new AssetArgs
            {
                FullUrl = "DBIX/DBIXConflictingElements"
            };
            // The Resources name carries no extension, unlike the two disk paths.
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Resources);
        }

        private static Asset LoadFromWeb(DbixEndpoints endpoints)
        {
            var args = new AssetArgs
            {
                FullUrl = endpoints.ConflictingElements,
                PreferredResponseType = ResponseRequest.Json,
                CustomHeaders = AssetProvider.GetAuthHeader()
            };

            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Web);
        }
    }
}
