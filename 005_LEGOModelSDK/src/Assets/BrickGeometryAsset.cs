/*
 * Turns a downloaded or supplied asset bundle into one brick's geometry, plus optional metadata
 * text, part info, shell normal map and alpha map. OnFinishedSuccessful drives the load.
 * ReadBundle obtains the bundle, and the assets are pulled out by ID or by fixed name. The static
 * switches may then scale or offset the geometry, and the bundle goes to the delayed-unload hook.
 * A second constructor wraps a caller's own GameObject as custom geometry, which UnloadResources
 * leaves alone while destroying bundle-loaded objects and returning the status to Init.
 */
using System;
using UnityEngine;

namespace LEGO.ModelSDK.Assets
{
    public sealed class BrickGeometryAsset : BundleAsset
    {
        private const string PART_INFO_FILE = "partinfo.json";

        // optional
        public GameObject FbxGeometry { get; private set; }

        //metadata xml
        public string MetaXml { get; private set; }

        // bricks part info
        public PartInfo PartMetaData { get; private set; }

        //different textures/decals per brick
        public Texture2D ShellNormalMap { get; private set; }
        public Texture2D AlphaMap { get; private set; }

        public bool CustomGeometry { get; private set; }

        /// <summary>
        /// These process-wide switches are read during each later OnFinishedSuccessful, so changing
        /// them does not touch bricks already loaded; set them before loading starts.
        /// </summary>
        public static bool OffsetDecorationSurfaces = false;
        public static bool ScaleDownBricks = false;
        public static bool IgnoreNormalMaps = false;

        /// <summary>
        /// When a bundle is given, loading runs at once: with no web request, ReadBundle accepts
        /// the bundle the base constructor stored.
        /// </summary>
        public BrickGeometryAsset(AssetArgs args, AssetBundle assetBundle = null) : base(args, assetBundle)
        {
            if (assetBundle != null)
                OnFinishedSuccessful();
        }

        // local customization geometry
        public BrickGeometryAsset(GameObject fbxGeometry) : base(new AssetArgs {ID = fbxGeometry?.name})
        {
            // The GameObject's name already became the asset ID above; a null object leaves the
            // asset marked invalid with no geometry.
            if (fbxGeometry != null)
            {
                FbxGeometry = fbxGeometry;
                // Marks the geometry as caller-owned, so UnloadResources skips destroying it and
                // its textures.
                CustomGeometry = true;
                EntityStatus = EntityStatus.Complete;
            }
            else
            {
                MarkedInvalid = true;
            }
        }

        public bool IsFoil()
        {
            // Returns true only when part info was loaded and its IsFoil text is non-empty and
            // converts to true; a bundle without partinfo.json gives false.
            return PartMetaData != null && !string.IsNullOrEmpty(PartMetaData.IsFoil) && Utils.ConvertStringToBool(PartMetaData.IsFoil);
        }
        

        public override bool OnFinishedSuccessful()
        {
            if ( ReadBundle() )
            {
                try
                {
                    // The main prefab must be named exactly like Args.ID, and the metadata text
                    // uses the ID plus "_meta"; for example, ID 3001 looks for 3001_meta.
                    FbxGeometry = Bundle.LoadAsset<GameObject>(Args.ID);
                    MetaXml = Bundle.LoadAsset<TextAsset>(Args.ID + "_meta")?.text;

                    var metaBin = Bundle.LoadAsset<TextAsset>(PART_INFO_FILE)?.text;

                    // The shell normal map is skipped on low-tier devices or when IgnoreNormalMaps
                    // is set, which leaves ShellNormalMap null.
                    if(!RenderingManager.IsLowTierDevice() && !IgnoreNormalMaps)
                        ShellNormalMap = Bundle.LoadAsset<Texture2D>("shell");
                    AlphaMap = Bundle.LoadAsset<Texture2D>("alpha");

                    // Only the FBX is required; missing metadata, part info or textures just leave
                    // their properties null.
                    if (FbxGeometry == null)
                    {
                        UnloadAssetBundle();

                        Tracking?.RecordWrongAssetError(GetType(), Args);

                        var message = $"Brick with ID: '{Args.ID}' in revision: '{Args.Revision}' did not have any FBX content in it. Notify Pipeline team";
                        ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                        LEGOLogger.LogPopupAndWarningMessage(message);

                        return false;
                    }

                    // Scaling runs before the decoration offset, and both run before part info is
                    // parsed.
                    if (ScaleDownBricks)
                    {
                        Utils.ScaleDownTransform(FbxGeometry, 0.006f);
                    }

                    if (OffsetDecorationSurfaces)
                    {
                        OffsetSurfaces(FbxGeometry);
                    }
                    
                    //add part info if available
                    if (!string.IsNullOrEmpty(metaBin))
                        PartMetaData = JsonUtility.FromJson<PartInfo>(metaBin);

                    UnloadAssetBundle();
                    return true;
                }
                catch
                {
                    // Any exception from loading, offsetting or parsing lands here; control then
                    // falls through to the shared unload and popup below, and the method returns
                    // false.
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    var message = $"Brick with ID: '{Args.ID}' in revision: '{Args.Revision}' is corrupted and could not be decompressed. Notify pipeline team.";
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
                }

                UnloadAssetBundle();
                LEGOLogger.LogPopupAndWarningMessage($"Brick with ID: '{Args.ID}' in revision: '{Args.Revision}' is corrupted and could not be decompressed. Notify pipeline team.");
            }
            return false;
        }

