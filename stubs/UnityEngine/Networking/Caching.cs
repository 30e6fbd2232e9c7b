// Stand-in for UnityEngine.Caching, Cache and CachedAssetBundle: the bundle cache folders the app registers, kept
// as values. Bundles are never stored in them: every bundle request downloads.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct CachedAssetBundle
    {
        public string name { get; set; }
        public Hash128 hash { get; set; }
    }

    /// <summary>
    /// A handle to a cache folder added to Caching; default(Cache) is not valid.
    /// </summary>
    public struct Cache
    {
        internal int m_Handle;

        public bool valid { get { return Caching.PathOf(m_Handle) != null; } }
        public bool ready { get { return valid; } }
        public string path { get { return Caching.PathOf(m_Handle); } }
    }

    public static class Caching
    {
        private static readonly List<string> s_Paths = new List<string>();
        private static Cache s_Writing;

        public static bool ready { get { return true; } }

        /// <summary>
        /// The cache folder under the persistent data path, made when first asked for.
        /// </summary>
        public static Cache defaultCache
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "UnityCache", "Shared");
                Directory.CreateDirectory(path);
                var cache = GetCacheByPath(path);
                return cache.valid ? cache : AddCache(path);
            }
        }

        public static Cache currentCacheForWriting
        {
            get { return s_Writing.valid ? s_Writing : defaultCache; }
            set
            {
                if (!value.valid)
                    throw new ArgumentException("Cache is invalid.");
                s_Writing = value;
            }
        }

        /// <summary>
        /// Adds an existing folder as a cache; a folder already added gives an error.
        /// </summary>
        public static Cache AddCache(string cachePath)
        {
            var full = Path.GetFullPath(cachePath);
            if (!Directory.Exists(full))
                throw new ArgumentException("Cache path '" + cachePath + "' doesn't exist.");
            if (s_Paths.Contains(full))
                throw new InvalidOperationException("Cache with path '" + cachePath + "' has already been added.");
            s_Paths.Add(full);
            return new Cache { m_Handle = s_Paths.Count };
        }

        public static Cache GetCacheByPath(string cachePath)
        {
            return new Cache { m_Handle = s_Paths.IndexOf(Path.GetFullPath(cachePath)) + 1 };
        }

        /// <summary>
        /// Empties the caches; nothing is ever stored in them, so this always succeeds.
        /// </summary>
        public static bool ClearCache()
        {
            return true;
        }

        internal static string PathOf(int handle)
        {
            return handle > 0 && handle <= s_Paths.Count ? s_Paths[handle - 1] : null;
        }
    }
}
