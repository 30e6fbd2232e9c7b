/*
 * Keeps a UI element at the screen position of a fixed world point: it reprojects through the
 * given camera every frame and when re-enabled.
 */
using UnityEngine;

namespace LEGO.DBIX.PayAttention
{
    public class PayAttentionUIWorldPosition : MonoBehaviour
    {
        private Camera _camera;

        public Vector3 Position { get; private set; }

        private void OnEnable()
        {
            if (_camera)
            {
                transform.position = _camera.WorldToScreenPoint(Position);
            }
        }

        public void SetPositionAndCamera(Vector3 position, Camera camera)
        {
            Position = position;
            _camera = camera;

            transform.position = _camera.WorldToScreenPoint(Position);
        }

        /// <summary>
        /// Unlike OnEnable, this does not check _camera, so SetPositionAndCamera must be called
        /// before the component updates.
        /// </summary>
        private void Update()
        {
            transform.position = _camera.WorldToScreenPoint(Position);
        }
    }
}
