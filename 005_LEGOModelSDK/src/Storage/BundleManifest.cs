/*
 * Reads the asset bundle manifest XML into three maps, for bricks, decorations and sticker sheets,
 * each keyed by bundle id and then revision. For every entry only the checksum for the current
 * platform tag is kept. GetBundleEntry turns a BundleAsset into a Unity CachedAssetBundle: its
 * name combines type, id and revision, and its hash is the manifest checksum. When no checksum is
 * found, a new Guid supplies the hash, so the entry differs on each call. LoadFromAsset must run
 * before lookups can return manifest hashes.
 */
using LEGO.ModelSDK.Assets;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LEGO.ModelSDK.Storage
{
    public class BundleManifest : ICacheManifest
    {
        public BundleManifest()
        {
            _brickBundleHashes = new Dictionary<string, Dictionary<string, string>>();
            _compoundDecoBundleHashes = new Dictionary<string, Dictionary<string, string>>();
            _stickerSheetBundleHashes = new Dictionary<string, Dictionary<string, string>>();
        }

        // These dictionaries allow lookup of a bundles checksum
        // _brickBundleHashes[bundleId][revision] = hash
        readonly Dictionary<string, Dictionary<string, string>> _brickBundleHashes;
        readonly Dictionary<string, Dictionary<string, string>> _compoundDecoBundleHashes;
        readonly Dictionary<string, Dictionary<string, string>> _stickerSheetBundleHashes;

        public void LoadFromAsset(XmlAsset asset)
        {
            XmlDocument xmlDoc = asset.XmlText.GetXmlDocument();

            // Bricks...
            XmlNode bricksNode = xmlDoc.SelectSingleNode("LEGOAssetBundleManifest/Bricks");
            // A section node that is missing gives null, and ReadManifestEntries then skips it.
            ReadManifestEntries(bricksNode, _brickBundleHashes);

            // Decorations... 
            XmlNode decosNode = xmlDoc.SelectSingleNode("LEGOAssetBundleManifest/Decorations");
            ReadManifestEntries(decosNode, _compoundDecoBundleHashes);

            // Sticker sheets... 
            XmlNode stickersNode = xmlDoc.SelectSingleNode("LEGOAssetBundleManifest/StickerSheets");
            ReadManifestEntries(stickersNode, _stickerSheetBundleHashes);
        }

        void ReadManifestEntries(XmlNode rootNode, Dictionary<string, Dictionary<string, string>> targetMap)
        {
            if (rootNode != null)
            {
                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    // Each child of a section needs id and revision attributes, plus child nodes
                    // with name and checksum attributes, one per platform.
                    string curBundleId = node.Attributes["id"].Value;
                    string curBundleRevision = node.Attributes["revision"].Value;

                    // this is a bug - this field should always be delivered in a completed bundle manifest
                    if (String.IsNullOrEmpty(curBundleRevision))
                    {
                        // An empty revision is stored as "latest", the same key GetBundleEntry
                        // uses for assets that have no revision.
                        curBundleRevision = "latest";
                    }

                    // Iterate over platform builds
                    string platform = LEGOApplication.PlatformTag;

                    // "nonce" marks that no platform matched, and it is still stored as the value
                    // when nothing matches.
                    string curBundleHash = "nonce";
                    foreach (XmlNode subnode in node.ChildNodes)
                    {
                        // The first child whose name matches the platform tag wins.
                        if (subnode.Attributes["name"].Value == platform)
                        {
                            curBundleHash = subnode.Attributes["checksum"].Value;
                            break;
                        }
                    }
        
                    if (curBundleHash == "nonce")
                    {
                        LEGOLogger.LogInfo("Couldn't find checksum for brick '{0}' in manifest", curBundleId);
                    }
                    if (!targetMap.ContainsKey(curBundleId))
                    {
                        targetMap[curBundleId] = new Dictionary<string, string>();
                    }
                    // A later entry with the same id and revision overwrites the earlier checksum.
                    targetMap[curBundleId][curBundleRevision] = curBundleHash;
                }
            }
        }
        
        public CachedAssetBundle GetBundleEntry(BundleAsset asset)
        {
            // we need to pass in a CachedAssetBundle 
            // cachedAssetBundle.name is a concat of asset type and the string Id
            // this should be the exact same for all platforms so it can be used for lookup
            // cachedAssetBundle.hash is the actual hash we want

            string id = asset.Args.ID;
            // For example, a BrickGeometryAsset with ID "3001" and no revision gets the name
            // "BrickGeometryAsset_3001_latest".
            string bundleName = asset.GetType().Name + "_" + id;
            // This is the fallback used whenever the lookup below finds no checksum, so each
            // unmatched call gets a different hash.
            string bundleHash = Guid.NewGuid().ToString();

            // A bundle asked for without a revision is the one the manifest lists as "latest".
            {
                string revision = String.IsNullOrEmpty(asset.Args.Revision) ? "latest" : asset.Args.Revision;
                bundleName += "_" + revision;
        
                Dictionary<string, Dictionary<string, string>> checksumMap = null;
                // The is-checks also match subclasses, and they are tested in the order brick,
                // decoration, sticker sheet.
                if (asset is BrickGeometryAsset)
                {
                    checksumMap = _brickBundleHashes;
                }
                else if (asset is CompoundDecorationAsset)
                {
                    checksumMap = _compoundDecoBundleHashes;
                }
                else if (asset is StickerSheetAsset)
                {
                    checksumMap = _stickerSheetBundleHashes;
                }

                if (checksumMap != null)
                {
                    // An empty map, for example before LoadFromAsset has run, skips the lookup
                    // without logging and keeps the Guid hash.
                    if (checksumMap.Count > 0)
                    {
                        if (checksumMap.ContainsKey(id))
                        {
                            if (checksumMap[id].ContainsKey(revision))
                            {
                                bundleHash = checksumMap[id][revision];
                            }
                            else
                            {
                                LEGOLogger.LogInfo(asset.GetType().FullName + " Bundle with ID '{0}' not found in manifest for revision '{1}'", id, revision);
                            }
                        }
                        else
                        {
                            LEGOLogger.LogInfo(asset.GetType().FullName + " Bundle with ID '{0}' does not exist in the manifest at all", id);
                        }
                    }
                }
                else
                {
                    LEGOLogger.LogInfo("No checksum map exists for BundleAsset type '{0}'", asset.GetType().FullName);
                }
            }
            
            
            // Hash128.Parse turns the checksum string into the hash Unity compares against its
            // cached version of the bundle.
            var entry = new CachedAssetBundle
            {
                name = bundleName,
                hash = Hash128.Parse(bundleHash)
            };

            return entry;
        }
    }    
}
