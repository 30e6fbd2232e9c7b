/*
 * Serves as the shared base for assets delivered as Unity asset bundles. CreateRequest builds the
 * bundle download. A subclass's OnFinishedSuccessful calls ReadBundle to get the bundle, either
 * from that request or from the one passed to the constructor. UnloadAssetBundle then hands the
 * asset to the DelayedBundleUnload hook, whose handler can later call Unload.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.ModelSDK.Assets
{
    public abstract class BundleAsset : Asset
    {
        /// <summary>
        /// This static hook is shared by every bundle asset; if nothing is subscribed,
        /// UnloadAssetBundle does nothing and the bundle stays loaded.
        /// </summary>
        public static Action<BundleAsset> DelayedBundleUnload;

        public AssetBundle Bundle { get; private set; }

        //should we load from cached downloaded file
        public bool TryLoadLatestFromCache { get; set; }

        protected BundleAsset(AssetArgs args, AssetBundle bundle = null) : base(args)
        {
            Bundle = bundle;
            if (bundle != null)
                EntityStatus = EntityStatus.Complete;
        }

        public abstract override bool OnFinishedSuccessful();

        public override void CreateRequest(string url)
        {
            // With a manifest, the manifest's entry for this asset goes along with the URL;
            // setting TryLoadLatestFromCache, or having no manifest, sends the URL alone.
            if (Args.Manifest != null && !TryLoadLatestFromCache)
            {
                var bundleEntry = Args.Manifest.GetBundleEntry(this);
                WebRequest = UnityWebRequestAssetBundle.GetAssetBundle(url, bundleEntry);
            }
            else
                WebRequest = UnityWebRequestAssetBundle.GetAssetBundle(url);
        }

        /// <summary>
        /// Returns true when a bundle is available, and the web request's content takes precedence
        /// over a constructor bundle. A failed unpack records errors, then logs the warning below
        /// and returns false.
        /// </summary>
        protected bool ReadBundle()
        {
            if (WebRequest != null) // on web requests set attribute
            {
                try
                {
                    Bundle = DownloadHandlerAssetBundle.GetContent(WebRequest);
                    return true;
                }
                catch
                {
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, "Can't unpack " + GetType().FullName + "asset bundle for with ID " + Args.ID);
                }
            }
            else if (Bundle != null)
            {
                return true;
            }

            LEGOLogger.LogWarning("Can't unpack '{0}' asset bundle for with ID '{1}'", GetType().FullName, Args.ID);
            return false;
        }

        protected void UnloadAssetBundle()
        {
            if (Bundle != null)
                DelayedBundleUnload?.Invoke(this);
        }

        public void Unload()
        {
            if (Bundle != null)
            {
                // Unload(false) frees the bundle but keeps objects already loaded from it, so
                // textures and meshes handed out stay usable.
                Bundle.Unload(false);
                Bundle = null;
            }
        }

        /// <summary>
        /// Bundle assets are download-only, so callers get null after the error is logged.
        /// </summary>
        public override byte[] GetPostData()
        {
            LEGOLogger.LogError<NotSupportedException>("Cannot upload asset bundles");
            return null;
        }
    }
}
