/*
 * Loads a texture for a SKU through AssetFactory<TextureLoader>. absPath is read as a full URL for
 * Web and as a path under the SKU's folder for the local sources. Only the Web branch sets
 * SaveToDisk and the auth header; Resources throws NotSupportedException and unlisted methods give
 * null.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class SkuTextureProviderHelper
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

            // Gives <streamingAssetsPath>/Skus/<skuID>/absPath, which is requested with the Web
            // method.
            var folder = Path.Combine(Application.streamingAssetsPath, "Skus", skuID);
            var args = new AssetArgs
            {
                FullUrl = Path.Combine(folder, absPath),
            };

            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromFilesystem(string absPath, string skuID)
        {
            var cleanedPath = "SKUs" + Path.DirectorySeparatorChar + skuID;

            // The nested Combine calls give the same path as one four-part Combine, for example
            // <dataPath>/OfflineFiles/SKUs/12345/absPath; a rooted absPath would replace
            // everything before it.
            var args = new AssetArgs
            {
                FullUrl = Path.Combine(Application.dataPath, Path.Combine("OfflineFiles", Path.Combine(cleanedPath, absPath)))
            };

            // This builds a full filesystem path and passes it to the Filesystem method, like the
            // other Filesystem branches.
            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Filesystem);
        }

        private static Asset LoadFromWeb(string absPath)
        {
            // absPath is used unchanged as the URL, so skuID plays no part in web loads.
            var args = new AssetArgs
            {
                FullUrl = absPath,
                SaveToDisk = true,
                CustomHeaders = AssetProvider.GetAuthHeader()
            };

            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Web);
        }
    }
}
