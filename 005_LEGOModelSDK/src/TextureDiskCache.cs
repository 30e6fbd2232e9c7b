/*
 * Stores texture bytes as files under the app's persistent data folder and reads them back.
 * BuildTexturePath maps an image URL or name to a file path, trimming anything after the image
 * extension, and SaveTexture and LoadTexture then write and read that path. A single lazily
 * created instance is shared through Instance.
 */
using System.IO;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class TextureDiskCache
    {
        private static TextureDiskCache _instance;
        public static TextureDiskCache Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new TextureDiskCache();
                return _instance;
            }
        }
        
        private TextureDiskCache() {}
        
        public string BuildTexturePath(string name)
        {
            var path = Path.Combine(Application.persistentDataPath, "datacache");

            path = Path.Combine(path, "Images");

            // Files live in persistentDataPath/datacache/Images; path separators left in the
            // cleaned name become subfolders, which SaveTexture creates.
            return Path.Combine(path, GetCleanImageUrl(name));
        }

        private string GetCleanImageUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;

            string[] filenames = { ".jpg", ".jpeg", ".png", ".gif", ".JPG", ".JPEG", ".PNG", ".GIF" };
            var i = 0;
            int urlLength;
            do
            {
                // Extensions are tried in list order and the first one found is used at its last
                // position: for "a/b.png?w=100", both JPEG forms miss, ".png" is at 3, and 3 + 4
                // keeps "a/b.png".
                urlLength = url.LastIndexOf(filenames[i++]);
            } while (urlLength < 0 && i < filenames.Length);

            // A name with none of the listed extensions, including mixed case such as .Png, comes
            // back unchanged.
            if (urlLength < 0)
                return url;
            urlLength += filenames[i - 1].Length;
            return url.Substring(0, urlLength);
        }

        public void SaveTexture(string path, byte[] textureBytes)
        {
            // Directory creation sits outside the try, so a failure there throws to the caller,
            // while a failed write is only logged.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            try
            {
                File.WriteAllBytes(path, textureBytes);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("Failed To Save Data to: " + path.Replace("/", "\\"));
                Debug.LogWarning("Error: " + ex.Message);
            }
        }

        public byte[] LoadTexture(string path)
        {
            byte[] data = null;

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Debug.LogWarning("Directory does not exist");
                // Returns null when the folder or file is missing or reading fails, so callers
                // must treat null as a cache miss.
                return null;
            }

            if (!File.Exists(path))
            {
                Debug.Log("File does not exist");
                return null;
            }

            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("Failed To Load Data from: " + path.Replace("/", "\\"));
                Debug.LogWarning("Error: " + ex.Message);
            }

            return data;
        }
    }
}
