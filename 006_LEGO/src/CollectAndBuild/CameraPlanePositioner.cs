/*
 * At Start, sets this object's local y to riseAmount times the camera's full orthographic view
 * height; for example, size 5 and riseAmount 0.25 give y = 2.5.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class CameraPlanePositioner : MonoBehaviour
    {
        public float riseAmount = 0;
        public Camera _targetCam;

        // Use this for initialization
        void Start()
        {
            Vector3 newPos = transform.localPosition;
            newPos.y = _targetCam.orthographicSize * 2 * riseAmount;
            transform.localPosition = newPos;
        }


    }
}
