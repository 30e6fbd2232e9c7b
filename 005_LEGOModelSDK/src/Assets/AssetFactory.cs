/*
 * Chooses which loader method creates an asset for a load method, using one loader instance per
 * loader type L that is created once and shared by all calls for that L.
 */
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public static class AssetFactory<L> where L : ILoader, new()
    {
        private static L Loader = new L();

        public static Asset Create(AssetArgs args, LoadMethod loadMethod = LoadMethod.WEB)
        {
            switch (loadMethod)
            {
                case LoadMethod.RESOURCES:
                    {
                        return Loader.LoadResourceAsset(args);
                    }
                case LoadMethod.FILESYSTEM:
                    {
                        return Loader.LoadFileAsset(args);
                    }
                case LoadMethod.WEB:
                // AssetDatabase is served the same way as WEB.
                case LoadMethod.AssetDatabase:
                    {
                        return Loader.LoadWebAsset(args);
                    }
                case LoadMethod.STREAMING_ASSETS:
                    {
                        return Loader.LoadStreamingFileAsset(args);
                    }
            }
            // A load method not listed in the switch gives null.
            return null;
        }
    }
}
