/*
 * Returns the asset that supplies the backend configuration JSON. The load method can be replaced
 * by an override, and the configured backend decides the file name or the download URL. The local
 * methods all read a file named after the config path and the backend. The web method reuses a
 * JSON string passed in before it falls back to a download. Any method that is not listed gives
 * null.
 */
using System.IO;
using UnityEngine;
using LEGO.ModelSDK.Assets;

namespace LEGO.ModelSDK.Providers
{
    public class BaseConfigurationProviderHelper
    {
        public static Asset GetAsset(string configXml, string configPath, LoadMethod loadMethod, LoadMethod overrideMethod, WebBackend backendEnvironment, Storage.BaseEndpoints endPoints)
        {
            // NONE means "no override", so the configured method is used.
            if (overrideMethod != LoadMethod.NONE)
                loadMethod = overrideMethod;

            switch (loadMethod)
            {
                case LoadMethod.WEB:
                    return LoadFromWeb(configXml, backendEnvironment, endPoints);
                case LoadMethod.RESOURCES:
                    return LoadFromResources(configPath, backendEnvironment);
                case LoadMethod.FILESYSTEM:
                    return LoadFromDisk(configPath, backendEnvironment);
                case LoadMethod.STREAMING_ASSETS:
                    return LoadFromStreamingAssets(configPath, backendEnvironment);
                default:
                    return null;
            }
        }

        static Asset LoadFromStreamingAssets(string configPath, WebBackend backendEnvironment)
        {
            // For configPath "config" and backend LIVE, this reads
            // streamingAssetsPath/config_LIVE.json through the WEB loader.
            return AssetFactory<JsonLoader>.Create(new AssetArgs { FullUrl = Path.Combine(Application.streamingAssetsPath, configPath + "_" + backendEnvironment.ToString() + ".json") }, LoadMethod.WEB);
        }
        static Asset LoadFromDisk(string configPath, WebBackend backendEnvironment)
        {
            return AssetFactory<JsonLoader>.Create(new AssetArgs { FullUrl = configPath + "_" + backendEnvironment.ToString() + ".json" }, LoadMethod.FILESYSTEM);
        }
        static Asset LoadFromResources(string configPath, WebBackend backendEnvironment)
        {
            // Unlike the disk and streaming variants, the resource name leaves out the ".json"
            // extension.
            return AssetFactory<JsonLoader>.Create(new AssetArgs { FullUrl = configPath + "_" + backendEnvironment.ToString() }, LoadMethod.RESOURCES);
        }

        static Asset LoadFromWeb(string configJson, WebBackend backendEnvironment, Storage.BaseEndpoints endPoints)
        {
            Asset assetManager = default(Asset);

            // Use the cached configuration if there is one
            if (!string.IsNullOrEmpty(configJson))
            {
                assetManager = new JsonAsset(null, configJson);
            }

            // Otherwise, download the configuration from the backend
            if (assetManager == null)
            {
                string configUrl = "";
                // A backend value not listed here leaves configUrl empty, so the request goes to
                // "/1/<platformTag>" combined onto an empty base.
                switch (backendEnvironment)
                {
                    case WebBackend.DEV:
                        configUrl = endPoints.DevConfigurationGOURL;
                        break;
                    case WebBackend.WEBQA:
                        configUrl = endPoints.QAConfigurationGOURL;
                        break;
                    case WebBackend.LIVE:
                        configUrl = endPoints.LiveConfigurationGOURL;
                        break;
                }

                var loader = AssetFactory<JsonLoader>.Create(new AssetArgs
                {
                    FullUrl = Utils.UrlCombine(configUrl, "/1/" + LEGOApplication.PlatformTag),
                    PreferredResponseType = ResponseRequest.JSON,
                }, LoadMethod.WEB);
                assetManager = loader;
            }
            return assetManager;
        }
    }
}