        /// <summary>
        /// Pushes decoration meshes outward along their normals by 0.0033 units; for example, a
        /// vertex at (0,0,0) with normal (0,1,0) ends at (0,0.0033,0). A root with no children is
        /// left untouched.
        /// </summary>
        private static void OffsetSurfaces(GameObject fbxGeometry)
        {
            if (fbxGeometry != null && fbxGeometry.transform.childCount > 0)
            {
                var meshFilters = fbxGeometry.GetComponentsInChildren<MeshFilter>(true);
                
                foreach (var meshFilter in meshFilters)
                {
                    // Only meshes whose direct parent name starts with "Decoration"
                    // (case-insensitive) are moved; the top-level object has no parent here, so
                    // it is skipped.
                    if (meshFilter.transform.parent != null && meshFilter.transform.parent.gameObject.name.StartsWith("Decoration", StringComparison.OrdinalIgnoreCase))
                    {
                        // The shared mesh is edited in place, so every object using this mesh sees
                        // the offset.
                        var mesh = meshFilter.sharedMesh;

                        var vertices = mesh.vertices;
                        // The normals must hold one entry per vertex for the index in the loop to
                        // stay in range.
                        var normals = mesh.normals;
                        
                        for (var i = 0; i < vertices.Length; i++)
                        {
                            vertices[i] += normals[i] * 0.0033f;
                        }

                        mesh.vertices = vertices;
                        // Bounds are recomputed because the moved vertices can lie outside the old
                        // bounds, which Unity uses for culling.
                        mesh.RecalculateBounds();
                        meshFilter.sharedMesh = mesh;
                    }
                }
            }
        }

        /// <summary>
        /// Only bundle-loaded objects are destroyed, since custom geometry belongs to its caller;
        /// MetaXml is cleared in both cases.
        /// </summary>
        public override void UnloadResources()
        {
            UnloadAssetBundle();

            if (FbxGeometry != null && !CustomGeometry)
            {
                UnityEngine.Object.DestroyImmediate(FbxGeometry, true);
                FbxGeometry = null;
            }

            if (ShellNormalMap != null && !CustomGeometry)
            {
                UnityEngine.Object.DestroyImmediate(ShellNormalMap, true);
                ShellNormalMap = null;
            }

            if (AlphaMap != null && !CustomGeometry)
            {
                UnityEngine.Object.DestroyImmediate(AlphaMap, true);
                AlphaMap = null;
            }

            MetaXml = null;

            EntityStatus = EntityStatus.Init;
        }

        /// <summary>
        /// JsonUtility fills these fields by name from partinfo.json; every value stays text, which
        /// is why IsFoil() converts its flag.
        /// </summary>
        [Serializable]
        public class PartInfo
        {
            public string ItemId = string.Empty;
            public string Name = string.Empty;
            public string Item = string.Empty;
            public string SuperDesign = string.Empty;
            public string ElementLength = string.Empty;
            public string ImprintetElementNumber = string.Empty;
            public string IsFoil = string.Empty;
        }
    }
}
