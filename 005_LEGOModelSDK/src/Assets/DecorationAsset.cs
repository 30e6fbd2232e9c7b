/*
 * Holds one decoration texture, either loaded from a bundle by the asset's ID or supplied by the
 * caller. OnFinishedSuccessful reads the bundle, takes the texture named Args.ID and passes the
 * bundle to the delayed-unload hook. A caller-supplied texture skips loading and is not destroyed
 * by UnloadResources.
 */
using System;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public sealed class DecorationAsset : BundleAsset
    {
        public DecorationAsset(AssetArgs args, AssetBundle bundle = null) : base(args, bundle)
        {
            if (bundle != null)
                OnFinishedSuccessful();
        }

        /// <summary>
        /// The texture's name becomes the ID, and a null texture marks the asset invalid.
        /// </summary>
        public DecorationAsset(Texture2D decoration) : base(new AssetArgs {ID = decoration?.name})
        {
            if (decoration != null)
            {
                Decoration = decoration;
                _customDecoration = true;
                EntityStatus = EntityStatus.Complete;
            }
            else
            {
                MarkedInvalid = true;
            }
        }

        public override bool OnFinishedSuccessful()
        {
            if (ReadBundle())
            {
                try
                {
                    // The texture must be named exactly like Args.ID; a bundle whose only texture
                    // has another name fails here.
                    Decoration = Bundle.LoadAsset<Texture2D>(Args.ID);
                    if (Decoration == null)
                    {
                        UnloadAssetBundle();

                        Tracking?.RecordWrongAssetError(GetType(), Args);
                        var message = $"Can't load required data from DecorationAsset ID '{Args.ID}'";
                        ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                        LEGOLogger.LogWarning(message);

                        return false;
                    }

                    UnloadAssetBundle();
                    return true;
                }
                catch
                {
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    var message = $"DecorationAsset '{Args.ID}' failed postprocessing";
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                }

                UnloadAssetBundle();
                LEGOLogger.LogWarning("DecorationAsset '{0}' failed postprocessing", Args.ID);
            }
            return false;
        }
        
        public override void UnloadResources()
        {
            // Caller-supplied textures stay alive; only bundle-loaded ones are destroyed.
            if (Decoration != null && !_customDecoration)
            {
                UnityEngine.Object.DestroyImmediate(Decoration, true);
                Decoration = null;
            }

            EntityStatus = EntityStatus.Init;

        }

        public Texture2D Decoration { get; private set; }

        /// <summary>
        /// This flag is set only by the texture constructor, and it decides ownership in
        /// UnloadResources.
        /// </summary>
        private readonly bool _customDecoration;
    }
}
