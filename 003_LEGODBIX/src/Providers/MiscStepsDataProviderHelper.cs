/*
 * Loads the misc-steps JSON for one model revision, choosing the source by loadMethod. Local files
 * are named modelId_revision, with ".json" added for disk and streaming assets. Web instead sends
 * the product number, model id and revision as query parameters to the MiscStepsData endpoint with
 * the auth header. Resources is the only source that also sets an asset ID, and the
 * streaming-assets copy is the only local one kept under a per-SKU folder.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class MiscStepsDataProviderHelper
    {
        /// <summary>
        /// Folder name shared by the Filesystem and StreamingAssets paths; the Resources path
        /// writes the same name as a literal.
        /// </summary>
        private static readonly string FOLDER = "MiscStepsData";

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
                    return LoadFromStreamingAssets(skuId, modelId, revision);
                default:
                    // Any method not handled here, including None, gives null.
                    return null;
            }
        }

        private static Asset LoadFromResources(string modelId, string revision)
        {
            var fileName = modelId + "_" + revision;
            // For modelId "A1" and revision "3" this is "MiscStepsData/A1_3", with no extension
            // and "A1_3" as the ID.
            var args = new AssetArgs { FullUrl = $"MiscStepsData/{fileName}", ID = fileName };
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Resources);
        }

        private static Asset LoadFromFilesystem(string modelId, string revision)
        {
            var fileName = modelId + "_" + revision + ".json";
            var folder = Path.Combine(Application.dataPath, "OfflineFiles", FOLDER);
            var fullUrl = Path.Combine(folder, fileName);
            var args = new AssetArgs { FullUrl = fullUrl };
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Filesystem);
        }

        private static Asset LoadFromStreamingAssets(string skuId, string modelId, string revision)
        {
            var fileName = modelId + "_" + revision + ".json";
            // Adds the SKU as a subfolder, giving for example
            // <streamingAssetsPath>/MiscStepsData/<skuId>/A1_3.json, which is then loaded with the
            // Web method.
            var folder = Path.Combine(Application.streamingAssetsPath, FOLDER, skuId);
            var url = Path.Combine(folder, fileName);

            var args = new AssetArgs
            {
                FullUrl = url,
            };
            return AssetFactory<JsonLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromWeb(string skuId, string modelId, string revision, DbixEndpoints endpoints)
        {
            var args = new AssetArgs()
            {
                FullUrl = endpoints.MiscStepsData,
                Queries = new System.Collections.Generic.Dictionary<string, string>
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
