/*
 * Fits the chosen RectTransforms to the device safe area. It turns Screen.safeArea from pixels
 * into 0–1 anchors relative to the canvas pixel rect. This runs on Awake, and ApplySafeArea is
 * public so it can be called again.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasHelper : MonoBehaviour
    {
        private Canvas canvas;

        void Awake()
        {
            canvas = GetComponent<Canvas>();
            ApplySafeArea();
        }

        [SerializeField] private RectTransform[] safeAreaTransformArray;
        [SerializeField]
        private float editorSafeAreaSimulation = 0.8f;

        public void ApplySafeArea()
        {
            // With no transforms listed, nothing is computed.
            if (safeAreaTransformArray == null || safeAreaTransformArray.Length == 0)
                return;

            Rect safeArea = Screen.safeArea;

            // Convert safe area rectangle from absolute pixels to normalized anchor coordinates
            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;
            // For example, a safe area starting at y 100 on a 2000-pixel-high canvas gives
            // anchorMin.y 0.05.
            anchorMin.x /= canvas.pixelRect.width;
            anchorMin.y /= canvas.pixelRect.height;
            anchorMax.x /= canvas.pixelRect.width;
            anchorMax.y /= canvas.pixelRect.height;

            for (int transformIndex = 0;
                transformIndex < safeAreaTransformArray.Length;
                ++transformIndex)
            {
                safeAreaTransformArray[transformIndex].anchorMin = anchorMin;
                safeAreaTransformArray[transformIndex].anchorMax = anchorMax;
            }
        }
    }
}
