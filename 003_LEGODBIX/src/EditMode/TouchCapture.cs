/*
 * Each frame, reports where a press ended and logs the position. The first touch's end is used
 * when touches exist, otherwise a left mouse release, and PayAttentionTouchUpEvent is raised with
 * the screen position.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class TouchCapture : MonoBehaviour
    {
        public event PayAttentionTouchUp PayAttentionTouchUpEvent;

        public delegate void PayAttentionTouchUp(Vector3 position);

        private void Update()
        {
            if (Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Ended)
                {
                    Debug.Log("touch: " + touch.position);
                    PayAttentionTouchUpEvent?.Invoke(touch.position);
                }

                // While any finger is down, mouse input is skipped for that frame.
                return;
            }

            if (Input.GetMouseButtonUp(0))
            {
                Debug.Log("touch: " + Input.mousePosition);
                PayAttentionTouchUpEvent?.Invoke(Input.mousePosition);
            }
        }
    }
}
