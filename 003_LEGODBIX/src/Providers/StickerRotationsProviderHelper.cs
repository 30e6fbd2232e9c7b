/*
 * Loads the sticker-rotations XML through AssetFactory<XmlLoader>, letting a non-None
 * overrideMethod replace the caller's method before dispatch. Filesystem and StreamingAssets share
 * one file under the data folder and pass their own method on to the factory. Resources uses a
 * fixed resource name, and Web fetches the configured endpoint with an XML response type and no
 * auth header.
 */
using System.IO;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
    public class StickerRotationsProviderHelper
    {
        public static Asset GetAsset(LoadMethod loadMethod, LoadMethod overrideMethod, DbixEndpoints endpoints)
        {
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
                case LoadMethod.Filesystem:
                case LoadMethod.StreamingAssets:
                    // Both cases reach LoadFromDisk, so StreamingAssets also reads
                    // <dataPath>/OfflineFiles/Text/sticker_rotations.xml, but with the
                    // StreamingAssets method.
                    return LoadFromDisk(loadMethod);
                default:
                    // With both methods None, GetAsset returns null.
                    return null;
            }
        }

        private static Asset LoadFromDisk(LoadMethod method)
        {
            var fullUrl = Path.Combine(Application.dataPath, "OfflineFiles/Text/sticker_rotations.xml");
            var args = new AssetArgs
            {
                FullUrl = fullUrl
            };
            return AssetFactory<XmlLoader>.Create(args, method);
        }

        private static Asset LoadFromResources()
        {
            var args = new AssetArgs
            {
                FullUrl = "DBIX/sticker_rotations"
            };
            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Resources);
        }

        private static Asset LoadFromWeb(DbixEndpoints endpoints)
        {
            var args = new AssetArgs
            {
                FullUrl = endpoints.StickerRotations,
                PreferredResponseType = ResponseRequest.Xml
            };

            return AssetFactory<XmlLoader>.Create(args, LoadMethod.Web);
        }
    }
}
