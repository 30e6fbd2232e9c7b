/*
 * Downloads a texture, or wraps one given by the caller, and can encode it to PNG for upload or to
 * an uncompressed 24-bit TGA byte array. OnFinishedSuccessful takes the texture from the request
 * and compresses it. When Args.SaveToDisk is set, it also writes the raw downloaded bytes to
 * TextureDiskCache and frees the texture at once.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.ModelSDK.Assets
{
    public sealed class TextureAsset : Asset
    {
        public enum UploadFormat
        {
            PNG,
            TGA,
        }

        public TextureAsset(AssetArgs args, Texture2D texture = null)
            : base(args)
        {
            // Supplying a texture here does not change EntityStatus.
            Texture = texture;
        }

        public Texture2D Texture {get; set; }

        public override void CreateRequest(string url)
        {
            WebRequest = UnityWebRequestTexture.GetTexture(url);
        }

        public override byte[] GetPostData()
        {
            // Texture must be set before this is called.
            return Texture.EncodeToPNG();
        }

        public void ForceTexture(Texture2D tex)
        {
            Texture = tex;
        }

        public override bool OnFinishedSuccessful()
        {
            try
            {
                Texture = DownloadHandlerTexture.GetContent(WebRequest);

                if (Texture == null)
                {
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, "Can't load required data from TextureAsset with ID " + Args.ID);
                    return false;
                }

                // Compress(true) asks Unity for high-quality GPU compression of the downloaded
                // texture.
                Texture.Compress(true);

                // Saving to disk stores the response bytes, not the compressed texture, under a
                // file name built from the full URL. UnloadResources then nulls Texture and resets
                // the status to Init, yet the method still returns true.
                if (Args.SaveToDisk)
                {
                    var path = TextureDiskCache.Instance.BuildTexturePath(Args.FullUrl.ToValidFileName());
                    TextureDiskCache.Instance.SaveTexture(path, WebRequest.downloadHandler.data);
                    UnloadResources();
                }

                return true;
            }
            catch
            {
                Tracking?.RecordWrongAssetError(GetType(), Args);
                ContentChecker?.RecordError(ContentErrorType.WrongAsset, "Can't load required data from TextureAsset with ID " + Args.ID);
            }

            return false;
        }

        public override void UnloadResources()
        {
            //just destory
            if (Texture != null)
            {
                // The status changes only when a texture existed; with no texture, this call does
                // nothing.
                UnityEngine.Object.DestroyImmediate(Texture, true);

                EntityStatus = EntityStatus.Init;
                Texture = null;
            }
        }

        public byte[] EncodeToTGA()
		{
			// The array holds an 18-byte header plus 3 bytes per pixel; a 4x2 texture, for
			// example, gives 18 + 4*2*3 = 42 bytes. Alpha is dropped.
			byte[] tga = new byte[18 + Texture.width * Texture.height * 3];
			tga[0] = 0;
			tga[1] = 0;
			tga[2] = 2;
			tga[3] = 0;
			tga[4] = 0;
			tga[5] = 0;
			tga[6] = 0;
			tga[7] = 0;
			tga[8] = 0;
			tga[9] = 0;
			tga[10] = 0;
			tga[11] = 0;
			// Width and height are written as 16-bit values in the machine's byte order, so a size
			// above 65535 wraps; 70000, for example, becomes 4464.
			System.Buffer.BlockCopy(System.BitConverter.GetBytes((ushort)Texture.width), 0, tga, 12, 2);
			System.Buffer.BlockCopy(System.BitConverter.GetBytes((ushort)Texture.height), 0, tga, 14, 2);
			tga[16] = 24;
			tga[17] = 0;
			// Pixels are written in GetPixels order, each as blue, green, red; a channel of 0.5
			// gives (byte)127.5 = 127, because the cast truncates.
			Color[] pixels = Texture.GetPixels();
			int offset = 18;
			foreach (Color color in pixels)
			{
				tga[offset] = (byte)(color.b * 255f);
				tga[offset + 1] = (byte)(color.g * 255f);
				tga[offset + 2] = (byte)(color.r * 255f);
				offset += 3;
			}
			return tga;
		}
    }
}
