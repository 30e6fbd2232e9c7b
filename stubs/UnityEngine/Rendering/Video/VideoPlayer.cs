// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip and their enums): a video device that prepares, plays and reaches its end in loop time, and decodes nothing.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0 }

    public enum VideoRenderMode { CameraFarPlane = 0, RenderTexture = 2, MaterialOverride = 3 }

    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2 }

    /// <summary>
    /// A video asset. Whoever creates it (a scene or resource builder) sets its length and size;
    /// the defaults are one second of 1280x720 at 30 frames a second.
    /// </summary>
    public class VideoClip : Object
    {
        public double length { get; } = 1.0;

        public uint width { get; } = 1280;

        public uint height { get; } = 720;

        public double frameRate { get; } = 30.0;
    }

    /// <summary>
    /// Plays a clip or a URL. Prepare completes on the next frame; while playing, the time
    /// advances with the loop's delta time, and at the end loopPointReached is raised and the
    /// player wraps to the start when looping, else stops. A URL's video is not opened: it stands
    /// for the defaults of a VideoClip (one second of 1280x720 at 30 frames a second).
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        private const double UrlLength = 1.0;
        private const uint UrlWidth = 1280;
        private const uint UrlHeight = 720;
        private const double UrlFrameRate = 30.0;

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
            get { return !_isPrepared ? 0 : FromClip ? _clip.width : UrlWidth; }
        }

        public uint height
        {
            get { return !_isPrepared ? 0 : FromClip ? _clip.height : UrlHeight; }
        }

        public long frame
        {
            get { return _isPrepared ? (long)(_time * FrameRate) : -1; }
        }

        public ulong frameCount
        {
            get { return HasContent ? (ulong)(Length * FrameRate) : 0; }
        }

        private bool FromClip
        {
            get { return _source == VideoSource.VideoClip; }
        }

        /// <summary>
        /// Whether the source names something to play: a clip, or a URL.
        /// </summary>
        private bool HasContent
        {
            get { return FromClip ? _clip != null : !string.IsNullOrEmpty(_url); }
        }

        private double Length
        {
            get { return FromClip ? _clip.length : UrlLength; }
        }

        private double FrameRate
        {
            get { return FromClip ? _clip.frameRate : UrlFrameRate; }
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public void Prepare()
        {
            if (!_isPrepared && HasContent)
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
            if (!HasContent)
            {
                return;
            }
            Prepare();
            if (_time >= Length)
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
            if (!_isPlaying || !_isPrepared || !HasContent)
            {
                return;
            }
            double length = Length;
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
