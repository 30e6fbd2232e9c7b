// Stand-in for UnityEngine.AudioSource, AudioClip, AudioBehaviour and UnityEngine.Audio (AudioMixer, AudioMixerSnapshot): a sound device that keeps its settings and plays nothing aloud, noting each clip played in Host.PlayedSounds.

namespace UnityEngine
{
    /// <summary>
    /// A sound asset.
    /// </summary>
    public class AudioClip : Object
    {
    }

    public class AudioBehaviour : Behaviour
    {
    }

    /// <summary>
    /// A sound player: it keeps its clip and levels; nothing is heard.
    /// </summary>
    public class AudioSource : AudioBehaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private bool _mute;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private float _volume = 1f;

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; }
        }

        public bool mute
        {
            get { return _mute; }
            set { _mute = value; }
        }

        public float pitch
        {
            get { return _pitch; }
            set { _pitch = value; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
            Host.PlayedSounds.Add(clip.name);
        }

        public void Stop()
        {
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// A mixer whose exposed parameters are never set.
    /// </summary>
    public class AudioMixer : Object
    {
        /// <summary>
        /// False, with 0, for a parameter that was never set.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return false;
        }
    }

    /// <summary>
    /// A stored state of a mixer; there is no sound to change.
    /// </summary>
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
