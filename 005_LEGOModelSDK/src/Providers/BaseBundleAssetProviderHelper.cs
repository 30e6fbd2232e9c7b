/*
 * Builds a loader asset for one bundle described by an (id, revision) pair, based on the bundle
 * type and the load method. GetAsset first calls PrepareUrl, which picks a folder, a
 * streaming-assets path or a web endpoint per type and may append the revision to the id. It then
 * passes that location to the loader builder for the method. Each builder fills AssetArgs
 * differently and creates a BundleLoader through AssetFactory.
 */
using System;
using System.IO;
using UnityEngine;
using LEGO.ModelSDK.Assets;
using System.Collections.Generic;

namespace LEGO.ModelSDK.Providers
{
    public class BaseBundleAssetProviderHelper
    {
        public static Asset GetAsset<T>(Tuple<string, string> description, ICacheManifest manifest, LoadMethod loadMethod, Storage.BaseEndpoints endpoints, bool useRevisions) where T : BundleAsset
        {
            // PrepareUrl runs before the method switch, so its NotSupportedException comes first.
            // For the geometry, decoration and sticker types that is what RESOURCES produces,
            // rather than the NotImplementedException below.
            string url = PrepareUrl<T>(description, loadMethod, endpoints, out string bundleId, out string revision);

            switch (loadMethod)
            {
                case LoadMethod.WEB:
                    return LoadFromWeb<T>(url, description, manifest, useRevisions);
                case LoadMethod.RESOURCES:
                    throw new NotImplementedException();
                case LoadMethod.FILESYSTEM:
                    // The bundle is the file named by the id in the type's folder.
                    return LoadFromFileSystem<T>(url, description);
                case LoadMethod.STREAMING_ASSETS:
                    // bundleId here already carries the revision suffix added by PrepareUrl.
                    return LoadFromStreamingAssets<T>(url, description, bundleId, revision);
                default:
                    return null;
            }
        }

        static string PrepareUrl<T>(Tuple<string, string> description, LoadMethod loadMethod, Storage.BaseEndpoints endpoints, out string bundleId, out string revision) where T : BundleAsset
        {
            // Only the streaming-assets paths use the platform tag, as a folder name.
            string platformTag = LEGOApplication.PlatformTag;
            bundleId = description.Item1;
            revision = description.Item2;
            string url = null;

            // Append correct path based on the LoadMethod
            if (typeof(T) == typeof(BrickGeometryAsset))
            {
                switch (loadMethod)
                {
                    case LoadMethod.FILESYSTEM:
                        url = "DBIXBrickBundles";
                        break;
                    case LoadMethod.STREAMING_ASSETS:
                        // For description ("3001", "2") this gives bundleId "3001_2" and the path
                        // streamingAssetsPath/AssetBundles/BrickGeometryAsset/<platformTag>/3001_2.
                        bundleId += "_" + revision;
                        url = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "BrickGeometryAsset", platformTag, bundleId);
                        break;
                    case LoadMethod.WEB:
                        url = endpoints.GeometryEndpoint;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            else if (typeof(T) == typeof(CompoundDecorationAsset))
            {
                switch (loadMethod)
                {
                    case LoadMethod.FILESYSTEM:
                        url = "DbixDecoBundles";
                        break;
                    case LoadMethod.STREAMING_ASSETS:
                        bundleId += "_" + revision;
                        url = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "DecorationAsset", platformTag, bundleId);
                        break;
                    case LoadMethod.WEB:
                        url = endpoints.DecorationEndpoint;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            else if (typeof(T) == typeof(StickerSheetAsset))
            {
                switch (loadMethod)
                {
                    case LoadMethod.FILESYSTEM:
                        url = "DbixStickerBundles";
                        break;
                    case LoadMethod.STREAMING_ASSETS:
                        bundleId += "_" + revision;
                        url = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "StickerSheetAsset", platformTag, bundleId);
                        break;
                    case LoadMethod.WEB:
                        url = endpoints.StickerEndpoint;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            else if (typeof(T) == typeof(VideoAsset))
            {
                switch (loadMethod)
                {
                    case LoadMethod.FILESYSTEM:
                        throw new NotImplementedException();
                    case LoadMethod.STREAMING_ASSETS:
                        // Video assets from streaming assets use the bare id as the location,
                        // without a revision suffix.
                        url = bundleId;
                        break;
                    case LoadMethod.WEB:
                        url = string.Empty;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            else
            {
                // For an unlisted type, url stays null after the error is logged.
                LEGOLogger.LogError<NotSupportedException>("Base Asset Provider does not support assets of type '{0}'", typeof(T).FullName);
            }

            return url;
        }
        /// <summary>
        /// The FILESYSTEM load carries no revision. The full path is the type folder combined with
        /// the id, for example DBIXBrickBundles/3001.
        /// </summary>
        static Asset LoadFromFileSystem<T>(string url, Tuple<string, string> description) where T : BundleAsset
        {
            Asset assetLoader = AssetFactory<BundleLoader<T>>.Create(new AssetArgs
            {
                FullUrl = Path.Combine(url, description.Item1),
                ID = description.Item1,
            }, LoadMethod.FILESYSTEM);

            return assetLoader;
        }

        /// <summary>
        /// The url is already the complete path to the bundle file, so only the id and revision are
        /// added. The loader is created with the WEB method even though it reads from streaming
        /// assets.
        /// </summary>
        static Asset LoadFromStreamingAssets<T>(string url, Tuple<string, string> description, string cacheKey, string rev) where T : BundleAsset
        {
            var loader = AssetFactory<BundleLoader<T>>.Create(new AssetArgs
            {
                FullUrl = url,
                ID = description.Item1,
                Revision = rev
            }, LoadMethod.WEB);
            return loader;
        }


        static Asset LoadFromWeb<T>(string url, Tuple<string, string> description, ICacheManifest manifest, bool useRevisions = true) where T : BundleAsset
        {
            // With useRevisions false, both the Revision argument and the "Revision" query value
            // are null.
            string revision = useRevisions ? description.Item2 : null;

            // The web request combines the endpoint with the id, adds Revision and Platform
            // queries and the auth header, and asks for an octet-stream response. The manifest is
            // passed on to the loader.
            var loader = AssetFactory<BundleLoader<T>>.Create(new AssetArgs
            {
                FullUrl = Utils.UrlCombine(url, description.Item1),
                ID = description.Item1,
                Revision = revision,
                Manifest = manifest,
                PreferredResponseType = ResponseRequest.OCTETSTREAM,
                Queries = new Dictionary<string, string>() { { "Revision", revision }, { "Platform", LEGOApplication.PlatformTag } },
                CustomHeaders = AssetProvider.GetAuthHeader()
            }, LoadMethod.WEB);
            return loader;
        }
    }
}
