using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Snapshot behavior used on rendering the EOP brick.
    /// </summary>
    public class CameraBasedScreenshotBehaviour : ScreenshotBehavior
    {
        /// <summary>
        /// Name of the render texture used for this behaviour.
        /// </summary>
        public override string TextureName { get; protected set; } = "CameraBasedScreenshotBehaviourRT";

        /// <summary>
        /// Copies the supplied camera transform instead of framing the target, so the snapshot
        /// matches the live view.
        /// </summary>
        public override SnapshotRenderingCamera SetupCamera
        (
            Transform cameraTransform,
            Camera snapshotCamera,
            Transform target,
            Transform screenshotWidgetTransform,
            float aspectRatio)
        {
            // General rendering setup //
            SetCameraMode(snapshotCamera, false);
            // Some automatic setup.  This is required due to high variation of the aspect ratio of our photo target widgets.
            snapshotCamera.transform.SetPositionAndRotation(cameraTransform.position, cameraTransform.rotation);

            var localCamera = snapshotCamera.GetComponent<SnapshotRenderingCamera>();
            if (localCamera == null)
            {
                localCamera = snapshotCamera.gameObject.AddComponent<SnapshotRenderingCamera>();
            }

            return localCamera;
        }

        public override void SetupLight(Light lightSource)
        {
            // No actions needed here
        }

        public override int SetupOpaqueMask()
        {
            // The opaque mask covers the background, opaque, opaque-selection and arrow layers, so
            // the snapshot includes scene extras as well as bricks.
            return (1 << RenderingManager.BACKGROUND_LAYER) | (1 << RenderingManager.OPAQUE_LAYER) | (1 << RenderingManager.OPAQUE_SELECTION_LAYER) | (1 << RenderingManager.ARROW_LAYER);
        }

        public override int SetupTransparentMask()
        {
            // The transparent mask covers both the normal and the selection transparent layers.
            return (1 << RenderingManager.TRANSPARENT_LAYER) | (1 << RenderingManager.TRANSPARENT_SELECTION_LAYER);
        }

        /// <summary>
        /// Whole-width rect whose height is the given aspect value rather than a 0..1 fraction.
        /// </summary>
        public override Rect SetupRect(Camera camera, float cameraAspect)
        {
            // Snapshot widget setup
            return new Rect(0.0f, 0.0f, 1.0f, cameraAspect);
        }
    }
}
