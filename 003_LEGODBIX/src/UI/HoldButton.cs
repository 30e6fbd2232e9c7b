/*
 * Fires HoldEvent once when the pointer stays down on this UI element for longer than triggerTime
 * seconds. Releasing earlier cancels it, and each new press starts counting from zero again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.UI
{
    public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        #region Events

        public event HoldHandler HoldEvent;

        #endregion Events

        #region Delegates

        public delegate void HoldHandler();

        #endregion Delegates

        #region Variables

        [SerializeField] private float triggerTime = 5f;

        private float timer = 0;

        bool pressed = false;

        #endregion Variables

        #region Functions

        public void OnPointerDown(PointerEventData eventData)
        {
            // Every press restarts the count, so an earlier partial hold never adds up.
            timer = 0;
            pressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = false;
        }

        private void Update()
        {
            if (pressed == true)
            {
                timer += Time.deltaTime;

                // Strictly greater: with triggerTime 5 it fires on the first frame where the
                // accumulated time passes 5 seconds.
                if (timer > triggerTime)
                {
                    HoldEvent?.Invoke();
                    // Clearing pressed makes it fire once per press even if the pointer stays
                    // down.
                    pressed = false;
                }
            }
        }

        #endregion Functions
    }
}
