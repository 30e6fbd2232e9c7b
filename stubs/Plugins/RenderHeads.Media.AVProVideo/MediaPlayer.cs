// Stand-in for AVPro Video's MediaPlayer (RenderHeads.Media.AVProVideo): a video device that opens media and plays
// it on the clock; it decodes nothing (its frame is a blank texture of the video's size).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Every call to OpenMedia first resets the player through CloseMedia, and from then on
    /// MediaPlayer.Update drives all the state: it waits out the frame count and any URL fetch,
    /// then either reports the error or makes the media ready, and afterwards advances the clock
    /// while playing. Listeners on Events are called in the order they were added, over a copy of
    /// the list, so a listener may remove itself during the call.
    /// </summary>
    public enum ErrorCode
    {
        None,
        LoadFailed,
        DecodeFailed
    }

    public interface IMediaControl
    {
        void Play();
        void Pause();
        bool IsPlaying();
        bool IsFinished();
        bool IsBuffering();
        bool HasMetaData();
        void Rewind();
        void MuteAudio(bool mute);
        void SetVolume(float volume);
        double GetCurrentTime();
        ErrorCode GetLastError();
    }

    public interface IMediaInfo
    {
        int GetVideoWidth();
        int GetVideoHeight();
        double GetDuration();
    }

    public interface ITextureProducer
    {
        Texture GetTexture(int index = 0);
    }

    /// <summary>The player's events; listeners get the player, the event and the error code.</summary>
    [Serializable]
    public class MediaPlayerEvent
    {
        public enum EventType
        {
            ReadyToPlay,
            FinishedPlaying,
            Error,
            Stalled,
            Unstalled,
            FinishedBuffering
        }

        private readonly List<Action<MediaPlayer, EventType, ErrorCode>> _listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(Action<MediaPlayer, EventType, ErrorCode> call)
        {
            _listeners.Remove(call);
        }

        internal void Invoke(MediaPlayer player, EventType eventType, ErrorCode errorCode)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener(player, eventType, errorCode);
            }
        }
    }

    /// <summary>
    /// Opens a file, or a URL that is fetched to see that it answers (the path is taken as an absolute path or URL,
    /// the location only kept), and on a later frame raises ReadyToPlay and FinishedBuffering (media that can't be
    /// had raises Error with LoadFailed instead). Every
    /// opened video is 1280×720 and lasts two seconds: playing advances its time with Time.deltaTime and at the end
    /// it stops and raises FinishedPlaying. Stalled and Unstalled are never raised.
    /// </summary>
    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, ITextureProducer
    {
        public enum FileLocation
        {
            AbsolutePathOrURL,
            RelativeToProjectFolder,
            RelativeToStreamingAssetsFolder,
            RelativeToDataFolder,
            RelativeToPersistentDataFolder
        }

        private const double Duration = 2.0;
        private const int Width = 1280;
        private const int Height = 720;

        [SerializeField] private FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;

        private readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        private UnityWebRequest _probe;
        private bool _opening;
        private bool _found;
        private bool _ready;
        private int _framesToWait;
        private bool _playWhenReady;
        private bool _playing;
        private bool _finished;
        private double _time;
        private ErrorCode _lastError;
        private Texture2D _frame;

        public FileLocation VideoLocation
        {
            get { return m_VideoLocation; }
        }

        public IMediaControl Control
        {
            get { return this; }
        }

        public IMediaInfo Info
        {
            get { return this; }
        }

        public MediaPlayerEvent Events
        {
            get { return _events; }
        }

        public ITextureProducer TextureProducer
        {
            get { return this; }
        }

        public bool OpenMedia(FileLocation location, string path, bool autoPlay = true)
        {
            CloseMedia();
            m_VideoLocation = location;
            _playWhenReady = autoPlay;
            _opening = true;
            _framesToWait = 1;

            string resolved = path ?? "";
            if (resolved.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                resolved = resolved.Substring(7);
            }
            if (resolved.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || resolved.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                _probe = UnityWebRequest.Get(resolved);
                _probe.SendWebRequest();
            }
            else
            {
                _found = File.Exists(resolved);
            }
            return true;
        }

        public void CloseMedia()
        {
            _probe?.Dispose();
            _probe = null;
            _opening = _found = _ready = _playWhenReady = _playing = _finished = false;
            _time = 0;
            _lastError = ErrorCode.None;
        }

        public void Stop()
        {
            Control.Pause();
        }

        private void Update()
        {
            if (_opening)
            {
                if (_framesToWait-- > 0 || _probe != null && !_probe.isDone)
                {
                    return;
                }
                if (_probe != null)
                {
                    _found = _probe.result == UnityWebRequest.Result.Success;
                    _probe.Dispose();
                    _probe = null;
                }

                _opening = false;
                if (!_found)
                {
                    _lastError = ErrorCode.LoadFailed;
                    _events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                _ready = true;
                _events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                _events.Invoke(this, MediaPlayerEvent.EventType.FinishedBuffering, ErrorCode.None);
                if (_playWhenReady)
                {
                    Control.Play();
                }
                return;
            }

            if (_playing)
            {
                _time += Time.deltaTime;
                if (_time >= Duration)
                {
                    _time = Duration;
                    _playing = false;
                    _finished = true;
                    _events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
                }
            }
        }

        private void OnDestroy()
        {
            _probe?.Dispose();
            _probe = null;
        }

        /// <summary>Starts playing once the media is ready; at the end it starts again from the beginning.</summary>
        void IMediaControl.Play()
        {
            if (!_ready)
            {
                _playWhenReady = true;
                return;
            }
            if (_finished)
            {
                Control.Rewind();
            }
            _playing = true;
        }

        void IMediaControl.Pause()
        {
            _playWhenReady = false;
            _playing = false;
        }

        bool IMediaControl.IsPlaying()
        {
            return _playing;
        }

        bool IMediaControl.IsFinished()
        {
            return _finished;
        }

        /// <summary>True while a URL is still being fetched.</summary>
        bool IMediaControl.IsBuffering()
        {
            return _probe != null;
        }

        bool IMediaControl.HasMetaData()
        {
            return _ready;
        }

        void IMediaControl.Rewind()
        {
            _time = 0;
            _finished = false;
        }

        /// <summary>
        /// This stub ignores the flag, so audio is never muted; AVPro Video mutes the player's
        /// audio.
        /// </summary>
        void IMediaControl.MuteAudio(bool mute)
        {
        }

        /// <summary>
        /// This stub ignores the volume and keeps no value; AVPro Video sets the player's audio
        /// volume.
        /// </summary>
        void IMediaControl.SetVolume(float volume)
        {
        }

        double IMediaControl.GetCurrentTime()
        {
            return _time;
        }

        ErrorCode IMediaControl.GetLastError()
        {
            return _lastError;
        }

        /// <summary>
        /// This stub gives a fixed width and height once ready, not the size of the opened video as
        /// AVPro Video does.
        /// </summary>
        int IMediaInfo.GetVideoWidth()
        {
            return _ready ? Width : 0;
        }

        int IMediaInfo.GetVideoHeight()
        {
            return _ready ? Height : 0;
        }

        double IMediaInfo.GetDuration()
        {
            return _ready ? Duration : 0;
        }

        /// <summary>The video's frame (blank, at the video's size) once the media is ready, else null.</summary>
        Texture ITextureProducer.GetTexture(int index)
        {
            if (_ready && _frame == null)
            {
                _frame = new Texture2D(Width, Height) { name = "VideoFrame" };
            }
            return _ready ? _frame : null;
        }
    }
}
