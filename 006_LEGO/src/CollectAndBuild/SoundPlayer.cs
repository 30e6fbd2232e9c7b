/*
 * Plays a chosen effect through SoundManager.Instance, either when called directly or when a
 * Button on the same GameObject is clicked. The Sound value selects one SoundManager method, and
 * NONE plays nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class SoundPlayer : MonoBehaviour 
    {
		public enum Sound
		{
			NONE,
			CLICK,
			EOP,
			BACK,
			NEXT,
			COMPLETE,
			APPEAR,
			TAP,
			CHECKLICK,
			CHECKMARK,
			DELETE,
			DROP,
			SNAP
		}

        public Sound sound;

        void Awake()
        {
            Button button = GetComponent<Button>();
            // Without a Button nothing is hooked up, and PlaySound has to be called from
            // elsewhere.
            if (button != null)
            {
                button.onClick.AddListener(PlaySound);
            }
        }

        public void PlaySound()
        {
            // Disabling this component mutes it while the click listener stays attached.
            if (!enabled)
            {
                return;
            }
            
            // SoundManager.Instance must already be set by its Awake before any sound other than
            // NONE is played.
            switch(sound)
            {
				case Sound.CLICK:
					SoundManager.Instance.PlayGenericClickSound();
					break;
				case Sound.EOP:
					SoundManager.Instance.PlayEOPClickSound();
					break;
                case Sound.BACK:
                    SoundManager.Instance.PlayBackStepSound();
                    break;
                case Sound.NEXT:
                    SoundManager.Instance.PlayNextStepSound();
                    break;
                case Sound.COMPLETE:
                    SoundManager.Instance.PlayOnModelCompleteSound();
                    break;
                case Sound.APPEAR:
                    SoundManager.Instance.PlayBagAppearSound();
                    break;
                case Sound.TAP:
                    SoundManager.Instance.PlayBagTapSound();
                    break;
				case Sound.CHECKLICK:
					SoundManager.Instance.PlayCheckmarkClick();
					break;
				case Sound.CHECKMARK:
					SoundManager.Instance.PlayCheckmark();
					break;
				case Sound.DELETE:
					SoundManager.Instance.PlayDeleteButtonClickSound();
					break;
				case Sound.DROP:
					SoundManager.Instance.PlayTrashDrop();
					break;
				case Sound.SNAP:
					SoundManager.Instance.PlayFrameSnap();
					break;
			}
		}
    }
}
