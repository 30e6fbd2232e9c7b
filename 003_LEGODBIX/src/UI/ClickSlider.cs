/*
 * Forwards pointer-down and pointer-up events on this UI object to C# events and passes Unity's
 * event data through unchanged. When nothing subscribes, an event has no effect.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class ClickSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public event PointerDownHandler PointerDownEvent;
        public delegate void PointerDownHandler(PointerEventData eventData);

        public event PointerUpHandler PointerUpEvent;
        public delegate void PointerUpHandler(PointerEventData eventData);

        public void OnPointerDown(PointerEventData eventData)
        {
            PointerDownEvent?.Invoke(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PointerUpEvent?.Invoke(eventData);
        }
    }
}
