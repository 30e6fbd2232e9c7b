/*
 * Keeps two process-wide static caches: Unity resources keyed by their type and path, and bundle
 * assets keyed by their type and an "ID_Revision" string. The Get methods only read, the Add
 * methods only insert new keys, and the GetAdd methods combine both, loading or creating on a
 * miss. ClearCache empties every inner dictionary and can unload bundle resources, while
 * PruneMaterialsCache drops materials that MaterialReferenceCounter reports as unused.
 */
using System;
using System.Collections.Generic;
using LEGO.ModelSDK.Providers;
using UnityEngine;
using Asset = LEGO.ModelSDK.Assets.Asset;

namespace LEGO.ModelSDK.Assets
{
    public static class AssetCache
    {
        private static Dictionary<Type, Dictionary<string, Asset>> AssetBundleCache = new Dictionary<Type, Dictionary<string, Asset>>();
        private static Dictionary<Type, Dictionary<string, UnityEngine.Object>> ResourceCache = new Dictionary<Type, Dictionary<string, UnityEngine.Object>>();

        public const string SHADERS_PATH = "Shaders/";
        public const string FRANCHISE_BACKGROUNDS_PATH = "FranchiseBackgrounds/";
        public const string COMMON_PARTS_PATH = "CommonParts/";
        public const string NORMAL_MAPS_PATH = "NormalMaps/";

        /// <summary>
        /// Only non-null results are cached, so a path that Resources.Load cannot find is tried
        /// again on every call.
        /// </summary>
        public static T GetAddResource<T>(string resourcePath) where T : UnityEngine.Object
        {
            Type type = typeof(T);
            if (!ResourceCache.ContainsKey(type))
            {
                ResourceCache[type] = new Dictionary<string, UnityEngine.Object>();
            }
            else if (ResourceCache[type].ContainsKey(resourcePath))
            {
                // The as-cast yields null if the stored object is not a T.
                return ResourceCache[type][resourcePath] as T;
            }

            var res = Resources.Load<T>(resourcePath);
            if (res != null)
            {
                ResourceCache[type][resourcePath] = res;
            }

            return res;
        }

        public static T GetResource<T>(string resourcePath) where T : UnityEngine.Object
        {
            var type = typeof(T);
            if (!ResourceCache.ContainsKey(type))
            {
                return null;
            }

            if (!ResourceCache[type].ContainsKey(resourcePath))
            {
                return null;
            }

            return ResourceCache[type][resourcePath] as T;
        }

        /// <summary>
        /// Returns false and keeps the existing object when the path is already present for this
        /// type.
        /// </summary>
        public static bool AddResource<T>(T obj, string path) where T : UnityEngine.Object
        {
            Type type = typeof(T);
            if (!ResourceCache.ContainsKey(type))
            {
                ResourceCache[type] = new Dictionary<string, UnityEngine.Object>();
            }
            else if (ResourceCache[type].ContainsKey(path))
            {
                return false;
            }
            ResourceCache[type][path] = obj;
            return true;
        }

        public static bool AddBundleAsset<T>(Asset asset) where T : BundleAsset
        {
            // Key format is ID and Revision joined by an underscore, e.g. ID "3001" with Revision
            // "2" gives "3001_2".
            var id = asset.Args.ID + "_" + asset.Args.Revision;
            if (!AssetBundleCache.ContainsKey(typeof(T)))
            {
                AssetBundleCache[typeof(T)] = new Dictionary<string, Asset>();
            }
            else if (AssetBundleCache[typeof(T)].ContainsKey(id))
            {
                LEGOLogger.LogWarning("Trying to add duplicate assets to cache");
                return false;
            }

            AssetBundleCache[typeof(T)][id] = asset;
            return true;
        }

        public static T GetBundleAsset<T>(string id) where T : BundleAsset
        {
            if (!AssetBundleCache.ContainsKey(typeof(T)))
            {
                return null;
            }
            if (!AssetBundleCache[typeof(T)].ContainsKey(id))
            {
                return null;
            }

            return AssetBundleCache[typeof(T)][id] as T;
        }

        /// <summary>
        /// Each tuple is looked up as Item1_Item2; on a miss the provider creates the asset, which
        /// is cached under its own Args ID and Revision. The result keeps the order of the
        /// descriptions.
        /// </summary>
        public static List<Asset> GetAddBundleAssets<T>(AssetProvider provider, params Tuple<string, string>[] descriptions)
            where T : BundleAsset
        {
            List<Asset> assets = new List<Asset>();
            foreach (var desc in descriptions)
            {
                Asset asset = GetBundleAsset<T>(desc.Item1 + "_" + desc.Item2);
                if (asset == null)
                {
                    asset = provider.BundleAsset<T>(desc, provider.UseBrickRevisions);
                    AddBundleAsset<T>(asset);
                }
                assets.Add(asset);
            }

            return assets;
        }

        /// <summary>
        /// Inner dictionaries are cleared rather than removed, so the per-type entries stay in
        /// place; unloading happens before clearing so the assets are still reachable.
        /// </summary>
        public static void ClearCache(bool unloadAllDraftResources = true)
        {
            foreach (var entry in AssetBundleCache)
            {
                if (unloadAllDraftResources)
                {
                    foreach (var asset in entry.Value)
                    {
                        asset.Value.UnloadResources();
                    }
                }
                entry.Value.Clear();
            }

            foreach (var entry in ResourceCache)
            {
                entry.Value.Clear();
            }
        }

        public static void PruneMaterialsCache()
        {
            if (!ResourceCache.ContainsKey(typeof(Material)))
            {
                return;
            }

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            List<string> keysToPrune = new List<string>();
            foreach (var asset in ResourceCache[typeof(Material)])
            {
                if (MaterialReferenceCounter.GetRefCount(asset.Key) == 0)
                {
                    keysToPrune.Add(asset.Key);
                }
            }

            foreach (var key in keysToPrune)
            {
                ResourceCache[typeof(Material)].Remove(key);
            }
        }

        public static void PrintResourceCache()
        {
            LEGOLogger.LogDebug(">> START Printing Asset Resource");
            foreach (var typeEntry in ResourceCache)
            {
                foreach (var item in typeEntry.Value)
                {
                    LEGOLogger.LogDebug("ASSET ENTRY TYPE -> " + typeEntry.Key + "   NAME -> " + item.Key);
                }
            }
            LEGOLogger.LogDebug("<< END Printing Asset Resource");
        }

        public static void PrintCache()
        {
            LEGOLogger.LogDebug(">> START Printing 'BundleAsset' Cache");
            foreach (var typeEntry in AssetBundleCache)
            {
                foreach (var item in typeEntry.Value)
                {
                    if (item.Value is BundleAsset)
                        LEGOLogger.LogDebug("BundleAsset Entry with: TYPE -> " + typeEntry.Key + "   NAME -> " + item.Key + "   Status-> " + item.Value.EntityStatus);
                }
            }
            LEGOLogger.LogDebug("<< END Printing 'BundleAsset' Cache");
        }
    }
}
