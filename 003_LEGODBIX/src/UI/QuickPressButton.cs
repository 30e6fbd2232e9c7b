/*
 * Fires on pointer down rather than on click. The press trigger plays even when the button isn't
 * interactable, but onClick is invoked only when it is. OnPointerClick is emptied so release can't
 * fire a second time, and multi-touch presses are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class QuickPressButton : PressButton
    {
        protected override void SetupClickListener()
        {
            //Do not setup a listener since the invoke happens OnPointerDown
        }

        public override void OnPointerDown( PointerEventData eventData )
        {
            if (Input.touchCount > 1)
                return;

            base.OnPointerDown( eventData );
            _buttonAnimator.SetTrigger( ANIM_PRESS );
            if ( interactable )
            {
                onClick.Invoke();
            }
        }

        public override void OnPointerClick( PointerEventData eventData )
        {
        }
    }
}
