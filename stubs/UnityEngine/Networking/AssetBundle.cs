// Stand-in for UnityEngine.AssetBundle: folder-based bundles.
//
// Bundle format: a bundle is a folder, or a zip archive of such a folder (a downloaded or in-memory bundle is always
// the zip). Every file is one asset; its asset name is the file name, and it is found by that name with or without
// its extension, case-insensitively (the path inside the bundle is ignored). The extension gives the asset's type:
//   .prefab.json                    GameObject, built from a JSON node tree (below); "2453.prefab.json" is "2453"
//   .png .jpg .jpeg                 Texture2D (or Sprite when one is asked for), named without the extension
//   .mp4 .m4v .mov .webm            Video.VideoClip, named by the file name
//   any other (.txt .xml .json ...) TextAsset holding the file's bytes and UTF-8 text
// A GameObject node is {"name": "...", "position": [x,y,z], "rotation": [x,y,z] (Euler degrees), "scale": [x,y,z],
// "mesh": {"vertices": [x,y,z,...], "normals": [...], "uv": [u,v,...], "triangles": [...]}, "children": [nodes]};
// every member is optional, and a node with a mesh gets a MeshFilter and a MeshRenderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine.Video;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<KeyValuePair<string, Func<byte[]>>> m_Entries = new List<KeyValuePair<string, Func<byte[]>>>();
        private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        private AssetBundle() { }

        /// <summary>
        /// Opens a bundle folder, or a bundle zip file; null (with an error logged) when there is neither.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (Directory.Exists(path))
            {
                var bundle = new AssetBundle { name = Path.GetFileName(path.TrimEnd('/', '\\')) };
                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    bundle.m_Entries.Add(new KeyValuePair<string, Func<byte[]>>(Path.GetRelativePath(path, file).Replace('\\', '/'), () => File.ReadAllBytes(file)));
                }
                return bundle;
            }
            if (File.Exists(path))
            {
                var bundle = FromZip(File.ReadAllBytes(path));
                if (bundle != null)
                {
                    bundle.name = Path.GetFileName(path);
                    return bundle;
                }
            }
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        /// <summary>
        /// Opens a bundle zip held in memory; null (with an error logged) when the bytes are not one.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = binary != null ? FromZip(binary) : null;
            if (bundle == null)
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
            return bundle;
        }

        private static AssetBundle FromZip(byte[] bytes)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries.OrderBy(e => e.FullName, StringComparer.Ordinal))
                    {
                        if (entry.FullName.EndsWith("/"))
                            continue;
                        var content = new MemoryStream();
                        using (var stream = entry.Open())
                            stream.CopyTo(content);
                        var data = content.ToArray();
                        bundle.m_Entries.Add(new KeyValuePair<string, Func<byte[]>>(entry.FullName, () => data));
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        /// <summary>
        /// The first asset called name whose type fits; the same object on every call.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            if (name == null)
                throw new NullReferenceException("The input asset name cannot be null.");
            foreach (var entry in m_Entries)
            {
                if (Matches(entry.Key, name) && Fits(entry.Key, type))
                    return Load(entry, type);
            }
            return null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return m_Entries.Where(e => Fits(e.Key, typeof(T))).Select(e => (T)Load(e, typeof(T))).ToArray();
        }

        /// <summary>
        /// Closes the bundle; with unloadAllLoadedObjects the objects loaded from it are destroyed too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var obj in m_Loaded.Values)
                    DestroyImmediate(obj, true);
            }
            m_Loaded.Clear();
            m_Entries.Clear();
        }

        private static string FileName(string entry)
        {
            var slash = entry.LastIndexOf('/');
            return slash >= 0 ? entry.Substring(slash + 1) : entry;
        }

        private static string AssetName(string entry)
        {
            var file = FileName(entry);
            if (file.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase))
                return file.Substring(0, file.Length - ".prefab.json".Length);
            var ext = Path.GetExtension(file);
            return IsImage(file) && ext.Length > 0 ? file.Substring(0, file.Length - ext.Length) : file;
        }

        private static bool Matches(string entry, string name)
        {
            var file = FileName(entry);
            return string.Equals(file, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(AssetName(entry), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(entry, name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsImage(string file)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
        }

        private static Type NaturalType(string entry)
        {
            var file = FileName(entry);
            if (file.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase))
                return typeof(GameObject);
            if (IsImage(file))
                return typeof(Texture2D);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".mp4":
                case ".m4v":
                case ".mov":
                case ".webm":
                    return typeof(VideoClip);
                default:
                    return typeof(TextAsset);
            }
        }

        private static bool Fits(string entry, Type type)
        {
            var natural = NaturalType(entry);
            return type.IsAssignableFrom(natural) || (type == typeof(Sprite) && natural == typeof(Texture2D));
        }

        private Object Load(KeyValuePair<string, Func<byte[]>> entry, Type type)
        {
            var natural = NaturalType(entry.Key);
            var assetName = AssetName(entry.Key);
            if (type == typeof(Sprite) && natural == typeof(Texture2D))
            {
                return Cached(entry.Key + "#sprite", () =>
                {
                    var texture = (Texture2D)Load(entry, typeof(Texture2D));
                    var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = assetName;
                    return sprite;
                });
            }
            return Cached(entry.Key, () =>
            {
                var bytes = entry.Value();
                if (natural == typeof(GameObject))
                    return BuildGameObject(JObject.Parse(Encoding.UTF8.GetString(bytes)), assetName);
                if (natural == typeof(Texture2D))
                {
                    var texture = new Texture2D(2, 2) { name = assetName };
                    texture.LoadImage(bytes);
                    return texture;
                }
                if (natural == typeof(VideoClip))
                    return new VideoClip { name = assetName };
                return new TextAsset(bytes) { name = assetName };
            });
        }

        private Object Cached(string key, Func<Object> create)
        {
            if (m_Loaded.TryGetValue(key, out var loaded) && loaded != null)
                return loaded;
            loaded = create();
            m_Loaded[key] = loaded;
            return loaded;
        }

        /// <summary>
        /// Builds the node tree as an asset object: outside every scene, like a prefab, and copied into one by
        /// Instantiate.
        /// </summary>
        private static GameObject BuildGameObject(JObject node, string assetName)
        {
            var root = BuildNode(node, null);
            root.name = assetName;
            PlayerLoop.MakeAsset(root);
            return root;
        }

        private static GameObject BuildNode(JObject node, Transform parent)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject");
            var t = go.transform;
            if (parent != null)
                t.SetParent(parent, false);
            if (node["position"] is JArray position)
                t.localPosition = ToVector3(position);
            if (node["rotation"] is JArray rotation)
                t.localEulerAngles = ToVector3(rotation);
            if (node["scale"] is JArray scale)
                t.localScale = ToVector3(scale);
            if (node["mesh"] is JObject meshNode)
            {
                var mesh = new Mesh { name = go.name };
                var vertices = Floats(meshNode["vertices"]);
                mesh.vertices = Enumerable.Range(0, vertices.Length / 3).Select(i => new Vector3(vertices[i * 3], vertices[i * 3 + 1], vertices[i * 3 + 2])).ToArray();
                var normals = Floats(meshNode["normals"]);
                if (normals.Length > 0)
                    mesh.normals = Enumerable.Range(0, normals.Length / 3).Select(i => new Vector3(normals[i * 3], normals[i * 3 + 1], normals[i * 3 + 2])).ToArray();
                var uv = Floats(meshNode["uv"]);
                if (uv.Length > 0)
                    mesh.uv = Enumerable.Range(0, uv.Length / 2).Select(i => new Vector2(uv[i * 2], uv[i * 2 + 1])).ToArray();
                if (meshNode["triangles"] is JArray triangles)
                    mesh.triangles = triangles.Select(v => (int)v).ToArray();
                mesh.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>();
            }
            if (node["children"] is JArray children)
            {
                foreach (var child in children.OfType<JObject>())
                    BuildNode(child, t);
            }
            return go;
        }

        private static float[] Floats(JToken token)
        {
            return token is JArray array ? array.Select(v => (float)v).ToArray() : new float[0];
        }

        private static Vector3 ToVector3(JArray a)
        {
            return new Vector3(a.Count > 0 ? (float)a[0] : 0f, a.Count > 1 ? (float)a[1] : 0f, a.Count > 2 ? (float)a[2] : 0f);
        }
    }
}
