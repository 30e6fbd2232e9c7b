// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip and their enums): a video device that prepares, plays and reaches its end in loop time, and decodes nothing.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0 }

    public enum VideoRenderMode { RenderTexture = 2, MaterialOverride = 3 }

    public enum VideoAudioOutputMode { AudioSource = 1, Direct = 2 }

    /// <summary>
    /// A video asset. Nothing is decoded, so every clip is one second of 1280x720 at 30 frames a
    /// second.
    /// </summary>
    public class VideoClip : Object
    {
        public double length { get; } = 1.0;

        public uint width { get; } = 1280;

        public uint height { get; } = 720;

        public double frameRate { get; } = 30.0;
    }

    /// <summary>
    /// Plays a clip (the only source there is; a URL is kept, not opened). Prepare completes on
    /// the next frame; while playing, the time advances with the loop's delta time, and at the
    /// end loopPointReached is raised and the player wraps to the start when looping, else stops.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoSource _source = VideoSource.VideoClip;
        [SerializeField] private VideoClip _clip;
        [SerializeField] private string _url;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _isLooping;
        [System.NonSerialized] private bool _preparing;
        [System.NonSerialized] private bool _isPrepared;
        [System.NonSerialized] private bool _isPlaying;
        [System.NonSerialized] private double _time;

        public delegate void EventHandler(VideoPlayer source);

        [field: System.NonSerialized]
        public event EventHandler loopPointReached;

        public VideoSource source
        {
            get { return _source; }
            set { _source = value; }
        }

        public VideoClip clip
        {
            get { return _clip; }
            set
            {
                _clip = value;
                Unprepare();
            }
        }

        public string url
        {
            get { return _url; }
            set
            {
                _url = value;
                Unprepare();
            }
        }

        public bool playOnAwake
        {
            get { return _playOnAwake; }
            set { _playOnAwake = value; }
        }

        public bool isLooping
        {
            get { return _isLooping; }
            set { _isLooping = value; }
        }

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public RenderTexture targetTexture { get; set; }

        public bool isPrepared
        {
            get { return _isPrepared; }
        }

        public bool isPlaying
        {
            get { return _isPlaying; }
        }

        /// <summary>
        /// Width of the prepared content, 0 before.
        /// </summary>
        public uint width
        {
            get { return _isPrepared ? _clip.width : 0; }
        }

        public uint height
        {
            get { return _isPrepared ? _clip.height : 0; }
        }

        public long frame
        {
            get { return _isPrepared ? (long)(_time * _clip.frameRate) : -1; }
        }

        public ulong frameCount
        {
            get { return _clip != null ? (ulong)(_clip.length * _clip.frameRate) : 0; }
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public void Prepare()
        {
            if (!_isPrepared && _clip != null)
            {
                _preparing = true;
            }
        }

        /// <summary>
        /// Plays from the current time, or from the start after the end; unprepared content is
        /// prepared first and plays once ready.
        /// </summary>
        public void Play()
        {
            if (_clip == null)
            {
                return;
            }
            Prepare();
            if (_time >= _clip.length)
            {
                _time = 0;
            }
            _isPlaying = true;
        }

        public void Pause()
        {
            _isPlaying = false;
        }

        public void Stop()
        {
            _isPlaying = false;
            _time = 0;
            Unprepare();
        }

        private void Start()
        {
            if (_playOnAwake)
            {
                Play();
            }
        }

        private void Update()
        {
            if (_preparing)
            {
                _preparing = false;
                _isPrepared = true;
                return;
            }
            if (!_isPlaying || !_isPrepared || _clip == null)
            {
                return;
            }
            double length = _clip.length;
            _time += Time.deltaTime;
            if (_time < length)
            {
                return;
            }
            if (_isLooping)
            {
                _time = length > 0 ? _time % length : 0;
            }
            else
            {
                _time = length;
                _isPlaying = false;
            }
            loopPointReached?.Invoke(this);
        }

        private void Unprepare()
        {
            _preparing = false;
            _isPrepared = false;
        }
    }
}
