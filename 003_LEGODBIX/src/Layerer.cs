using LEGO.DBIX.UI;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    /// <summary>
    /// Use for extra gameobject, for example for adding AR immersive gameobject. It will assign the layer to new gameobject and the children.
    /// </summary>
    public class Layerer : MonoBehaviour
    {
        [SerializeField] private string layerName = default;
        void Awake()
        {
            int layer = LayerMask.NameToLayer(layerName);
            // NameToLayer returns -1 for an unknown name; the error is only logged and the walk
            // still runs with -1.
            if (layer == -1)
            {
                Debug.LogError("There should be a layer named:" + layerName);
            }
            SetLayerRecursively(this.gameObject, layer);
        }

        void SetLayerRecursively(GameObject obj, int newLayer)
        {
            // Don't do recursion on sub objects which are another Layerer component
            if (this.gameObject != obj && obj.GetComponent<Layerer>() != null)
            {
                return;
            }

            obj.layer = newLayer;

            var camera = obj.GetComponent<Camera>();
            if (camera != null)
            {
                // Change the cameras culling flag so that it doesnt render the old layers source
                camera.cullingMask = 1 << newLayer;
            }
            
            var light = obj.GetComponent<Light>();
            if (light != null)
            {
                // Change the lights culling flag so that it doesnt light the old layers source
                light.cullingMask = 1 << newLayer;
            }
            
            var physicRaycaster = obj.GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>();
            if (physicRaycaster != null)
            {
                // Change the PhysicRaycaster event mask flag so raycaster still work as expected
                physicRaycaster.eventMask = (1 << newLayer);
            }

            // Children are visited depth first; each child's own Layerer check runs before its
            // layer changes.
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                SetLayerRecursively(obj.transform.GetChild(i).gameObject, newLayer);
            }
        }
    }
}
