/*
 * Loads every texture in a decoration bundle into Decorations and looks up single decorations by
 * name. A bundle given to the constructor is read at once; otherwise OnFinishedSuccessful runs
 * after the download. An empty bundle counts as a failure, and UnloadResources destroys all
 * textures and resets the status to Init.
 */
using System.Linq;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public sealed class CompoundDecorationAsset : BundleAsset
    {
        public CompoundDecorationAsset(AssetArgs args, AssetBundle assetBundle = null) : base(args, assetBundle)
        {
            if (assetBundle != null)
                OnFinishedSuccessful();
        }

        /// <summary>
        /// Matches names exactly and case-sensitively, returning the first of any duplicate names
        /// and null for an empty id or no match. Call it only while loaded, because a null
        /// Decorations array makes the LINQ call throw.
        /// </summary>
        public Texture2D GetAtomicDecoration(string id)
        {
            return  string.IsNullOrEmpty(id) ? null : Decorations.FirstOrDefault(d => d.name.Equals(id));
        }

        public override void UnloadResources()
        {
            UnloadAssetBundle();

            // The null check lets UnloadResources run before any load or twice in a row.
            if (Decorations != null)
            {
                foreach (var tex in Decorations)
                {
                    UnityEngine.Object.DestroyImmediate(tex, true);
                }

                Decorations = null;
            }

            EntityStatus = EntityStatus.Init;
        }

        public override bool OnFinishedSuccessful()
        {
            if (ReadBundle())
            {
                try
                {
                    // LoadAllAssets takes every Texture2D regardless of name, so the bundle's
                    // asset names become the lookup ids.
                    Decorations = Bundle.LoadAllAssets<Texture2D>();
                    
                    if (Decorations == null || Decorations.Length == 0)
                    {
                        UnloadAssetBundle();

                        Tracking?.RecordWrongAssetError(GetType(), Args);
                        var message = $"Decoration with ID: '{Args.ID}' in revision: '{Args.Revision}' " +
                                      "did not have any PNG content in it. Notify Pipeline team";
                        ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                        LEGOLogger.LogPopupAndWarningMessage(message);
                        return false;
                    }
                    else
                    {
                        UnloadAssetBundle();
                        return true;
                    }
                }
                catch
                {
                    // After the error is recorded, execution falls through to the unload and popup
                    // below and ends with false.
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, "Decoration with ID: " + Args.ID +
                                    " in revision: " + Args.Revision + "is corrupted and could not be decompressed. Notify pipeline team.");
                }

                UnloadAssetBundle();
                LEGOLogger.LogPopupAndWarningMessage($"Decoration with ID: '{Args.ID}' in revision: '{Args.Revision}' is corrupted and could not be decompressed. Notify pipeline team.");
            }
            return false;
        }

        public Texture2D[] Decorations { get; private set; }
    }
}
