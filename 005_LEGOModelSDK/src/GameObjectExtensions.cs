using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Destroys an object built from compound entities through its CompoundEntityInstance, so
        /// its assets and material references are released; other objects are simply destroyed.
        /// </summary>
        public static void LEGODestroy(this GameObject gameObject)
        {
            var instance = gameObject.GetComponent<CompoundEntityInstance>();
            if (instance != null)
            {
                instance.Destroy();
            }
            else
            {
                Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Adds the curvature radius to the mesh of every renderer under the object.
        /// </summary>
        public static void AddCurvatureRadius(this GameObject gameObject, float maxRadius)
        {
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                renderer.ProcessMesh(maxRadius);
            }
        }

        /// <summary>
        /// Gives the renderers of target the shared materials of the renderers of source, pairing
        /// them in hierarchy order.
        /// </summary>
        public static void MatchObjectsMaterials(GameObject source, GameObject target)
        {
            var sourceRenderers = source.GetComponentsInChildren<Renderer>(true);
            var targetRenderers = target.GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < sourceRenderers.Length && i < targetRenderers.Length; i++)
            {
                targetRenderers[i].sharedMaterials = sourceRenderers[i].sharedMaterials;
            }
        }

        /// <summary>
        /// The world-space box around every renderer under the object.
        /// </summary>
        public static Bounds GetAABounds(this GameObject gameObject)
        {
            return gameObject.GetAABounds<Renderer>();
        }

        /// <summary>
        /// The world-space box around every T under the object, or an empty box at its position
        /// when there is none.
        /// </summary>
        public static Bounds GetAABounds<T>(this GameObject gameObject) where T : Renderer
        {
            var renderers = gameObject.GetComponentsInChildren<T>();
            if (renderers.Length == 0)
            {
                return new Bounds(gameObject.transform.position, Vector3.zero);
            }

            var bounds = renderers[0].bounds;
            for (var i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            return bounds;
        }
    }
}
