using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Scripts that controls the viewport of a camera(to be used on eop).
    /// </summary>
    public class ViewportController : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        private RectTransform _rectTransform;

        /// <summary>
        /// Recalculate the viewport of the camera based on the RectTransform which the
        /// script is attached to.
        /// </summary>
        private void UpdateCameraViewport()
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            var viewportRect = _rectTransform.GetScreenSpaceRect();

            _camera.rect = new Rect(viewportRect.xMin / Screen.width, viewportRect.yMin / Screen.height, viewportRect.width / Screen.width, viewportRect.height / Screen.height);
        }

        /// <summary>
        /// Recomputed every frame so layout or screen-size changes follow immediately.
        /// </summary>
        void Update()
        {
            UpdateCameraViewport();
        }
    }
}
