using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace LEGO.ModelSDK.Assets
{
    /// <summary>
    /// A video clip downloaded as raw bundle bytes, written to a file, and loaded from there.
    /// </summary>
    public sealed class VideoAsset : BundleAsset
    {
        private static readonly string VIDEO_ASSET_NAME = "LEGO1080p_exported.mp4";
        private AssetBundle _bundle;

        public VideoClip Clip { get; private set; }

        public VideoAsset(AssetArgs args, AssetBundle assetBundle = null) : base(args, assetBundle)
        {
            if (assetBundle != null)
            {
                OnFinishedSuccessful();
            }
        }
        public override void CreateRequest(string url)
        {
            WebRequest = UnityWebRequest.Get(url);
            WebRequest.downloadHandler = new DownloadHandlerBuffer();
        }

        public override bool OnFinishedSuccessful()
        {
            // Every load uses the same file path, so a later download replaces the file of an
            // earlier one.
            var file = Application.persistentDataPath + "/tempvideoasset";
            System.IO.File.WriteAllBytes(file, WebRequest.downloadHandler.data);

            _bundle = AssetBundle.LoadFromFile(file);
            // The clip must be stored in the bundle under exactly this asset name, or Clip stays
            // null while the method still returns true.
            Clip = _bundle.LoadAsset<VideoClip>(VIDEO_ASSET_NAME);

            return true;
        }

        public override void UnloadResources()
        {
            if (_bundle != null)
                _bundle.Unload(true);
        }

        public override byte[] GetPostData()
        {
            throw new NotSupportedException();
        }
    }
}
