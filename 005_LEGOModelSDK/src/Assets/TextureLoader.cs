/*
 * Creates TextureAsset objects from resources or image files, marking them complete at once, or an
 * empty one for web loading; streaming assets always throw.
 */
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public class TextureLoader : ILoader
    {
        public Asset LoadResourceAsset(AssetArgs args)
        {
            var tex = Resources.Load<Texture2D>(args.FullUrl);
            var ta = new TextureAsset(args, tex);
            // Marked complete even if Resources.Load returned null.
            ta.EntityStatus = EntityStatus.Complete;
            return ta;
        }

        public Asset LoadFileAsset(AssetArgs args)
        {
            byte[] data = AssetProvider.LoadFileBytes(args.FullUrl);
            // The 1x1 texture is a placeholder that LoadImage resizes to the decoded image.
            var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            if (tex.LoadImage(data))
            {
                var ta = new TextureAsset(args, tex);
                ta.EntityStatus = EntityStatus.Complete;
                return ta;
            }
            else
            {
                // Undecodable data throws instead of returning an asset.
                throw new System.TypeLoadException("Couldn't load texture into image buffer");
            }
        }

        public Asset LoadWebAsset(AssetArgs args)
        {
            return new TextureAsset(args, null);
        }

        public Asset LoadStreamingFileAsset(AssetArgs args)
        {
            throw new System.NotSupportedException("Loading textures from streaming assets is not supported");
        }
    }
}
