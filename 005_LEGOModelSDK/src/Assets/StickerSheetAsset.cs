/*
 * Loads a sticker sheet bundle: all its textures as sticker images, all its GameObjects as die-cut
 * geometry, and an optional rotations.xml into StickerRotations. OnFinishedSuccessful needs both
 * kinds of asset present. The rotations file is parsed before the bundle goes to the
 * delayed-unload hook. Name lookups serve images and geometry until UnloadResources destroys them
 * and resets the status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public sealed class StickerSheetAsset : BundleAsset
    {
        private Texture2D[] _stickerDecorations;
        private GameObject[] _stickerGeometry;

        // caching roations with stickerID
        public Dictionary<string, Dictionary<string, int>> StickerRotations { get; }

        private const string LOCAL_ROTATION_FILE = "rotations.xml";

        public StickerSheetAsset(AssetArgs args, AssetBundle bundle = null) : base(args, bundle)
        {
            // StickerRotations is keyed by sheet id, then by sticker id, and holds the rotation
            // number from rotations.xml. It is created once here and UnloadResources does not
            // clear it, so a later load adds to it and replaces equal keys.
            StickerRotations = new Dictionary<string, Dictionary<string, int>>();

            if (bundle != null)
            {
                OnFinishedSuccessful();
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive name match, where the first hit wins on duplicates, and
        /// returns null for an empty id or no match. Call it only while loaded, because the array
        /// is null before loading and after UnloadResources.
        /// </summary>
        public Texture2D GetStickerDeco(string id)
        {
            return  string.IsNullOrEmpty(id) ? null : _stickerDecorations.FirstOrDefault(d => d.name.Equals(id));
        }

        /// <summary>
        /// Applies the same matching rules as GetStickerDeco, over the geometry array.
        /// </summary>
        public GameObject GetStickerGeometry(string id)
        {
            return  string.IsNullOrEmpty(id) ? null : _stickerGeometry.FirstOrDefault(d => d.name.Equals(id));
        }

        public override bool OnFinishedSuccessful()
        {
            if ( ReadBundle() )
            {
                try
                {
                    _stickerDecorations = Bundle.LoadAllAssets<Texture2D>();
                    _stickerGeometry = Bundle.LoadAllAssets<GameObject>();

                    // Both arrays must be non-empty; when both are empty, only the missing-images
                    // message is recorded.
                    if (_stickerDecorations.Length == 0 || _stickerGeometry.Length == 0 )
                    {
                        UnloadAssetBundle();

                        Tracking?.RecordWrongAssetError(GetType(), Args);
                        if (_stickerDecorations.Length == 0)
                        {
                            var message = $"No sticker images found in Sticker Sheet with ID: '{Args.ID}'" +
                                          $" in revision: '{Args.Revision}'. Notify pipeline team.";
                            ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                            LEGOLogger.LogPopupAndWarningMessage(message);
                        }
                        else
                        {
                            var message = $"No diecut geometry found in Sticker Sheet with ID: '{Args.ID}'" +
                                          $" in revision: '{Args.Revision}'. Notify pipeline team.";
                            ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                            LEGOLogger.LogPopupAndWarningMessage(message);
                        }

                        return false;
                    }

                    // A missing rotations.xml is allowed and leaves StickerRotations as it was.
                    var rotationAsset = Bundle.LoadAsset<TextAsset>(LOCAL_ROTATION_FILE);

                    // check if this xml file exist
                    if (rotationAsset != null)
                        ParseRotationsResponse(rotationAsset);
                   
                    UnloadAssetBundle();
                    return true;
                }
                catch
                {
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    var message = $"Sticker Sheet with ID: '{Args.ID}' in revision: '{Args.Revision}' is corrupted and could not be decompressed. Notify pipeline team.";
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                }

                UnloadAssetBundle();
                LEGOLogger.LogPopupAndWarningMessage($"Sticker Sheet with ID: '{Args.ID}' in revision: '{Args.Revision}' is corrupted and could not be decompressed. Notify pipeline team.");
            }
            return false;
        }

        private void ParseRotationsResponse(TextAsset rotationAsset)
        {
            // The root is found by local name, so a namespace on the rotations element does not
            // stop the match.
            var xdoc = rotationAsset.text.GetXmlDocument();
            var nodes = xdoc.SelectSingleNode("*[local-name()='rotations']");
            // Each child with attributes needs sheet and sticker attributes and an integer body:
            // <r sheet="S1" sticker="K2">90</r> stores StickerRotations["S1"]["K2"] = 90, and a
            // repeated pair keeps the last value. A missing attribute, non-integer text or missing
            // root throws, which OnFinishedSuccessful catches and reports as a corrupted sheet.
            foreach (XmlNode childNode in nodes)
            {
                if (childNode.Attributes.Count > 0)
                {
                    var sheet_id = childNode.Attributes["sheet"].Value;
                    var sticker_id = childNode.Attributes["sticker"].Value;
                    if (!StickerRotations.ContainsKey(sheet_id))
                    {
                        StickerRotations[sheet_id] = new Dictionary<string, int>();
                    }
                    StickerRotations[sheet_id][sticker_id] = int.Parse(childNode.InnerText);
                }
            }
        }

        /// <summary>
        /// Destroys each loaded texture and GameObject and drops the arrays; the bundle itself is
        /// not handed off here.
        /// </summary>
        public override void UnloadResources()
        {
            if (_stickerDecorations != null)
            {
                foreach (var tex in _stickerDecorations)
                {
                    UnityEngine.Object.DestroyImmediate(tex, true);
                }

                _stickerDecorations = null;
            }

            if (_stickerGeometry != null)
            {
                foreach (var go in _stickerGeometry)
                {
                    UnityEngine.Object.DestroyImmediate(go, true);
                }

                _stickerGeometry = null;
            }

            EntityStatus = EntityStatus.Init;
        }
    }
}
