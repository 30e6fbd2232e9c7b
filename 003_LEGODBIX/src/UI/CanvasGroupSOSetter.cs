/*
 * Publishes this object's CanvasGroup into a shared link asset on Awake.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class CanvasGroupSOSetter : MonoBehaviour
    {
        [SerializeField] private CanvasGroupSO canvasGroupSO;

        void Awake()
        {
            canvasGroupSO.canvasGroup = GetComponent<CanvasGroup>();
        }

        void OnDestroy()
        {
            // Clears the slot only if it still points here, so a newer owner's group is not wiped.
            if (canvasGroupSO.canvasGroup == GetComponent<CanvasGroup>())
            {
                canvasGroupSO.canvasGroup = null;
            }
        }
    }
}
