// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset: assets registered by the host, then files under the resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text => Encoding.UTF8.GetString(m_Bytes);

        public byte[] bytes => (byte[])m_Bytes.Clone();

        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>
        /// Only text files and PNG or JPEG images load from disk here, and other asset types come
        /// only through Register. Unity loads any asset type imported into a Resources folder.
        /// </summary>
        static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.Ordinal);
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.Ordinal);

        internal static void Reset()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
        }

        internal static void Register(string path, Object asset) => s_Registered[Normalize(path)] = asset;

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            if (s_Registered.TryGetValue(path, out Object registered) && registered)
            {
                if (systemTypeInstance.IsInstanceOfType(registered))
                {
                    return registered;
                }
                if (registered is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    return prefab.GetComponent(systemTypeInstance);
                }
            }
            string file = FindFile(path, systemTypeInstance);
            return file == null ? null : LoadFile(path, file, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Normalize(path);
            var found = new List<T>();
            string prefix = path.Length == 0 ? "" : path + "/";
            foreach (KeyValuePair<string, Object> pair in s_Registered)
            {
                if ((pair.Key == path || pair.Key.StartsWith(prefix, StringComparison.Ordinal)) && pair.Value is T t && t)
                {
                    found.Add(t);
                }
            }
            string folder = Path.Combine(Host.ResourcesPath, path);
            if (Host.ResourcesPath.Length > 0 && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string relative = Path.GetRelativePath(Host.ResourcesPath, file).Replace('\\', '/');
                    string assetPath = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                    if (!s_Registered.ContainsKey(assetPath) && LoadFile(assetPath, file, typeof(T)) is T t)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Only drops this object's cache entry, so a later Load of that path reads the file into a
        /// new object. Unity instead frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in s_Loaded)
            {
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    s_Loaded.Remove(pair.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// Unloads nothing and returns an operation that is already done. Unity frees assets that
        /// are no longer referenced, over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        static string FindFile(string path, Type type)
        {
            if (Host.ResourcesPath.Length == 0)
            {
                return null;
            }
            string basePath = Path.Combine(Host.ResourcesPath, path);
            string directory = Path.GetDirectoryName(basePath);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            string stem = Path.GetFileName(basePath);
            foreach (string file in Directory.GetFiles(directory, stem + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == stem && Accepts(type, Path.GetExtension(file).ToLowerInvariant()))
                {
                    return file;
                }
            }
            return null;
        }

        static bool Accepts(Type type, string extension)
        {
            bool text = Array.IndexOf(TextExtensions, extension) >= 0;
            bool image = Array.IndexOf(ImageExtensions, extension) >= 0;
            if (type == typeof(Object))
            {
                return text || image;
            }
            if (type == typeof(TextAsset))
            {
                return text;
            }
            return image && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite));
        }

        /// <summary>Reads a file as the asset type asked for; the same path and type give the same object until unloaded.</summary>
        static Object LoadFile(string path, string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (!Accepts(type, extension))
            {
                return null;
            }
            string key = path + "|" + type.FullName;
            if (s_Loaded.TryGetValue(key, out Object cached) && cached)
            {
                return cached;
            }
            Object asset;
            string name = Path.GetFileNameWithoutExtension(file);
            if (Array.IndexOf(TextExtensions, extension) >= 0)
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                texture.name = name;
                asset = type == typeof(Sprite)
                    ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                    : (Object)texture;
            }
            asset.name = name;
            s_Loaded[key] = asset;
            return asset;
        }
    }
}
