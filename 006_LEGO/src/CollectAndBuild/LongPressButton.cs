/*
 * Fires onLongPress once when the pointer is held on this UI element for longer than holdDuration
 * seconds, checked each frame in Update. A new press resets the trigger, while releasing or
 * leaving the element stops the timing. triggeredLongPress stays true after release, so a click
 * handler can still read it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace LEGO.CollectAndBuild
{
    public class LongPressButton : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public UnityEvent onLongPress = new UnityEvent();

        public float holdDuration = 3.5f;

        public bool triggeredLongPress { get; protected set; }

        private bool pointerDown;
        private float pressTime;

        private void Awake()
        {
            triggeredLongPress = false;
        }

        private void Update()
        {
            if (pointerDown)
            {
                // The comparison is strict: with 3.5 s, a press at time 10 fires on the first
                // frame after 13.5.
                if (!triggeredLongPress && Time.time - pressTime > holdDuration)
                {
                    triggeredLongPress = true;
                    onLongPress.Invoke();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {            
            pointerDown = true;
            triggeredLongPress = false;
            pressTime = Time.time;

        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pointerDown = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pointerDown = false;
        }
    }
}
