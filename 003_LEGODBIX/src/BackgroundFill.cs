/*
 * Keeps a quad filling the view of a camera, placed farClipOffset in front of the far clip plane.
 * Each LateUpdate compares cached FOV, aspect, projection mode and orthographic size with the
 * camera and re-fits only when one has changed. Both fitting paths refresh the cache. SetCamera
 * swaps the camera and re-fits at once.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public class BackgroundFill : MonoBehaviour 
    {
        [SerializeField] private float farClipOffset = 100f;
        [SerializeField] private Camera myCamera;
        /// <summary>
        /// Cached camera state, zero or false at first, so the first LateUpdate re-fits for any
        /// camera whose values differ from these defaults.
        /// </summary>
        private float _currentFOV;
        private float _aspect;
        private bool _isOrtho;
        private float _orthographicSize;

        private void LateUpdate() 
        {
            // Exact float comparison: any change at all triggers a re-fit. Only these four values
            // are watched, so a far-plane or position change alone does not trigger one.
            if (myCamera.fieldOfView != _currentFOV || myCamera.aspect != _aspect || myCamera.orthographic != _isOrtho || myCamera.orthographicSize != _orthographicSize)
            {
                UpdateTransform();
            }
        }

        private void UpdateTransformOrtho()
        {
            _isOrtho = myCamera.orthographic;
            _orthographicSize = myCamera.orthographicSize;
            _currentFOV = myCamera.fieldOfView;
            _aspect = myCamera.aspect;
            float dist = myCamera.farClipPlane - farClipOffset;
            // This small z nudge is in world space, not along the camera axis.
            Vector3 offsetValue = new Vector3(0, 0, 0.001f);

            transform.position = myCamera.transform.position + myCamera.transform.forward * dist + offsetValue;

            //transform is square
            float height = myCamera.orthographicSize * 2;
            // Width comes from the screen's pixel ratio, while the perspective path uses
            // camera.aspect.
            float width = (float)Screen.width / (float)Screen.height * height;

            transform.localScale = new Vector3(width, height, 1);
            transform.rotation = myCamera.transform.rotation;
        }
        
        public void UpdateTransform()
        {
            if (myCamera.orthographic)
            {
                UpdateTransformOrtho();
            }
            else
            {
                UpdateTransformPerspective();
            }
        }

        private void UpdateTransformPerspective() 
        {
            _isOrtho  = myCamera.orthographic;
            _orthographicSize = myCamera.orthographicSize;
            _currentFOV = myCamera.fieldOfView;
            _aspect     = myCamera.aspect;

            float dist = myCamera.farClipPlane - farClipOffset;

            transform.position    = myCamera.transform.position + myCamera.transform.forward * dist;
            // Visible height at that distance is 2·dist·tan(fov/2), e.g. FOV 60 and distance 900
            // give about 1039.2.
            float height          = Mathf.Tan((myCamera.fieldOfView * Mathf.Deg2Rad) * 0.5f) * dist * 2;
            transform.localScale  = new Vector3(height * myCamera.aspect, height, 1);
            transform.rotation    = myCamera.transform.rotation;
        }

        /// <summary>
        /// Replaces the tracked camera and re-fits immediately instead of waiting for the next
        /// LateUpdate.
        /// </summary>
        public void SetCamera(Camera camera)
        {
            myCamera = camera;
            UpdateTransform();
        }
    }
}
