/*
 * Creates JsonAsset objects from resource text, file bytes or streaming-asset bytes, or creates an
 * empty one to be filled by a web request.
 */
using LEGO.ModelSDK.Providers;
using System.Text;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public class JsonLoader : ILoader
    {
        public Asset LoadResourceAsset(AssetArgs args)
        {
            var jsonAsset = Resources.Load<TextAsset>(args.FullUrl);
            if (jsonAsset != null)
            {
                return new JsonAsset(args, jsonAsset.text);
            }

            //return null to signal download
            return null;
        }

        public Asset LoadFileAsset(AssetArgs args)
        {
            // File bytes are decoded as UTF-8; missing bytes give an asset with null text rather
            // than an error.
            var bytes = AssetProvider.LoadFileBytes(args.FullUrl);
            var text = bytes != null ? Encoding.UTF8.GetString(bytes) : null;
            return new JsonAsset(args, text);
        }

        public Asset LoadWebAsset(AssetArgs args)
        {
            // No text is supplied, so content comes later from the request.
            return new JsonAsset(args);
        }

        public Asset LoadStreamingFileAsset(AssetArgs args)
        {
            var bytes = AssetProvider.LoadStreamingFile(args.FullUrl);
            var text = bytes != null ? Encoding.UTF8.GetString(bytes) : null;
            return new JsonAsset(args, text);
        }
    }
}
