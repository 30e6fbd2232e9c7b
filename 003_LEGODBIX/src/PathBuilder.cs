/*
 * Builds the scene objects for a PathInfo: a GameObject with a SceneBrick for each brick draft
 * under a new root, then an explosion root Transform for each explosion, with inactive variant
 * parts beneath it. CreateBricks must run first, because CreateExplosionsRoots reads the
 * BricksRoot, SceneBricksList and BricksMap it sets. Both methods return false at the first brick
 * or variant that fails to build and leave whatever was already created in place. The Parts,
 * ExplosionRoots and ExplosionsVariantMapping dictionaries filled here are the ones
 * ExplosionsManager later works on.
 */
using LEGO.DBILib;
using LEGO.DBIX.Model;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using System.Collections.Generic;

using UnityEngine;

namespace LEGO.DBIX
{
    public static class PathBuilder
    {


        /// <summary>
        /// Create the BricksRoot object, instantiate the bricks from the in-memory PathDraft and store the result in BricksMap.
        /// </summary>
        /// <param name="pathInfo">Context to update.</param>
        /// <returns>True if successful.</returns>
        public static bool CreateBricks(PathInfo pathInfo)
        {
            pathInfo.BricksRoot = new GameObject("BI_Path");

            CompoundEntityTracker.Instance.Register(pathInfo.BricksRoot, pathInfo.PathDraft, true);

            pathInfo.BricksMap = new Dictionary<Brick, SceneBrick>();

            // The index counts only bricks that have a draft, so names stay distinct even when
            // design ids repeat. For example, the third brick built, with design id 3001, is named
            // 3001-2.
            int nameIndex = 0;
            bool returnValue = true;
            foreach (var brickPair in pathInfo.PathBricksMap)
            {
                if (brickPair.Value != null)
                {
                    string gameObjectName = brickPair.Key.Design.Id.ToString();

                    // Add an index identifier
                    gameObjectName = gameObjectName + "-" + nameIndex;
                    ++nameIndex;

                    GameObject brickAssetGO = new GameObject(gameObjectName);

                    var sceneBrick = brickAssetGO.AddComponent<SceneBrick>();
                    // Set Bag value on the pathInfo
                    try
                    {
                        // A brick with no bag entry makes the indexer throw, and the empty catch
                        // leaves Bag at its default.
                        sceneBrick.Bag = pathInfo.BrickBagMapping[brickPair.Key];
                    }
                    catch { }
                    // The brick is mapped before Setup. A brick whose Setup fails therefore stays
                    // in BricksMap and in SceneBricksList, and the loop stops at it.
                    pathInfo.BricksMap.Add(brickPair.Key, sceneBrick);
                    sceneBrick.transform.SetParent(pathInfo.BricksRoot.transform, true);

                    if (!sceneBrick.Setup(brickPair.Value, brickPair.Key, DbixApplication.Instance.DbixAppConfig.UseBrickFirstPartTransformation, true, false))
                    {
                        returnValue = false;
                        break;
                    }

                    VisibilityManager.SetVisibility(sceneBrick, SceneBrickVisibility.NO_GHOSTING);
                }
                else
                {
                    LEGOLogger.LogWarning("Could not locate brick draft '{0}' in cache. This should never happen",
                        brickPair.Key.Design.Id.ToString());
                }
            }

            // Built from whatever entries exist, including after an early stop.
            pathInfo.SceneBricksList = new List<SceneBrick>(pathInfo.BricksMap.Values);

            return returnValue;
        }


