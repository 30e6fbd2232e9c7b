/*
 * Seeds the asset cache with images shipped as Resources, so a URL that is not cached yet can be
 * served without a download. For such a URL it strips the path and the image extension to get a
 * bare name. It then loads PreCachedImages/name as a TextAsset and, if one is found, stores its
 * bytes in the AssetCacher under the full URL.
 */
using System;
using LEGO.CollectAndBuild.RDS.AssetCache;
using UnityEngine;


namespace LEGO.CollectAndBuild.RDS
{
    public class ResourcesToAssetCache : MonoBehaviour
    {
        public static ResourcesToAssetCache Instance;

        public void Awake()
        {
            Instance = this;
        }

        // Check if the URL is already in the asset cache, and if not, load it from Application/PreCachedImages resources folder.
        // This should be generated from the SaveThemesInfo unity menu item
        public bool CheckURLAgainstCache(string url, AssetCacher cacher = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            if (cacher == null)
            {
                // Falls back to the AssetCacher on this game object when none is passed in.
                cacher = gameObject.GetComponent<AssetCacher>();
            }

            if (cacher == null)
            {
                return false;
            }

            bool cachedURL = false;
            // True is returned only when this call added bytes; a URL that is already cached, or
            // has no bundled file, gives false.
            if (!cacher.IsInCache(url))
            {
                string localFilename = GetFilename(url);
                TextAsset asset = Resources.Load("PreCachedImages/" + localFilename) as TextAsset;
                if (asset != null)
                {
                    cacher.AddToCache(url, asset.bytes);
                    cachedURL = true;
                }
            }
            return cachedURL;
        }

        public static string GetFilename(string url)
        {
            //get filename without extension (".jpg", '.jpeg", '.gif", '.png")
            int lastIndex = url.LastIndexOf(".jpg");

            // Extensions are tried in a fixed order, lower case before upper case, and the first
            // one found anywhere in the URL decides where it is cut.
            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".png");
            }

            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".jpeg");
            }

            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".gif");
            }

            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".JPG");
            }

            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".JPEG");
            }

            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".GIF");
            }

            if (lastIndex < 0)
            {
                lastIndex = url.LastIndexOf(".PNG");
            }

            if (lastIndex < 0)
            {
                // With no known extension, the whole URL is kept before the last segment is taken.
                lastIndex = url.Length;
            }

            String path = url.Substring(0, lastIndex);
            // A URL ending in images/logo.png is cut before ".png", and the text after the last
            // slash, logo, is returned. With no slash, LastIndexOf gives -1 and the whole cut
            // string is returned.
            int lastSlash = path.LastIndexOf("/") + 1;
            return path.Substring(lastSlash, path.Length - lastSlash);
        }
    }
}
