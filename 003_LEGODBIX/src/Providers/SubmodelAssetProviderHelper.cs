/*
 * Loads a SKU's submodel XML through AssetFactory<XmlLoader>. absPath is read as a full URL for
 * Web and as a path relative to the SKU folder otherwise. The streaming branch rewrites the
 * extension before building its path, the Filesystem branch builds a relative SKUs path and loads
 * it with the Resources method, and Web adds only the auth header.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class SubmodelAssetProviderHelper
    {
        public static Asset GetAsset(string absPath, string skuID, LoadMethod loadMethod)
        {
            switch (loadMethod)
            {
                case LoadMethod.Web:
                    return LoadFromWeb(absPath);
                case LoadMethod.Resources:
                    throw new System.NotSupportedException();
                case LoadMethod.Filesystem:
                    return LoadFromFilesystem(absPath, skuID);
                case LoadMethod.StreamingAssets:
                    return LoadFromStreamingAssets(absPath, skuID);
                default:
                    return null;
            }
        }
        private static Asset LoadFromStreamingAssets(string absPath, string skuID)
        {
            // string.Replace changes every ".lxfml" in the path, not just a trailing one, so
            // "a.lxfml" becomes "a.xml".
            absPath = absPath.Replace(".lxfml", ".xml");

            var folder = Path.Combine(Application.streamingAssetsPath, "Skus", skuID);

            var args = new AssetArgs
            {
                FullUrl = System.IO.Path.Combine(folder, absPath),
            };

            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromFilesystem(string absPath, string skuID)
        {
            // FullUrl stays relative, for example SKUs/12345/absPath, with no data-folder prefix.
            var cleanedPath = "SKUs" + Path.DirectorySeparatorChar + skuID;

            var args = new AssetArgs
            {
                FullUrl = Path.Combine(cleanedPath, absPath)
            };
            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Resources);
        }

        private static Asset LoadFromWeb(string absPath)
        {
            var args = new AssetArgs
            {
                FullUrl = absPath,
                CustomHeaders = AssetProvider.GetAuthHeader()
            };
            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Web);
        }
    }
}
