/*
 * Holds the settings every asset request needs: the load method for bundle assets, the endpoints,
 * the web backend, the brick-revision flag and a cache manifest. AssetProvider passes these to
 * BaseBundleAssetProviderHelper for bundle assets. Its static helpers build the auth header from
 * LEGOApplication.AuthToken and load AssetBundles from a Resources TextAsset, an absolute file
 * path or the streaming assets folder. BaseAssetProvider adds a second load method that covers
 * configuration and bundle-manifest assets, and hands those requests to their own helpers.
 */
using LEGO.ModelSDK.Assets;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LEGO.ModelSDK.Providers
{
    public abstract class AssetProvider
    {
        public LoadMethod BundleAssetsLoadMethod { get; private set; }

        public Storage.BaseEndpoints Endpoints { get; private set; }
        public WebBackend Environment {get; private set;}
        public bool UseBrickRevisions {get;private set;}

        /// <summary>
        /// Unlike the other properties, Manifest can be replaced after construction, and
        /// BundleAsset reads its current value on each call.
        /// </summary>
        public ICacheManifest Manifest { get; set; }
        protected AssetProvider(WebBackend environment,
                                ICacheManifest manifest,
                                LoadMethod bundleAssetsLoadMethod,
                                Storage.BaseEndpoints endpoints,
                                bool useBrickRevisions)
        {
            BundleAssetsLoadMethod = bundleAssetsLoadMethod;
            Environment = environment;
            Manifest = manifest;
            Endpoints = endpoints;
            UseBrickRevisions = useBrickRevisions;
        }

        /// <summary>
        /// useRevisions comes from the caller on each request and is not taken from the
        /// UseBrickRevisions property.
        /// </summary>
        public virtual Asset BundleAsset<T>(Tuple<string, string> description, bool useRevisions) where T : BundleAsset
        {
            return BaseBundleAssetProviderHelper.GetAsset<T>(description, Manifest, BundleAssetsLoadMethod, Endpoints, useRevisions);
        }

        /// <summary>
        /// With no token the result is an empty dictionary, not null, so callers can always merge
        /// it into their request headers.
        /// </summary>
        public static Dictionary<string, string> GetAuthHeader()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            string authTag = LEGOApplication.AuthToken;
            if (!String.IsNullOrEmpty(authTag))
            {
                headers.Add("X-LEGO-EdgeAuth", authTag);
            }

            return headers;
        }

        // Resource bundle that lives inside each LDD application as a CS reference
        // Contains all assets which would otherwise live in asset bundles on Android/WSA/iOS
        public static AssetBundle CreateResourceBundle(string path)
        {
            // The Resources entry at path must be a TextAsset that holds the raw bundle bytes;
            // those bytes are loaded from memory.
            return AssetBundle.LoadFromMemory((Resources.Load(path) as TextAsset).bytes);
        }

        public static AssetBundle CreateFileSystemBundle(string absPath)
        {
            // load asset bundles from disk
            if (!File.Exists(absPath))
            {
                Debug.LogWarning("Missing asset bundle at path -> " + absPath);
                // Returns null for a missing file, so callers must check the result before using
                // the bundle.
                return null;
            }

            // The whole file is read into a byte array first and then loaded from memory, unlike
            // the streaming variant, which loads straight from disk.
            return AssetBundle.LoadFromMemory(LoadFileBytes(absPath));
        }

        // Shared file bundle which lives in IOS and Android file locations, shared amongst all LDD applications present
        public static byte[] LoadFileBytes(string absPath)
        {
            if (!File.Exists(absPath))
            {
                return null;
            }

            FileStream fileStream = new FileStream(absPath, FileMode.Open, FileAccess.Read);
            // The buffer is sized to the file length; Convert.ToInt32 throws OverflowException for
            // files over int.MaxValue bytes.
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, Convert.ToInt32(fileStream.Length));
            fileStream.Close();

            return bytes;
        }

        // Internal only storage bundle which is packaged with the .ipa and .apk - not used (currently)
        public static AssetBundle CreateStreamingFileSystemBundle(string relPath)
        {
            // relPath is resolved under Application.streamingAssetsPath, the same way
            // LoadStreamingFile resolves it.
            return AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, relPath));
        }

        public static byte[] LoadStreamingFile(string relPath)
        {
            return LoadFileBytes(Path.Combine(Application.streamingAssetsPath, relPath));
        }
    }

    public class BaseAssetProvider : AssetProvider
    {
        /// <summary>
        /// Configuration and bundle-manifest assets use this load method, which can differ from
        /// BundleAssetsLoadMethod used for bundle assets.
        /// </summary>
        public LoadMethod ConfigurationLoadMethod { get; protected set; }

        public BaseAssetProvider(LoadMethod configMethod,
                                  LoadMethod resourcesMethod,
                                  WebBackend backend,
                                  ICacheManifest manifest,
                                  Storage.BaseEndpoints endpoints,
                                  bool useBrickRevisions)
        : base(backend, manifest, resourcesMethod, endpoints, useBrickRevisions)
        {
            ConfigurationLoadMethod = configMethod;
        }
        
        /// <summary>
        /// configurationJson, configPath and overrideMethod are passed to the helper together with
        /// ConfigurationLoadMethod; an overrideMethod of NONE is the default.
        /// </summary>
        public Asset ConfigurationAsset(string configurationJson = null, string configPath = null, LoadMethod overrideMethod = LoadMethod.NONE)
        {
            return BaseConfigurationProviderHelper.GetAsset(configurationJson, configPath, ConfigurationLoadMethod, overrideMethod, Environment, Endpoints);          
        }
        
        public Asset BundleManifestAsset(string bundleManifestXml = null)
        {
            return BaseManifestProviderHelper.GetAsset(bundleManifestXml, ConfigurationLoadMethod,Endpoints);
        }
    }
}
