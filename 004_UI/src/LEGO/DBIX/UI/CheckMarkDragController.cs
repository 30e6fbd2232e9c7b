using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Controls checkmark behavior when dragging on mobile
    /// </summary>
    public class CheckMarkDragController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [SerializeField]
        private Image pathElementImage;

        [SerializeField]
        private float limitPercentage = 0.7f;

        [SerializeField]
        private RectTransform limitTransform;

        [SerializeField]
        private RectTransform checkmarkTransform;

        public delegate void CheckMarkClickDownHandler(
            CheckMarkDragController checkMarkController,
            PointerEventData        eventData);

        /// <summary>
        /// Event when the checkmark is pressed
        /// </summary>
        public event CheckMarkClickDownHandler CheckMarkClickDownEvent;

        public delegate void CheckMarkClickUpHandler(CheckMarkDragController checkMarkController);

        /// <summary>
        /// Event when the checkmark is released
        /// </summary>
        public event CheckMarkClickUpHandler CheckMarkClickUpEvent;

        public delegate void CheckMarkDragHandler(PointerEventData eventData);

        /// <summary>
        /// Event when the checkmark is being dragged
        /// </summary>
        public event CheckMarkDragHandler CheckMarkDragEvent;

        /// <summary>
        /// If the checkmark is currently in the trash can
        /// </summary>
        public bool InTrashCan { get; private set; }

        private bool      _verticalOnly;

        private Vector3 _checkmarkPos;
        private bool    _enablePosOverride;

        /// <summary>
        /// Call the event for checkmark press
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            CheckMarkClickDownEvent?.Invoke(this, eventData);
        }

        /// <summary>
        /// Call the event for checkmark drop
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            CheckMarkClickUpEvent?.Invoke(this);
            // Releasing stops the override, leaving the checkmark to its normal layout.
            _enablePosOverride = false;
        }

        /// <summary>
        /// Call the event for checkmark drag with coordinates given
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (_verticalOnly)
            {
                // The floor is a fraction of the limit's screen y, e.g. limit at 1000 with 0.7
                // gives 700; at or below it the mark is held there and counts as in the trash can.
                float limitVal = limitTransform.position.y * limitPercentage;
                InTrashCan = true;
                float newY = limitVal;
                if (eventData.position.y > limitVal)
                {
                    InTrashCan = false;
                    newY       = eventData.position.y;
                }
                
                // Vertical mode keeps the checkmark's own x and z so only y follows the pointer.
                _checkmarkPos = new Vector3(
                                        transform.position.x,
                                        newY,
                                        transform.position.z);
            }
            else
            {
                _checkmarkPos = eventData.position;
            }
            // The position is applied in LateUpdate so it overrides any layout or animation that
            // moved the checkmark earlier in the frame.
            _enablePosOverride = true;

            //Send our pointer data to be used in calculations
            CheckMarkDragEvent?.Invoke(eventData);
        }

        /// <summary>
        /// Used to override the position of the checkmark
        /// </summary>
        private void LateUpdate()
        {
            if (_enablePosOverride)
            {
                checkmarkTransform.position = _checkmarkPos;
            }
        }

        /// <summary>
        /// Use for verticl only dragging mode, when moving the part up into the structure view
        /// </summary>
        public void DragMode(bool verticalOnly = false)
        {
            _verticalOnly = verticalOnly;
        }

        /// <summary>
        /// Enable or disable the drag controller
        /// </summary>
        public bool ToggleDrag(bool enable)
        {
            // Disabling the component stops LateUpdate, but pointer events are still delivered to
            // the handlers.
            enabled = enable;
            return enabled;
        }
    }
}
