using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Snapshot behavior used on BRITERO and eop to position the target and camera.
    /// </summary>
    public abstract class BrickBasedScreenshotBehaviour : ScreenshotBehavior
    {
        // Angle used when placed inside a brick list.
        public virtual Vector3 Angle { get; protected set; } = new Vector3(-30f, -30f, 0f);

        public override SnapshotRenderingCamera SetupCamera
        (
            Transform cameraTransform,
            Camera snapshotCamera,
            Transform target,
            Transform screenshotWidgetTransform,
            float aspectRatio)
        {
            // General rendering setup //
            SetCameraMode(snapshotCamera, true);

            // Some automatic setup.  This is required due to high variation of the aspect ratio of our photo target widgets.
            target.SetParent(screenshotWidgetTransform);
            // The target is reset to the widget origin before it is measured so the previous
            // placement doesn't affect the bounds.
            target.localPosition = Vector3.zero;
            target.localRotation = Quaternion.identity;
            var bounds = target.gameObject.GetAABounds<Renderer>();
            // Rotates about the bounds centre so the part stays centred. The bounds are measured
            // again afterwards because rotation changes the axis-aligned box.
            target.RotateAround(bounds.center, Vector3.up, Angle.y);
            target.RotateAround(bounds.center, Vector3.right, Angle.x);
            bounds = target.gameObject.GetAABounds<Renderer>();

            float hypotenuse = Mathf.Sqrt(bounds.size.x * bounds.size.x + bounds.size.z * bounds.size.z); // This is the diagonal of the side (front) of the element
            // The full 3D diagonal of the box. Backing the camera off by this amount keeps the
            // part in front of the near plane; for example, a 3x4x12 box gives 13.
            float distance = Mathf.Sqrt(bounds.size.y * bounds.size.y + hypotenuse * hypotenuse); // Here we have the diagonal of the element
            Vector3 targetBoundsCenter = screenshotWidgetTransform.InverseTransformPoint(bounds.center);
            snapshotCamera.orthographicSize = CameraSizeFromBounds(bounds, aspectRatio);

            snapshotCamera.transform.localPosition = targetBoundsCenter - new Vector3(0, 0, distance); // Acceptable min value to avoid clipping
            snapshotCamera.clearFlags = CameraClearFlags.SolidColor;
            snapshotCamera.backgroundColor = GetTransparentColor(target.gameObject);

            var localCamera = snapshotCamera.GetComponent<SnapshotRenderingCamera>();
            if (localCamera == null)
            {
                localCamera = snapshotCamera.gameObject.AddComponent<SnapshotRenderingCamera>();
            }

            localCamera.backgroundTexture = null;
            localCamera.backgroundColor = Color.white;
            // Magenta with zero alpha, passed as the overlay colour for snapshots.
            localCamera.overlayColor = new Color(1.0f, 0.0f, 1.0f, 0.0f);

            return localCamera;
        }

        public override void SetupLight(Light lightSource)
        {
            // Currently does not support dual lights.
            Matrix4x4 inverseLightMatrix = Matrix4x4.TRS(Vector3.zero, lightSource.transform.rotation, Vector3.one).inverse;
            Vector3 forward = inverseLightMatrix.MultiplyVector(Vector3.forward);
            Shader.SetGlobalVector(Constants.SHADER_VIEW_SPACE_LIGHT_DIR, new Vector4(forward.x, forward.y, forward.z, 0));
        }

        public override int SetupOpaqueMask()
        {
            return 1 << RenderingManager.SNAPSHOT_LAYER;
        }

        public override int SetupTransparentMask()
        {
            return 1 << RenderingManager.SNAPSHOT_TRANSPARENT_LAYER;
        }

        /// <summary>
        /// Letterboxes to the widget aspect ratio. For example, a 2.0 screen with a 1.0 widget
        /// gives width 0.5 and x 0.25; a narrower screen shrinks the height instead.
        /// </summary>
        public override Rect SetupRect(Camera camera, float cameraAspect)
        {
            // Snapshot widget setup
            Rect screenshot = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
            // Calculate width/height of camera widget
            float screenAspect = (float)Screen.width / (float)Screen.height;
            camera.aspect = screenAspect;
            if (screenAspect > cameraAspect)
            {
                screenshot.width = cameraAspect / screenAspect;
                screenshot.x = (1.0f - screenshot.width) / 2.0f;
            }
            else
            {
                screenshot.height = screenAspect / cameraAspect;
                screenshot.y = (1.0f - screenshot.height) / 2.0f;
            }
            return screenshot;
        }
    }
}
