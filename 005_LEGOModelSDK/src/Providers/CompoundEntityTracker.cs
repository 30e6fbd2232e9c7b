/*
 * Keeps a singleton map from each spawned GameObject to the compound entity that built it, and
 * unloads bundles when an object is destroyed or rebound. Register attaches a
 * CompoundEntityInstance whose Destroy calls back into UnloadGameObject. That method drops the map
 * entry and then unloads only the bundles that no remaining entry still uses. RebindCompoundEntity
 * swaps an object's entity the same way, releasing the old one's unshared resources.
 */
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.ModelSDK.Providers
{
    public class CompoundEntityTracker
    {
        /// <summary>
        /// This map is the only record of which bundles are still in use, so entries must be
        /// removed before their entity is unloaded.
        /// </summary>
        private Dictionary<GameObject, CompoundEntity> _draftMap;

        private static CompoundEntityTracker _instance;

        private CompoundEntityTracker() { _draftMap = new Dictionary<GameObject, CompoundEntity>(); }

        public static CompoundEntityTracker Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CompoundEntityTracker();
                return _instance;
            }
        }

        public CompoundEntityInstance Register(GameObject target, CompoundEntity draft, bool unloadAssets = true)
        {
            // The component's unload callback is this tracker's UnloadGameObject, so destroying
            // through the component keeps the map and the loaded bundles consistent.
            CompoundEntityInstance compoundEntityInstance = target.AddComponent<CompoundEntityInstance>();
            compoundEntityInstance.Draft = draft;
            compoundEntityInstance.UnloadCompoundEntity = UnloadGameObject;
            compoundEntityInstance.UnloadRecipes = unloadAssets;
            Add(target, draft);

            return compoundEntityInstance;
        }

        /// <summary>
        /// A key that is already mapped keeps its first entity, and the call returns false.
        /// </summary>
        public bool Add(GameObject key, CompoundEntity value)
        {
            if (_draftMap.ContainsKey(key) == false)
            {
                _draftMap[key] = value;
                return true;
            }
            return false;
        }

        public bool Remove(GameObject key)
        {
            if (_draftMap.ContainsKey(key))
            {
                _draftMap.Remove(key);
                return true;
            }
            return false;
        }

        public void Clear()
        {
            foreach (KeyValuePair<GameObject, CompoundEntity> entry in _draftMap)
            {
                // Destroyed GameObjects compare equal to null under Unity's equality, so they are
                // skipped.
                if (entry.Key != null) entry.Key.LEGODestroy();
            }
        }

        public void RebindCompoundEntity(GameObject targetGo, CompoundEntity newDraft)
        {
            if (_draftMap.ContainsKey(targetGo) == false)
            {
                LEGOLogger.LogWarning("Could not find object in draft map");
                return;
            }

            // The map is updated before the unload, so bundles shared by the old and the new
            // entity are seen as in use and stay loaded.
            CompoundEntity oldCompoundEntity = _draftMap[targetGo];
            _draftMap[targetGo] = newDraft;
            CompoundEntityInstance cee = targetGo.GetComponent<CompoundEntityInstance>();
            cee.Draft = newDraft;
            UnloadCompoundEntity(oldCompoundEntity, cee.UnloadRecipes);
        }

        /// <summary>
        /// The draft must already be out of the map for any of its bundles to be unloaded.
        /// Otherwise every bundle it uses is counted as in use. For example, if draft A uses g1 and
        /// g2 and the only remaining entry uses g2, only g1 is unloaded.
        /// </summary>
        public void UnloadCompoundEntity(CompoundEntity draft, bool unloadRecipes)
        {
            //Unload Assets in Use
            HashSet<BundleAsset> setAssets = new HashSet<BundleAsset>();
            foreach (KeyValuePair<GameObject, CompoundEntity> entry in _draftMap)
            {
                HashSet<BundleAsset> setOtherAssets = new HashSet<BundleAsset>();
                entry.Value.CollectConstituentEntities<BundleAsset>(ref setOtherAssets);
                setAssets.UnionWith(setOtherAssets);
            }
            HashSet<BundleAsset> setContentAssets = new HashSet<BundleAsset>();
            draft.CollectConstituentEntities<BundleAsset>(ref setContentAssets);
            // This is the set difference: the draft's bundles that no mapped entity still uses.
            IEnumerable<BundleAsset> inUseAssets = setContentAssets.Except(setAssets);
            foreach (BundleAsset unloadBundle in inUseAssets)
                unloadBundle.UnloadResources();

            //Unloads Recipes if non-shared
            if (unloadRecipes)
            {
                Entity[] baseEntities = draft.GetBaseEntities();
                if (baseEntities != null)
                {
                    foreach (Entity recipe in baseEntities)
                    {
                        // Recipes are unloaded only when unloadRecipes is set. Base entities that
                        // are bundles are skipped here, because the shared-use check above already
                        // handled them.
                        if (recipe != null && (recipe is BundleAsset) == false)
                            recipe.UnloadResources();
                    }
                }
            }

            Entity[] dataEntities = draft.GetDataEntities();
            if (dataEntities != null)
            {
                foreach (Entity dataEntry in dataEntities)
                {
                    // Child compound entities and the draft itself go back to Init status. Their
                    // data arrays are left in place.
                    if (dataEntry != null && dataEntry is CompoundEntity)
                        dataEntry.EntityStatus = EntityStatus.Init;
                }
            }

            draft.EntityStatus = EntityStatus.Init;
        }

        public void UnloadGameObject(GameObject gameObject, bool unloadRecipes)
        {
            if (_draftMap.ContainsKey(gameObject))
            {
                CompoundEntity draft = _draftMap[gameObject];
                // The entry is removed first, so this object's bundles no longer count as in use
                // during the unload.
                _draftMap.Remove(gameObject);
                UnloadCompoundEntity(draft, unloadRecipes);
            }
            else
            {
                LEGOLogger.LogWarning("Could not find draft in object map for gameObject with name -> " + gameObject);
            }
        }

        public static void PrintTracker()
        {
            LEGOLogger.LogDebug(">> START Printing 'CompoundEntityTracker'");
            foreach (KeyValuePair<GameObject, CompoundEntity> entry in Instance._draftMap)
                LEGOLogger.LogDebug("CompondEntityTracker Entry GO -> " + entry.Key.name + "   CompoundEntity Type -> " + entry.Value.GetType() + "   State -> " + entry.Value.EntityStatus);
            LEGOLogger.LogDebug("<< END Printing 'CompoundEntityTracker'");
        }
    }
}
