/*
 * Loads a SKU's XML recipe through AssetFactory<XmlLoader>. Local copies are named after the SKU
 * and sit in a folder of the same name. Web instead sends the SKU as the ProductNumber query to
 * the BI endpoint, with the auth header and an XML response type. Resources throws
 * NotSupportedException, and unlisted methods such as None give null.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class SkuRecipeProviderHelper
    {
        public static Asset GetAsset(string skuName, LoadMethod loadMethod, DbixEndpoints endpoints)
        {
            switch (loadMethod)
                {
                case LoadMethod.Web:
                    return LoadFromWeb(skuName, endpoints);
                case LoadMethod.Resources:
                    throw new System.NotSupportedException();
                case LoadMethod.Filesystem:
                    return LoadFromFilesystem(skuName);
                case LoadMethod.StreamingAssets:
                    return LoadFromStreamingAssets(skuName);
                default:
                    return null;
            }
        }

        private static Asset LoadFromStreamingAssets(string skuName)
        {
            var fileName = skuName + ".xml";
            // For skuName "12345" this gives <streamingAssetsPath>/Skus/12345/12345.xml, which is
            // then requested with the Web method.
            var folder = Path.Combine(Application.streamingAssetsPath, "Skus", skuName);


            var args = new AssetArgs
            {
                FullUrl = Path.Combine(folder, fileName),
            };
            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromFilesystem(string skuName)
        {
            var fileName = skuName + ".xml";
            var cleanedPath = "SKUs" + Path.DirectorySeparatorChar + skuName;
            // For skuName "12345" this gives <dataPath>/OfflineFiles/SKUs/12345/12345.xml.
            var fullUrl = Path.Combine(Application.dataPath, "OfflineFiles", cleanedPath, fileName);
            var args = new AssetArgs
            {
                FullUrl = fullUrl,
            };
            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Filesystem);
        }

        private static Asset LoadFromWeb(string skuName, DbixEndpoints endpoints)
        {
            // Only the SKU is sent as a query, unlike the step-data helpers, which also send model
            // id and revision.
            var args = new AssetArgs
            {
                FullUrl = endpoints.BIEndpoint,
                Queries = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "ProductNumber", skuName }
                },
                PreferredResponseType = ResponseRequest.Xml,
                CustomHeaders = AssetProvider.GetAuthHeader()
            };

            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Web);
        }
    }
}
