/*
 * Opens or closes the settings menu: opening locks all input zones and closing unlocks them. Then
 * the matching animator trigger fires and a weak vibration plays. Only closing broadcasts
 * MSG_SETTINGS_MENU_CLOSED.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class Settings : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        
        private readonly int SHOW_SETTINGS_ID = Animator.StringToHash( "ShowSettings" );
        private readonly int HIDE_SETTINGS_ID = Animator.StringToHash( "HideSettings" );

        public void ShowSettingsMenu( bool show = true )
        {
            if ( show )
            {
                InputManager.Instance.LockZones( InputManager.Zone.ALL );
            }
            else
            {
                InputManager.Instance.UnlockZones( InputManager.Zone.ALL );
            }

            animator.SetTrigger( show ? SHOW_SETTINGS_ID : HIDE_SETTINGS_ID );
            HapticFeedback.VibrateWeak();
            
            if (!show)
                DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_SETTINGS_MENU_CLOSED);
        }
    }
}
