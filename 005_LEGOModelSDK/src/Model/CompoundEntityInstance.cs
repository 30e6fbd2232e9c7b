using LEGO.ModelSDK.Assets;
using System;
using UnityEngine;

namespace LEGO.ModelSDK.Model
{
    ///<summary>
    /// This is a handy reference to the hierarchy of the compound mesh objects,
    /// and ensures that the underlying CompoundEntities are not being reused.
    ///</summary>
    public class CompoundEntityInstance : MonoBehaviour
    {
        public CompoundEntity Draft;
        public Action<GameObject, bool> UnloadCompoundEntity { get; set; }
        public bool UnloadRecipes = true;

        private bool _markedForDestroy;

        /// <summary>
        /// Logs a warning when the object is destroyed without going through Destroy, because then
        /// assets and material counts are not released.
        /// </summary>
        private void OnDestroy()
        {
            if ( !_markedForDestroy)
            {
                LEGOLogger.LogWarning("Should not be disposing of BASE-made objects manually. Use GameObject.LEGODestroy() instead");
            }
        }

        /// <summary>
        /// Releases material references and tracked assets, then destroys the object. The order
        /// matters: the flag is set before Destroy so OnDestroy does not warn.
        /// </summary>
        public void Destroy()
        {
            Renderer[] comps = gameObject.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer comp in comps)
            {
                // Assumes every renderer has a shared material; a null sharedMaterial would throw
                // here.
                MaterialReferenceCounter.Decrement(comp.sharedMaterial.CleanName());
            }

            UnloadCompoundEntity?.Invoke(gameObject, UnloadRecipes);

            // Pruning after the decrements lets materials whose count dropped to zero be removed.
            AssetCache.PruneMaterialsCache();

            _markedForDestroy = true;
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
