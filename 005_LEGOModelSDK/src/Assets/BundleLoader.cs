/*
 * Creates bundle assets of type T for each load method, preparing a bundle first from resources,
 * the file system or streaming assets, or leaving it null for web loads.
 */
using LEGO.ModelSDK.Providers;
using System;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public class BundleLoader<T> : ILoader where T : BundleAsset
    {
        public Asset LoadResourceAsset(AssetArgs args)
        {
            //this function doesn't work on mobile. Need to load from Streaming Asset folder path instead
            if (Application.isMobilePlatform)
            {
                LEGOLogger.LogError<System.PlatformNotSupportedException>("Cannot load asset bundles using the resource folder on mobile. Place the bundles in StreamingAssets instead");
            }
            var ab = AssetProvider.CreateResourceBundle(args.FullUrl);
            // Activator looks for a T constructor taking the args and the bundle; without one it
            // throws MissingMethodException.
            return (Activator.CreateInstance(typeof(T), args, ab) as T);
        }

        public Asset LoadFileAsset(AssetArgs args)
        {
            var ab = AssetProvider.CreateFileSystemBundle(args.FullUrl);
            return (Activator.CreateInstance(typeof(T), args, ab) as T);
        }

        public Asset LoadWebAsset(AssetArgs args)
        {
            // No bundle is given, so the asset has to get its content through its own request.
            return (Activator.CreateInstance(typeof(T), args, null) as T);
        }

        public Asset LoadStreamingFileAsset(AssetArgs args)
        {
            if (Application.isMobilePlatform)
            {
                LEGOLogger.LogError<System.InvalidOperationException>("Cannot use file system to load AssetBundles from StreamingAssets on mobile. Use WEB instead in your AssetProvider implementation");
            }
            var ab = AssetProvider.CreateStreamingFileSystemBundle(args.FullUrl);
            return (Activator.CreateInstance(typeof(T), args, ab) as T);
        }
    }
}
