/*
 * Screenshot behaviour whose capture rect is supplied from outside through SetRect. Its masks
 * choose which rendering layers are drawn in the opaque pass and in the transparent pass.
 */
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX.PayAttention
{
    internal class PayAttentionScreenshotBehavior : CameraBasedScreenshotBehaviour
    {
        private Rect _rect;

        public void SetRect(Rect rect)
        {
            _rect = rect;
        }

        /// <summary>
        /// Ignores the camera and aspect; the result is the default empty rect until SetRect is
        /// called.
        /// </summary>
        public override Rect SetupRect(Camera camera, float cameraAspect)
        {
            return _rect;
        }

        public override int SetupOpaqueMask()
        {
            // Each layer index becomes one bit, so layers 2 and 5 would give 4 | 32 = 36.
            return ((1 << RenderingManager.BACKGROUND_LAYER) |
                    (1 << RenderingManager.OPAQUE_LAYER) |
                    (1 << RenderingManager.OPAQUE_SELECTION_LAYER) |
                    (1 << RenderingManager.GHOST_LAYER) |
                    (1 << RenderingManager.ARROW_LAYER));
        }

        public override int SetupTransparentMask()
        {
            return ((1 << RenderingManager.TRANSPARENT_LAYER) |
                    (1 << RenderingManager.TRANSPARENT_SELECTION_LAYER) |
                    (1 << RenderingManager.GHOST_TRANSPARENT_LAYER));
        }
    }
}
