/*
 * Aims a snapshot camera at a target brick for the alignment-elements screenshot. It looks down at
 * the brick from Angle and backs away along its view direction by the length of the bounds
 * diagonal. It copies the orthographic size of the EOP camera and clears to a transparent colour
 * chosen for the target. It returns the camera's SnapshotRenderingCamera, adding one if missing.
 */
using UnityEngine;
using LEGO.DBIX;
using LEGO.ModelSDK.Model;

namespace LEGO.DBIX
{
    public class AlignmentElementsScreenshotBehaviour : BrickBasedScreenshotBehaviour
    {
        public override string TextureName { get; protected set; } = "AlignmentElementsRT";
        public override Vector3 Angle { get; protected set; } = new Vector3(31, 0, 0);

        public override SnapshotRenderingCamera SetupCamera(Transform cameraTransform, Camera snapshotCamera, Transform target, Transform screenshotWidgetTransform, float aspectRatio)
        {
            SetCameraMode(snapshotCamera, true);
            target.GetComponent<SceneBrick>().CalculateBounds(true);
            var bricksBounds = target.GetComponent<SceneBrick>().GetBrickBounds();

            // Bounds diagonal, e.g. a size of (3, 4, 12) gives 13; backing off by this distance
            // places the camera outside the bounds.
            var wsDiag = Mathf.Sqrt(
                bricksBounds.size.x * bricksBounds.size.x +
                bricksBounds.size.y * bricksBounds.size.y +
                bricksBounds.size.z * bricksBounds.size.z);

            // The brick centre is converted into the widget's local space because it is assigned
            // as a localPosition below.
            Vector3 brickCenter = screenshotWidgetTransform.InverseTransformPoint(bricksBounds.center);

            snapshotCamera.transform.localPosition = Vector3.zero;
            snapshotCamera.transform.rotation = Quaternion.identity;
            // Rotation is set before position because the offset below uses the new forward
            // vector, a 31° downward pitch.
            snapshotCamera.transform.localRotation = Quaternion.Euler(Angle);

            // For example, a centre of (0, 1, 0) and a diagonal of 13 put the camera 13 units back
            // from the centre along its forward axis.
            snapshotCamera.transform.localPosition = brickCenter - snapshotCamera.transform.forward * wsDiag;

            // Uses the EOP camera's orthographic size so the snapshot shares its world scale.
            snapshotCamera.orthographicSize = DbixApplication.Instance.DbixUI.EopManager.EopCamera.Camera.orthographicSize;
            snapshotCamera.clearFlags = CameraClearFlags.SolidColor;
            snapshotCamera.backgroundColor = GetTransparentColor(target.gameObject);

            // Reuses an existing SnapshotRenderingCamera or adds one, then returns it to the
            // caller.
            var snapshotRenderingCamera = snapshotCamera.GetComponent<SnapshotRenderingCamera>();
            if (snapshotRenderingCamera == null)
            {
                snapshotRenderingCamera = snapshotCamera.gameObject.AddComponent<SnapshotRenderingCamera>();
            }
            return snapshotRenderingCamera;
        }
    
        public override void ResetCamera(Camera targetCamera)
        {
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
