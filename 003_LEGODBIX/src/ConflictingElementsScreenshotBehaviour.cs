/*
 * Frames a single brick for a snapshot, with the camera tilted by Angle. SetupCamera reads the
 * target's SceneBrick bounds and places the camera along its tilted forward axis, one box diagonal
 * back from the center. It then sizes the orthographic view so both the tilted height and the
 * width fit, and returns the camera's SnapshotRenderingCamera, adding one if none is present.
 * ResetCamera puts a camera back to fixed perspective settings.
 */
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX
{
  public class ConflictingElementsScreenshotBehaviour : BrickBasedScreenshotBehaviour
  {
    public override string TextureName { get; protected set; } = "ConflictingElementsRT";
    
    public override Vector3 Angle { get; protected set; } = new Vector3(31f, 0f, 0f);

    public override SnapshotRenderingCamera SetupCamera(Transform cameraTransform, Camera snapshotCamera, Transform target, Transform screenshotWidgetTransform, float aspectRatio)
    {
      SetCameraMode(snapshotCamera, true);
      Transform brick = target;
      brick.GetComponent<SceneBrick>().CalculateBounds();
      Bounds bricksBounds = brick.GetComponent<SceneBrick>().GetBrickBounds();
      // The box diagonal, e.g. size (3, 4, 12) gives 13, keeps the camera outside the brick
      // whatever its shape.
      float distance = Mathf.Sqrt(bricksBounds.size.x * bricksBounds.size.x + bricksBounds.size.y * bricksBounds.size.y + bricksBounds.size.z * bricksBounds.size.z);
      // The center is converted with the widget transform because the camera is placed through
      // localPosition.
      Vector3 boundsCenter = screenshotWidgetTransform.InverseTransformPoint(bricksBounds.center);
      snapshotCamera.transform.localPosition = Vector3.zero;
      snapshotCamera.transform.rotation = Quaternion.identity;
      snapshotCamera.transform.localRotation = Quaternion.Euler(Angle);
      snapshotCamera.transform.localPosition = boundsCenter - snapshotCamera.transform.forward * distance;

      // Half of the box's apparent height at pitch Angle.x is height times cos plus depth times
      // sin, over 2; at 31 degrees a 1x1x1 box gives (0.857 + 0.515) / 2, about 0.686.
      snapshotCamera.orthographicSize = (Mathf.Abs(bricksBounds.size.y * Mathf.Cos(Angle.x * Mathf.Deg2Rad)) +  Mathf.Abs(bricksBounds.size.z * Mathf.Sin(Angle.x * Mathf.Deg2Rad))) / 2;
      
      // The visible width is 2 * size * aspect; if the brick is wider, the size is raised to fit
      // it, e.g. width 4 at aspect 1.5 needs size 4/3.
      if(bricksBounds.size.x > snapshotCamera.orthographicSize * 2  * aspectRatio)
        snapshotCamera.orthographicSize = bricksBounds.size.x / (2 * aspectRatio);

      snapshotCamera.clearFlags = CameraClearFlags.SolidColor;
      // The solid clear color comes from the target, so the snapshot background matches what
      // GetTransparentColor picks for it.
      snapshotCamera.backgroundColor = GetTransparentColor(target.gameObject);
      
      SnapshotRenderingCamera snapshotRenderingCamera = snapshotCamera.GetComponent<SnapshotRenderingCamera>(); 
      if(snapshotRenderingCamera == null)
        snapshotRenderingCamera = snapshotCamera.gameObject.AddComponent<SnapshotRenderingCamera>();

      return snapshotRenderingCamera;
    }

    
    public override void ResetCamera(Camera targetCamera)
    {
      targetCamera.fieldOfView = 17.06101f;
      targetCamera.nearClipPlane = 0.3f;
      targetCamera.farClipPlane = 1000f;
      targetCamera.clearFlags = CameraClearFlags.SolidColor;
      targetCamera.backgroundColor = new Color(49f, 77f, 121f, 0f);
      targetCamera.transform.position = Vector3.zero;
      targetCamera.transform.rotation = Quaternion.identity;
    }
  }
}
