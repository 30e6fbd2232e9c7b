using LEGO.ModelSDK.Assets;

namespace LEGO.DBIX.Providers
{
    using System;

    /// <summary>
    /// Loads a card image from an absolute URL; only Web and AssetDatabase are handled, the other
    /// sources throw and an unknown method gives null.
    /// </summary>
    public class NPSCardProviderHelper
    {
        public static Asset GetAsset(string absPath, LoadMethod loadMethod)
        {
            switch (loadMethod) {
                case LoadMethod.Web:
                case LoadMethod.AssetDatabase:
                    return LoadFromWeb(absPath);
                case LoadMethod.Resources:
                    throw new System.NotSupportedException();
                case LoadMethod.Filesystem:
                    throw new System.NotImplementedException();
                case LoadMethod.StreamingAssets:
                    throw new System.NotSupportedException();
                default:
                    return null;
            }
        }

        private static Asset LoadFromWeb(string absPath)
        {
            var args = new AssetArgs
            {
                FullUrl = absPath,
            };
            // There is no auth header and no SaveToDisk, so the request goes out anonymously and
            // is not kept on disk.
            return AssetFactory<TextureLoader>.Create(args, LoadMethod.Web);
        }
    }
}
