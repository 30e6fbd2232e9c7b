/*
 * Caches its own RectTransform in Awake for scroll code; its arrival and start hooks do nothing.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class ScrollItem : MonoBehaviour
    {
        public RectTransform rectTransform;

        void Awake() {
            rectTransform = GetComponent<RectTransform>();
        }

        public void OnScrollArrived()
        {
        }

        public void OnScrollStarted()
        {
        }
    }
}
