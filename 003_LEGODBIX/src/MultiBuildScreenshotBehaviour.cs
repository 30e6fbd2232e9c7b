/*
 * Sets up a snapshot camera that renders from exactly the scene camera's current viewpoint against
 * a solid background colour. It also supplies the layer masks for the opaque and transparent
 * passes. SetupCamera copies the lens settings and pose instead of framing the target, so the
 * snapshot shows the same view as the scene camera.
 */
using LEGO.ModelSDK;
using LEGO.DBIX.UI;
using UnityEngine;

namespace LEGO.DBIX
{
    public class MultiBuildScreenshotBehaviour : CameraBasedScreenshotBehaviour
    {
        public override string TextureName { get; protected set; } = "MultiBuildScreenshotBehaviourRT";
        public override bool BlendBackground { get; protected set; } = true;

        public override SnapshotRenderingCamera SetupCamera(Transform cameraTransform,
            Camera snapshotCamera,
            Transform target,
            Transform screenshotWidgetTransform,
            float aspectRatio)
        {
            SetCameraMode(snapshotCamera, false);
            var sceneCamera = cameraTransform.GetComponent<Camera>();

            snapshotCamera.fieldOfView = sceneCamera.fieldOfView;
            snapshotCamera.nearClipPlane = sceneCamera.nearClipPlane;
            snapshotCamera.farClipPlane = sceneCamera.farClipPlane;

            // The snapshot clears to a solid colour obtained for the target instead of drawing the
            // scene background.
            snapshotCamera.clearFlags = CameraClearFlags.SolidColor;
            snapshotCamera.backgroundColor = GetTransparentColor(target.gameObject);

            snapshotCamera.transform.SetPositionAndRotation(cameraTransform.position, cameraTransform.rotation);

            // The scene camera is expected to carry a CameraBackground component.
            BackgroundRenderer = sceneCamera.GetComponent<CameraBackground>().backgroundRenderer;

            // Reuses the component on repeat calls and adds it only the first time.
            SnapshotRenderingCamera snapshotRenderingCamera = snapshotCamera.GetComponent<SnapshotRenderingCamera>();
            if (snapshotRenderingCamera == null)
            {
                snapshotRenderingCamera = snapshotCamera.gameObject.AddComponent<SnapshotRenderingCamera>();
            }

            return snapshotRenderingCamera;
        }
        /// <summary>
        /// Each layer index n contributes bit 1 &lt;&lt; n, so the mask selects both the normal
        /// layer and the selection layer of each kind.
        /// </summary>
        public override int SetupOpaqueMask()
        {
            return (1 << RenderingManager.OPAQUE_LAYER) |
                   (1 << RenderingManager.OPAQUE_SELECTION_LAYER);
        }
        public override int SetupTransparentMask()
        {
            return (1 << RenderingManager.TRANSPARENT_LAYER) |
                   (1 << RenderingManager.TRANSPARENT_SELECTION_LAYER );
        }
    }
}
