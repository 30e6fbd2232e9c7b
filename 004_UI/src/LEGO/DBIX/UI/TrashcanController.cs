/*
 * Acts as a drop target for dragged items. Awake sizes the 2D collider to the image's rect.
 * CanDrop(true) subscribes TouchEnded to the input manager's touch-exit event. When a touch ends
 * in the main zone over the can, it plays a sound and raises ItemDroppedEvent. Every main-zone
 * touch end unsubscribes, so CanDrop must be called again for each drag.
 */
using System;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class TrashcanController : MonoBehaviour
    {
        [SerializeField] private CheckMarkDragController checkMarkDragController;
        public event ItemDroppedHandler ItemDroppedEvent;
        public delegate void ItemDroppedHandler();
        private bool _canDrop;

        private BoxCollider2D _boxColllider;

        private void Awake()
        {
            var dims = GetComponent<UnityEngine.UI.Image>().rectTransform.sizeDelta;

            _boxColllider = GetComponent<BoxCollider2D>();
            _boxColllider.size = new Vector3(dims.x, dims.y, 0);
        }


        public void CanDrop(bool drop = true)
        {
            _canDrop = drop;
            if (drop)
            {
                InputManager.Instance.AnyTouchExitRecognized += TouchEnded;
            }
        }

        public void TouchEnded(InputManager.Zone zone, Vector2 pos)
        {
            // Touches ending outside the main zone are ignored and leave the subscription in
            // place.
            if (!zone.HasFlag(InputManager.Zone.MAIN))
            {
                return;
            }

            // A drop counts if the position is inside the collider bounds or the check mark drag
            // controller reports it is in the can.
            if (_boxColllider.bounds.Contains(pos) || (checkMarkDragController != null && checkMarkDragController.InTrashCan))
            {
                DbixApplication.Instance.AudioManager.PlayTrashDrop();
                ItemDroppedEvent?.Invoke();
            }

            _canDrop = false;
            InputManager.Instance.AnyTouchExitRecognized -= TouchEnded;
        }

        private void OnDisable()
        {
            InputManager.Instance.AnyTouchExitRecognized -= TouchEnded;
        }
    }
}
