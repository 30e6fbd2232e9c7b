// Stand-in for UnityEngine.AudioSource, AudioClip, AudioBehaviour and UnityEngine.Audio (AudioMixer, AudioMixerGroup, AudioMixerSnapshot): a sound device that keeps its settings and plays nothing aloud, noting each clip played in Host.PlayedSounds unless the source is routed to a mixer its snapshot silences.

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
        [SerializeField] private Audio.AudioMixerGroup _outputAudioMixerGroup;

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

        /// <summary>The mixer group the source plays through; null plays straight out.</summary>
        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get { return _outputAudioMixerGroup; }
            set { _outputAudioMixerGroup = value; }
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
            if (_outputAudioMixerGroup != null && _outputAudioMixerGroup.audioMixer != null && _outputAudioMixerGroup.audioMixer.Silent)
                return;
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
    /// A mixer whose exposed parameters are never set; the snapshot last transitioned to decides whether what plays
    /// through it is heard.
    /// </summary>
    public class AudioMixer : Object
    {
        internal AudioMixerSnapshot m_Snapshot;

        internal bool Silent => m_Snapshot != null && m_Snapshot.m_Silent;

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
    /// A group of a mixer's channels, which sources play through.
    /// </summary>
    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup(AudioMixer mixer)
        {
            audioMixer = mixer;
        }

        public AudioMixer audioMixer { get; }
    }

    /// <summary>
    /// A stored state of a mixer: its output heard, or silenced (the master level at -80 dB).
    /// </summary>
    public class AudioMixerSnapshot : Object
    {
        internal readonly bool m_Silent;

        public AudioMixerSnapshot()
        {
        }

        public AudioMixerSnapshot(AudioMixer mixer, bool silent)
        {
            audioMixer = mixer;
            m_Silent = silent;
        }

        public AudioMixer audioMixer { get; }

        /// <summary>
        /// Puts the snapshot in force on its mixer; the levels take it at once, the fade over timeToReach goes
        /// unheard.
        /// </summary>
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null)
                audioMixer.m_Snapshot = this;
        }
    }
}