        /// <summary>
        /// Create the explosions roots and all the exploded parts from the existing bricks in BricksMap. Populate 
        /// ExplosionRoots and ExplosionVariants.
        /// </summary>
        /// <param name="pathInfo">Context to update.</param>
        /// <returns>True of successful.</returns>
        public static bool CreateExplosionsRoots(PathInfo pathInfo)
        {
            bool result;
            // Collects every part Transform. When two bricks list the same part, the first brick's
            // transform is kept.
            foreach (SceneBrick brick in pathInfo.SceneBricksList)
            {
                foreach (var part in brick.BrickParts)
                {
                    if (!pathInfo.Parts.ContainsKey(part.Key))
                    {
                        pathInfo.Parts.Add(part.Key, part.Value);
                    }
                }
            }
            result = true;
            // Roots are built under BricksRoot for each step's own explosions and for each extra
            // view's explosions. The first failure ends the whole pass, and with no steps the
            // result stays true.
            foreach (StepInfo step in pathInfo.Steps)
            {
                foreach (Explode explosion in step.Explosions)
                {
                    result = CreateExplosionRoot(pathInfo, pathInfo.BricksRoot.transform, explosion);
                    if (!result)
                    {
                        return result;
                    }
                }
                foreach (ExtraView extraView in step.ExtraViews)
                {
                    foreach (Explode viewExplosion in extraView.View.Explosions)
                    {
                        result = CreateExplosionRoot(pathInfo, pathInfo.BricksRoot.transform, viewExplosion);
                        if (!result)
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        private static bool CreateExplosionRoot(PathInfo pathInfo, Transform parent, Explode explosion)
        {
            GameObject explosionRoot = new GameObject("Explosion_" + explosion.Name);
            explosionRoot.transform.SetParent(parent, true);
            // The root starts at the unexploded rig pose relative to its parent. That parent is
            // BricksRoot for a top-level explosion, or the enclosing explosion's root for a nested
            // one, so nested roots move with their parents.
            explosionRoot.transform.localPosition = explosion.RigTransformation.Position.UnityValue.ToUnityVector3();
            explosionRoot.transform.localRotation = explosion.RigTransformation.Rotation.UnityValue.ToUnityQuaternion();

            // An explosion met again still gets a new GameObject, but only the first root and the
            // first variant dictionary are recorded.
            if (!pathInfo.ExplosionRoots.ContainsKey(explosion))
            {
                pathInfo.ExplosionRoots.Add(explosion, explosionRoot.transform);
            }

            Dictionary<GameObject, GameObject> variantLink = new Dictionary<GameObject, GameObject>();
            if (!pathInfo.ExplosionsVariantMapping.ContainsKey(explosion))
            {
                pathInfo.ExplosionsVariantMapping.Add(explosion, variantLink);
            }

            foreach (ExplodedPart part in explosion.ExplodedParts)
            {
                if (pathInfo.Parts.ContainsKey(part.Part))
                {
                    // Only parts with a variant id get a replacement object, whose geometry asset
                    // is looked up in the explosion draft by that id.
                    Identifier? variant = part.GetVariant();
                    if (variant != null)
                    {
                        GameObject originalPart = pathInfo.Parts[part.Part].gameObject;
                        BrickGeometryAsset brickGeometryAsset = pathInfo.ExplosionsDraft.GetBundleAssetWithID(variant.Value.Id.ToString()) as BrickGeometryAsset;
                        GameObject variantPart = CreateVariantPart(part.Part, brickGeometryAsset.FbxGeometry, pathInfo, brickGeometryAsset.IsFoil());
                        // A failed variant returns false at once, without building the remaining
                        // variants or nested roots, and the false passes up through every caller.
                        if (variantPart == null)
                        {
                            return false;
                        }
                        variantLink[originalPart] = variantPart;
                        // Parked under the explosion root, inactive, until ReplacePartWithVariant
                        // swaps it in.
                        variantPart.transform.SetParent(explosionRoot.transform, true);
                    }
                }
            }

            foreach (Explode nestedExplosion in explosion.Explosions)
            {
                if (!CreateExplosionRoot(pathInfo, explosionRoot.transform, nestedExplosion))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the first SceneBrick in BricksMap that owns the part and builds the part from the
        /// variant geometry under that brick's part instance id. It returns the part inactive with
        /// -v added to its name, or null if CreatePart fails.
        /// </summary>
        private static GameObject CreateVariantPart(Part part, GameObject prefab, PathInfo pathInfo, bool isFoil)
        {
            SceneBrick sceneBrick = null;
            foreach (SceneBrick candidate in pathInfo.BricksMap.Values)
            {
                if (candidate.BrickParts.ContainsKey(part))
                {
                    sceneBrick = candidate;
                    break;
                }
            }
            string brickPartInstanceID = sceneBrick.Brick.GetBrickPartInstanceID(part, true);
            if (!sceneBrick.CreatePart(part, brickPartInstanceID, prefab, isFoil, out var variant))
            {
                return null;
            }
            variant.name += "-v";
            variant.SetActive(false);

            return variant;
        }
    }
}
