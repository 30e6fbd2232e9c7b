/*
 * Resolves a SKU's video-texture path to an asset loaded by TextureLoader. Web treats absPath as a
 * full URL and adds the auth header and SaveToDisk. Filesystem and StreamingAssets join absPath
 * under the SKU's folder, Resources throws NotSupportedException, and unknown methods give null.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class PathVideoTextureAssetProviderHelper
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
            // With skuID "12345" the file is <dataPath>/OfflineFiles/SKUs/12345/absPath.
            var cleanedPath = "SKUs" + Path.DirectorySeparatorChar + skuID;
            var args = new AssetArgs
            {
                FullUrl = Path.Combine(Application.dataPath, "OfflineFiles", cleanedPath, absPath),
            };

            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Filesystem);
        }

        private static Asset LoadFromStreamingAssets(string absPath, string skuID)
        {
            var folder = Path.Combine(Application.streamingAssetsPath, "Skus", skuID);
            // Unlike the streaming branch of PathTextureAssetProviderHelper, SaveToDisk is not set
            // here, and the file is requested with the Web method.
            var args = new AssetArgs
            {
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
