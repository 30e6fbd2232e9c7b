/*
 * Plays interface sound effects from one AudioSource using clips held in a DBIXAudioData asset.
 * Each public Play method picks a clip and passes it to PlaySound. PlaySound checks the source,
 * the clip and the enabled flag before playing. Sound starts disabled unless the serialized flag
 * is set, and SetSoundState switches it at run time.
 */
using LEGO.DBIX;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
	public class SoundManager : MonoBehaviour
	{
		private AudioSource _audioSource; //Audiosource holder GameObject

		#region Sounds

		[SerializeField]
		private bool _soundEnabled = false;

		//References to sound files
		[SerializeField]
		private DBIXAudioData _dbixAudioData;

		public static SoundManager Instance { get; private set; }
		
		#endregion


		#region Unity Callbacks
		private void Awake()
		{
			// The first instance to wake becomes Instance; later ones keep their own audio source
			// but are not reachable through it.
			if (Instance == null)
			{
				Instance = this;
			}

			_audioSource = GetComponent<AudioSource>();
		}
		#endregion

		#region public methods


		private void PlaySound(AudioSource audioSource, AudioClip audioClip)
		{
			// A missing source or clip is logged even while sound is disabled, because those
			// checks come first.
			if(audioSource == null)
			{
				Debug.Log("No audio source"); //There is no audiosource set! Every sound object need one!
				return;
			}

			if (audioClip == null)
			{
				Debug.Log("No audio clip"); //There is no audioclip set!
				return;
			}

			if(!_soundEnabled) //Sound is currently disabled
			{
				return;
			}

			// PlayOneShot lets overlapping effects play together instead of cutting each other
			// off.
			audioSource.PlayOneShot(audioClip);
		}

		#endregion
		public void SetSoundState(bool enable)
		{
			_soundEnabled = enable;
		}
		#region Sound Effects

		public void PlayGenericClickSound()
		{
			// The click and EOP methods use ?. so a missing audio data asset ends in the "No audio
			// clip" log; the methods below need the asset assigned.
			PlaySound(_audioSource, _dbixAudioData?.clickClip);
		}
		
		public void PlayEOPClickSound()
		{
			PlaySound(_audioSource, _dbixAudioData?.toggleEOPClip);
		}

		public void PlayBackStepSound()
		{
			PlaySound(_audioSource, _dbixAudioData.stepBackClip);
		}

		public void PlayNextStepSound()
		{
			PlaySound(_audioSource, _dbixAudioData.stepForwardClip);
		}

		public void PlayOnModelCompleteSound()
		{
			PlaySound(_audioSource, _dbixAudioData.modelCompleteShortClip);
		}
		
		public void PlayBagAppearSound()
		{
			PlaySound(_audioSource, _dbixAudioData.bagAppearClip);
		}

		public void PlayBagTapSound()
		{
			PlaySound(_audioSource, _dbixAudioData.bagTapClip);
		}

		public void PlayCheckmarkClick()
		{
			PlaySound(_audioSource, _dbixAudioData.checkMarkClickClip);
		}

		public void PlayCheckmark()
		{
			PlaySound(_audioSource, _dbixAudioData.checkMarkClip);
		}

		public void PlayDeleteButtonClickSound()
		{
			PlaySound(_audioSource, _dbixAudioData.toggleTrashingClip);
		}

		public void PlayTrashDrop()
		{
			PlaySound(_audioSource, _dbixAudioData.dropTrashClip);
		}

		public void PlayFrameSnap()
		{
			PlaySound(_audioSource, _dbixAudioData.frameSnapClip);
		}

		#endregion
	}
}
