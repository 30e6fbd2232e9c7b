/*
 * Lets a UI element be dragged by adding each drag's pointer delta to its anchored position. It
 * also forwards drag start and drag end to BeginDragEvent and EndDragEvent subscribers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.EditMode
{
    public class DraggableUI : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public delegate void BeginDragHandler(PointerEventData eventData);
        public event BeginDragHandler BeginDragEvent;

        public delegate void EndDragHandler(PointerEventData eventData);
        public event EndDragHandler EndDragEvent;

        private RectTransform _rectTransform;

        private void Start()
        {
            // Cached once in Start and used by every OnDrag, so the object must carry a
            // RectTransform.
            _rectTransform = GetComponent<RectTransform>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            _rectTransform.anchoredPosition += new Vector2(eventData.delta.x, eventData.delta.y);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            BeginDragEvent?.Invoke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            EndDragEvent?.Invoke(eventData);
        }
    }
}
