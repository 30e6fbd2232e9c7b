/*
 * Sets up a snapshot camera for the animated alignment-elements render. It copies the given
 * camera's pose, switches mode through SetCameraMode, recalculates the target brick's bounds and
 * clears to a transparent colour chosen for the target. SetupCamera returns the camera's
 * SnapshotRenderingCamera, adding one if missing. ResetCamera puts fixed perspective defaults back
 * at the origin.
 */
using UnityEngine;
using LEGO.ModelSDK.Model;

namespace LEGO.DBIX
{
    public class AlignmentElementsAnimationCameraBehaviour : BrickBasedScreenshotBehaviour
    {
        public override string TextureName { get; protected set; } = "AlignmentElementsAnimationRT";
        public override Vector3 Angle { get; protected set; } = new Vector3(31, 0, 0);

        public override SnapshotRenderingCamera SetupCamera(Transform cameraTransform, Camera snapshotCamera, Transform target, Transform screenshotWidgetTransform, float aspectRatio)
        {
            SetCameraMode(snapshotCamera, true);
            // The target must carry a SceneBrick; its bounds are recalculated before rendering.
            target.GetComponent<SceneBrick>().CalculateBounds(true);

            snapshotCamera.transform.position = cameraTransform.position;
            snapshotCamera.transform.rotation = cameraTransform.rotation;

            snapshotCamera.clearFlags = CameraClearFlags.SolidColor;
            snapshotCamera.backgroundColor = GetTransparentColor(target.gameObject);

            var snapshotRenderingCamera = snapshotCamera.GetComponent<SnapshotRenderingCamera>();
            // The component is added only when missing, so repeated setups reuse one instance.
            if (snapshotRenderingCamera == null)
            {
                snapshotRenderingCamera = snapshotCamera.gameObject.AddComponent<SnapshotRenderingCamera>();
            }
            return snapshotRenderingCamera;
        }
    
        public override void ResetCamera(Camera targetCamera)
        {
            // Restores fixed projection, clip and clear settings and moves the camera back to the
            // world origin with no rotation.
            targetCamera.fieldOfView = 17.06101f;
            targetCamera.nearClipPlane = 0.3f;
            targetCamera.farClipPlane = 1000f;
            targetCamera.clearFlags = CameraClearFlags.SolidColor;
            targetCamera.backgroundColor = new Color(49, 77, 121, 0);
            targetCamera.transform.position = Vector3.zero;
            targetCamera.transform.rotation = Quaternion.identity;
        }
    }
}
