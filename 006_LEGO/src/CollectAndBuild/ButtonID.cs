/*
 * Reports a tap on a UI element as a selection carrying this component. A press records the
 * pointer position, and the release fires OnSelect only if the pointer moved less than
 * deltaTreshold, so drags across the button are not taken as taps. FireOnClick is virtual, so
 * subclasses can raise their own event instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LEGO.CollectAndBuild.RDS;
using System;

namespace LEGO.CollectAndBuild
{
    [RequireComponent(typeof(Button))]
    public class ButtonID : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        protected ProductHeader productHeader;
        protected Button button;
        private Vector2 downPosition;

        public string id = "";

        public event Action<ButtonID> OnSelect;
        /// <summary>
        /// Distance is in screen pixels. A press at (100,100) released at (110,110) moves about
        /// 14.1 and fires. A release at (120,100) moves 20 and does not.
        /// </summary>
        private float deltaTreshold = 16.0f;

        /// <summary>
        /// Handles initialisation.
        /// </summary>
        protected void Awake()
        {
            button = GetComponent<Button>();
        }

        /// <summary>
        /// Wireup on start.
        /// </summary>
        protected void OnEnable()
        {
            button = GetComponent<Button>();
        }

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            downPosition = pointerEventData.position;
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            if (Vector2.Distance(pointerEventData.position, this.downPosition) < deltaTreshold)
            {
                FireOnClick();
            }
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        protected void OnDisable()
        {
            button.onClick.RemoveListener(FireOnClick);
        }

        /// <summary>
        /// Trigger the on select action.
        /// </summary>
        protected virtual void FireOnClick()
        {
            if(OnSelect!=null)
            {
                OnSelect(this);
            }
        }

        /// <summary>
        /// Set the id.
        /// </summary>
        public void SetID( string id )
        {
            this.id = id;
        }
    }
}
