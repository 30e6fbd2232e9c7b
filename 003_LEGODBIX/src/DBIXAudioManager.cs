/*
 * Plays the app's sound effects and music, each kind on its own serialized AudioSource, with clips
 * taken from a DBIXAudioData asset. Most methods pass a source, a clip and a pitch flag to
 * AudioUtils.PlayASound, with the flag fixed per sound or supplied by the caller. Music starts
 * through a delayed play on this GameObject, and the stop and fade calls act on the music and
 * completion sources. ToggleAudio switches the whole mix between the normal and silence mixer
 * snapshots, then tells listeners through OnAudioStateChangedEvent.
 */
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    public class DBIXAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Receives the new on/off state passed to ToggleAudio.
        /// </summary>
        public delegate void AudioStateChangedHandler(bool soundOn);

        public event AudioStateChangedHandler OnAudioStateChangedEvent;
        
        [Space(10)]
        [Header("COMMON AUDIO")]
        [Space(10)]
        [SerializeField] private DBIXAudioData _dbixAudioData;
        
        /// <summary>
        /// Several sounds share a source: step uses one for both directions, bag for appear and
        /// tap, model complete for both lengths, and toggle hidden for on and off.
        /// </summary>
        [Space(20)]
        [SerializeField] private AudioSource _clickSource;
        [SerializeField] private AudioSource _modelCompleteSource;
        [SerializeField] private AudioSource _toggleEOPSource;
        [SerializeField] private AudioSource _stepSource;
        [SerializeField] private AudioSource _xmasSource;
        [SerializeField] private AudioSource _bagSource;
        [SerializeField] private AudioSource _turnToggleSource;
        [SerializeField] private AudioSource _turnLoopSource;
        [SerializeField] private AudioSource _toggleHiddenButtonsSource;
        [SerializeField] private AudioSource _checkMarkSource;
        [SerializeField] private AudioSource _checkMarkClickSource;
        [SerializeField] private AudioSource _toggleTrashingSource;
        [SerializeField] private AudioSource _dropTrashSource;
        [SerializeField] private AudioSource _toggleHiddenSource;
        [SerializeField] private AudioSource _frameSnapSource;
        [SerializeField] private AudioSource _subbuildCompleteSource;
        [SerializeField] private AudioSource _briteroMusicSource;
        [SerializeField] private AudioSource _stepMusicSource;

        /// <summary>
        /// TransitionTo blends the mixer over _transitionTime seconds and returns at once, so
        /// listeners are notified before the blend finishes.
        /// </summary>
        public void ToggleAudio(bool isOn)
        {
            if (isOn)
            {
                _dbixAudioData.normal.TransitionTo(_dbixAudioData._transitionTime);
            }
            else
            {
                _dbixAudioData.silence.TransitionTo(_dbixAudioData._transitionTime);
            }
            // The null-conditional call lets this run with no subscribers.
            OnAudioStateChangedEvent?.Invoke(isOn);
        }
        
        public void PlayGenericClickSound(bool changePitch = false)
        {
            AudioUtils.PlayASound(_clickSource, _dbixAudioData.clickClip, changePitch);
        }
        
        public void PlayEOPClickSound()
        {
            AudioUtils.PlayASound(_toggleEOPSource, _dbixAudioData.toggleEOPClip, true);
        }

        /// <summary>
        /// Direction picks the clip; the caller decides whether pitch is varied.
        /// </summary>
        public void PlayNextOrBackStepSound(bool isNextStep, bool usePitch)
        {
            if (isNextStep)
                AudioUtils.PlayASound(_stepSource, _dbixAudioData.stepForwardClip, usePitch);
            else
                AudioUtils.PlayASound(_stepSource, _dbixAudioData.stepBackClip, usePitch);
        }

        public void PlayXmasNextOrBackStepSound()
        {
            AudioUtils.PlayASound(_xmasSource, _dbixAudioData.stepXmasClip, false);
        }
        
        /// <summary>
        /// The short clip is the default; the long clip plays only when false is passed.
        /// </summary>
        public void PlayOnModelCompleteSound(bool isShort = true)
        {
            if(isShort)
                AudioUtils.PlayASound(_modelCompleteSource, _dbixAudioData.modelCompleteShortClip, false);
            else
                AudioUtils.PlayASound(_modelCompleteSource, _dbixAudioData.modelCompleteLongClip, false);
        }

        public void StopOnModelCompleteSound()
        {
            AudioUtils.StopSound(_modelCompleteSource);
        }
        
        public void PlayBagAppearSound()
        {
            AudioUtils.PlayASound(_bagSource, _dbixAudioData.bagAppearClip, false);
        }
        
        public void PlaySubbuildCompleteSound()
        {
            AudioUtils.PlayASound(_subbuildCompleteSource, _dbixAudioData.subbuildCompleteClip, false);
        }
        
        public void PlayBagTapSound()
        {
            AudioUtils.PlayASound(_bagSource, _dbixAudioData.bagTapClip, false);
        }
        
        public void ToggleOnTurn(bool isTurning)
        {
        }
        
        /// <summary>
        /// The clip follows the new state, on or off, on the shared hidden-buttons source.
        /// </summary>
        public void ToggleHiddenButtons(bool isOn)
        {
            AudioUtils.PlayASound(_toggleHiddenButtonsSource, (isOn) ? _dbixAudioData.toggleHiddenButtonsOnClip : _dbixAudioData.toggleHiddenButtonsOffClip, false);
        }

        public void ToggleHidden(bool isOn)
        {
            if (isOn)
            {
                AudioUtils.PlayASound(_toggleHiddenSource, _dbixAudioData.toggleHiddenOnClip, false);
            }
            else 
            {
                AudioUtils.PlayASound(_toggleHiddenSource, _dbixAudioData.toggleHiddenOffClip, false);
            }
        }
        
        public void PlayCheckmarkClick()
        {
            AudioUtils.PlayASound(_checkMarkClickSource, _dbixAudioData.checkMarkClickClip, true);
        }
        
        public void PlayCheckmark()
        {
            AudioUtils.PlayASound(_checkMarkSource, _dbixAudioData.checkMarkClip, false);
        }

        public void PlayDeleteButtonClickSound()
        {
            AudioUtils.PlayASound(_toggleTrashingSource, _dbixAudioData.toggleTrashingClip, true);
        }

        public void PlayTrashDrop()
        {
            AudioUtils.PlayASound(_dropTrashSource, _dbixAudioData.dropTrashClip, true);
        }
        
        public void PlayFrameSnap()
        {
            AudioUtils.PlayASound(_frameSnapSource, _dbixAudioData.frameSnapClip, true);
        }

        /// <summary>
        /// The clip starts after a 0.01-second delay through this GameObject instead of playing
        /// immediately.
        /// </summary>
        public void PlayBriteroMusic()
        {
            AudioUtils.PlayASoundDelayed(this.gameObject, _briteroMusicSource, _dbixAudioData.briteroMusic, 0.01f);
        }
        
        /// <summary>
        /// Both clips go to _stepMusicSource, so StopStepMusic stops either one.
        /// </summary>
        public void PlayStepMusic(bool isAssemblyPath)
        {
            if (isAssemblyPath)
                AudioUtils.PlayASoundDelayed(this.gameObject, _stepMusicSource, _dbixAudioData.assemblyMusic, 0.01f);
            else
                AudioUtils.PlayASoundDelayed(this.gameObject, _stepMusicSource, _dbixAudioData.stepMusic, 0.01f);
        }
        
        public void StopBriteroMusic()
        {
            AudioUtils.StopSound(_briteroMusicSource);
        }
        
        public void StopStepMusic()
        {
            AudioUtils.StopSound(_stepMusicSource);
        }
        
        /// <summary>
        /// Only the britero source fades; step music is unaffected.
        /// </summary>
        public void FadeOutBriteroMusic(float duration)
        {
            LEGO.ModelSDK.AudioUtils.FadeOut(this.gameObject,_briteroMusicSource,duration);
        }
    }
}
