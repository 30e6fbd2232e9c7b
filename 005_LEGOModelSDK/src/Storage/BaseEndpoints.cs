/*
 * Stores named service URLs. The decoration, geometry, sticker and manifest endpoints add fixed
 * paths to the Microservice base, which is the value registered under "dbixservice". AddEndpoint
 * can append a version suffix taken from supportedServiceVersions, which starts empty here.
 */
using LEGO.ModelSDK.Assets;
using System.Collections.Generic;

namespace LEGO.ModelSDK.Storage
{
    public class BaseEndpoints
    {
        public static readonly string PreferencesXML = "BasePrefs";

        public static readonly string VersionTXT = "BaseVersion";

        public static readonly string _serviceNode = "dbixservice";

        protected readonly Dictionary<string, string> endpoints = new Dictionary<string, string>();

        protected readonly Dictionary<string, string> supportedServiceVersions = new Dictionary<string, string>();

        public virtual string LiveConfigurationGOURL => "https://config.example/go/313";

        public virtual string QAConfigurationGOURL => "https://qa.config.example/go/313";

        public virtual string DevConfigurationGOURL => "https://dev.config.example/go/313";

        public virtual string DecorationEndpoint => Utils.UrlCombine(Microservice, "/decorations/");

        public virtual string GeometryEndpoint => Utils.UrlCombine(Microservice, "/bricks/");

        public virtual string StickerEndpoint => Utils.UrlCombine(Microservice, "/stickersheets/");

        public virtual string ManifestEndpoint => Utils.UrlCombine(Microservice, "/assetbundles/manifest");

        /// <summary>
        /// Returns an empty string until an endpoint named "dbixservice" has been added.
        /// </summary>
        public virtual string Microservice => endpoints.ContainsKey(_serviceNode) ? endpoints[_serviceNode] : "";

        public void AddEndpoint(string name, string value)
        {
            foreach (KeyValuePair<string, string> entry in supportedServiceVersions)
            {
                if (name == entry.Key && !value.Contains(entry.Value))
                {
                    endpoints[name] = value + entry.Value;
                    return;
                }
            }

            endpoints[name] = value;
        }
    }
}
