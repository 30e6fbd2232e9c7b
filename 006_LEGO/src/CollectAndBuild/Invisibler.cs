/*
 * Each time it is enabled, logs a message and sets the alpha of an attached CanvasGroup to zero;
 * without a CanvasGroup it only logs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class Invisibler : MonoBehaviour
    {
        void OnEnable()
        {
            Debug.Log("OnEnable");
            CanvasGroup cg = GetComponent<CanvasGroup>();
            if (cg != null)
            {
                cg.alpha = 0;
            }
        }
    }
}
