/*
 * Loads a texture for a SKU through AssetFactory<TextureLoader>. absPath is a full URL for Web and
 * a path relative to the SKU folder for the local sources. Web and streaming-assets loads set
 * SaveToDisk, Web also sends the auth header, and Resources is rejected with
 * NotSupportedException.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class PathTextureAssetProviderHelper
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

        private static Asset LoadFromFilesystem(string absPath, string skuID)
        {
            // Gives a path such as <dataPath>/OfflineFiles/SKUs/12345/absPath; if absPath is
            // rooted, Path.Combine discards the earlier parts and returns absPath alone.
            var cleanedPath = "SKUs" + Path.DirectorySeparatorChar + skuID;
            var args = new AssetArgs
            {
                FullUrl = Path.Combine(Application.dataPath, "OfflineFiles", cleanedPath, absPath),
            };

            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Filesystem);
        }

        private static Asset LoadFromStreamingAssets(string absPath, string skuID)
        {
            // The streaming-assets file is requested with the Web method, with SaveToDisk set as
            // for real web loads.
            var folder = Path.Combine(Application.streamingAssetsPath, "Skus", skuID);

            var args = new AssetArgs
            {
                SaveToDisk = true,
                FullUrl = Path.Combine(folder, absPath),
            };

            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Web);
        }

        private static Asset LoadFromWeb(string absPath)
        {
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
