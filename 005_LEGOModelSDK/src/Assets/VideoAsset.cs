/*
 * Downloads a bundle holding one video clip into memory, writes it to a temporary file and loads
 * the clip named VIDEO_ASSET_NAME from it. A bundle passed to the constructor is read at once,
 * without writing a file. UnloadResources unloads that bundle along with the clip, and deletes the
 * file if one was written.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace LEGO.ModelSDK.Assets
{
    public sealed class VideoAsset : BundleAsset
    {
        private static readonly string VIDEO_ASSET_NAME = "LEGO1080p_exported.mp4";
        private AssetBundle _bundle;
        private string _file;

        public VideoClip Clip { get; private set; }

        public VideoAsset(AssetArgs args, AssetBundle assetBundle = null) : base(args, assetBundle)
        {
            if (assetBundle != null)
            {
                _bundle = assetBundle;
                // Clip stays null if the bundle has no asset with this exact name.
                Clip = _bundle.LoadAsset<VideoClip>(VIDEO_ASSET_NAME);
            }
        }
        public override void CreateRequest(string url)
        {
            WebRequest = UnityWebRequest.Get(url);
            WebRequest.downloadHandler = new DownloadHandlerBuffer();
        }

        public override bool OnFinishedSuccessful()
        {
            // Every load writes to its own file path, so a later download does not replace the
            // file of an earlier one.
            _file = Application.persistentDataPath + "/tempvideoasset" + Guid.NewGuid().ToString("N");
            // There is no try here, so a write or load failure propagates to the caller.
            System.IO.File.WriteAllBytes(_file, WebRequest.downloadHandler.data);

            _bundle = AssetBundle.LoadFromFile(_file);
            Clip = _bundle.LoadAsset<VideoClip>(VIDEO_ASSET_NAME);

            return true;
        }

        public override void UnloadResources()
        {
            // Unload(true) also destroys the clip, so Clip must not be used afterwards.
            if (_bundle != null)
                _bundle.Unload(true);
            if (_file != null)
                System.IO.File.Delete(_file);
        }

        public override byte[] GetPostData()
        {
            throw new NotSupportedException();
        }
    }
}
