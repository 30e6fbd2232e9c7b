/*
 * Loads the JSON kept in the DifficultStepsData folder for one model revision, choosing the source
 * by loadMethod. Local files are named modelId_revision, with ".json" added on disk and in
 * streaming assets. Web instead sends the product number, model id and revision as queries to the
 * PayAttention endpoint, with the auth header and a JSON response type. skuId is used only by Web,
 * so each local copy sits directly in the shared folder.
 */
using System.Collections.Generic;
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class PayAttentionProviderHelper
    {
        private static readonly string FOLDER = "DifficultStepsData";

        public static Asset GetAsset(string skuId, string modelId, string revision, LoadMethod loadMethod, DbixEndpoints endpoints)
        {
            switch (loadMethod)
            {
                case LoadMethod.Web:
                    return LoadFromWeb(skuId, modelId, revision, endpoints);
                case LoadMethod.Resources:
                    return LoadFromResources(modelId, revision);
                case LoadMethod.Filesystem:
                    return LoadFromFilesystem(modelId, revision);
                case LoadMethod.StreamingAssets:
                    return LoadFromStreamingAssets(modelId, revision);
                default:
                    // None and any unlisted method give null.
                    return null;
            }
        }

        private static Asset LoadFromResources(string modelId, string revision)
        {
            // For modelId "A1" and revision "3" the name is "A1_3". The Resources path has no
            // extension, and the same name becomes the asset ID.
            var fileName = string.Format("{0}_{1}", modelId, revision); ;
            var args = new AssetArgs { FullUrl = string.Format("{0}/{1}", FOLDER, fileName), ID = fileName };
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Resources);
        }

        private static Asset LoadFromFilesystem(string modelId, string revision)
        {
            var fileName = string.Format("{0}_{1}.json", modelId, revision);
            // For the example above this resolves to
            // <dataPath>/OfflineFiles/DifficultStepsData/A1_3.json.
            var folder = Path.Combine(Application.dataPath, "OfflineFiles", FOLDER);
            var fullUrl = Path.Combine(folder, fileName);
            var args = new AssetArgs { FullUrl = fullUrl };
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Filesystem);
        }

        private static Asset LoadFromStreamingAssets(string modelId, string revision)
        {
            var fileName = string.Format("{0}_{1}.json", modelId, revision);
            var folder = Path.Combine(Application.streamingAssetsPath, FOLDER);
            var url = Path.Combine(folder, fileName);
            var args = new AssetArgs { FullUrl = url };
            // The streaming-assets path is handed to the Web method, not Filesystem.
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromWeb(string skuId, string modelId, string revision, DbixEndpoints endpoints)
        {
            var args = new AssetArgs()
            {
                FullUrl = endpoints.PayAttention,
                Queries = new Dictionary<string, string>
                {
                    { "ProductNumber", skuId },
                    { "ModelId", modelId },
                    { "Revision", revision },
                },
                PreferredResponseType = ResponseRequest.Json,
                CustomHeaders = AssetProvider.GetAuthHeader()
            };

            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Web);
        }
    }
}
