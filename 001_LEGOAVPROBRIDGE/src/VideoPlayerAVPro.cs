/*
 * Wraps an AVPro MediaPlayer behind the VideoPlayerBase interface. LoadVideo opens the media
 * without starting it, subscribes OnVideoEvent, sets the volume from an audio mixer and starts the
 * VideoMonitor coroutine. OnVideoEvent turns player events into the base callbacks for errors,
 * readiness and stalls. VideoMonitor polls each frame for the end of playback, buffering, playback
 * and metadata, and calls the overridable hooks. Play, Pause, Resume and Stop keep
 * _calledVideoPlay in step, and IsPlaying reports that flag instead of asking the player.
 */
using LEGO.DBIX.UI;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LEGO.AVPROBRIDGE
{
    using AudioMixer = UnityEngine.Audio.AudioMixer;

    /// <summary>
    /// Media player integration class for AVPro
    /// </summary>
    public class VideoPlayerAVPro : VideoPlayerBase
    {
        /// <summary>
        /// Set if the video should monitor and retart if it finisjes playing
        /// </summary>
        protected bool _shouldLoop = true;

        [SerializeField]
        protected MediaPlayer playerAVPro;

        [SerializeField]
        protected AudioMixer audioMixer;

        protected string _videoURL = "";

        protected bool _isMuted = false;

        /// <summary>
        /// Set by Play and Resume and cleared by Pause and Stop. IsPlaying returns it, so it
        /// reflects what was requested, not whether frames are advancing.
        /// </summary>
        protected bool _calledVideoPlay = false;

        /// <summary>
        /// Reset by each load, so OnVideoMetaDataReady fires once for every video loaded.
        /// </summary>
        protected bool _metaDataReady = false;

        private Coroutine _videoMonitor;

        public override void OnVideoReadyToPlay()
        {
            // Reapplies a mute chosen through MuteVideo to the media that has just become ready.
            if (_isMuted)
                playerAVPro.Control.MuteAudio(true);

            if (OnDemandRenderingController.Instance)
                OnDemandRenderingController.Instance.StartOnDemandRendering(false);
        }

        public override void Play()
        {
            playerAVPro.Control.Play();
            _calledVideoPlay = true;
        }

        public override void Pause()
        {
            // Acts only while the player reports playing, so a Pause during buffering or after the
            // end leaves _calledVideoPlay unchanged.
            if (playerAVPro.Control.IsPlaying())
            {
                playerAVPro.Control.Pause();
                _calledVideoPlay = false;
            }
        }

        public override void Resume()
        {
            // The mirror of Pause: nothing happens when the player already reports playing.
            if (!playerAVPro.Control.IsPlaying())
            {
                playerAVPro.Control.Play();
                _calledVideoPlay = true;
            }
        }

        protected void MuteVideo(bool mute)
        {
            playerAVPro.Control.MuteAudio(mute);
            _isMuted = mute;
        }

        protected override bool IsMuted()
        {
            return _isMuted;
        }

        protected override bool IsPlaying()
        {
            if (_calledVideoPlay)
                return true;
            return false;
        }

        protected virtual void WhileVideoIsBuffering()
        {
        }

        protected virtual void WhileVideoIsPlaying()
        {
        }

        /// <summary>
        /// Callback function to handle events
        /// </summary>
        void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
        {
            switch (et)
            {
                case MediaPlayerEvent.EventType.Error:
                    // The control's last error, not the errorCode argument, picks the
                    // VideoPlayerBase.Error value; any code other than a load or decode failure
                    // maps to Unknown.
                    if (mp.Control.GetLastError() == ErrorCode.LoadFailed)
                    {
                        OnVideoError(VideoPlayerBase.Error.LoadFailed);
                    }
                    else if (mp.Control.GetLastError() == ErrorCode.DecodeFailed)
                    {
                        OnVideoError(VideoPlayerBase.Error.DecodeFailed);
                    }
                    else
                    {
                        OnVideoError(VideoPlayerBase.Error.Unknown);
                    }
                    break;
                case MediaPlayerEvent.EventType.FinishedBuffering:
                    // Readiness comes from a different event depending on where the media was
                    // opened: URLs signal it on FinishedBuffering, StreamingAssets files on
                    // ReadyToPlay. Media opened from any other location never reaches
                    // OnVideoReadyToPlay through this switch.
                    if (playerAVPro.VideoLocation == MediaPlayer.FileLocation.AbsolutePathOrURL)
                    {
                        OnVideoReadyToPlay();
                    }
                    break;
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    if (playerAVPro.VideoLocation == MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder)
                    {
                        OnVideoReadyToPlay();
                    }
                    break;
                case MediaPlayerEvent.EventType.Stalled:
                    OnVideoStalled();
                    break;
                case MediaPlayerEvent.EventType.Unstalled:
                    OnVideoUnstalled();
                    break;
                default:
                    break;
            }
        }

        public override void Stop()
        {
            // Stop goes through the MediaPlayer itself rather than its Control, and clears the
            // flag so IsPlaying reports false.
            playerAVPro.Stop();
            _calledVideoPlay = false;
        }

        /// <summary>
        /// Stop the playback, close the media
        /// </summary>
        public override void Close()
        {
            // Passes true here, the opposite of the false passed when a video becomes ready.
            if (OnDemandRenderingController.Instance)
                OnDemandRenderingController.Instance.StartOnDemandRendering(true);

            playerAVPro.CloseMedia();
        }

        public override void LoadVideo(string videoURL, FileLocation fileLocation = FileLocation.AbsolutePathOrURL)
        {
            _videoURL = videoURL;
            _metaDataReady = false;

            // Removed before it is added, so loading twice on one component delivers each event once.
            playerAVPro.Events.RemoveListener(OnVideoEvent);
            playerAVPro.Events.AddListener(OnVideoEvent);
            // The false argument opens the media without autoplay; playback begins only when a
            // subclass calls Play, usually from OnVideoReadyToPlay.
            playerAVPro.OpenMedia((MediaPlayer.FileLocation)fileLocation, videoURL, false);

            // Reads the mixer's exposed volume once per load and maps it linearly: a level of -80
            // gives 0, 0 gives 0.8 and 20 gives 1.0. Later mixer changes do not reach this player
            // until the next load.
            float audioVolume = 0;
            audioMixer.GetFloat("NPSVideoVolume", out audioVolume);
            audioVolume = (audioVolume + 80) / 100;

            playerAVPro.Control.SetVolume(audioVolume);


            // Each load replaces the monitor coroutine of the load before it; the monitor loops
            // until the component is disabled or destroyed.
            if (_videoMonitor != null)
                StopCoroutine(_videoMonitor);
            _videoMonitor = StartCoroutine(VideoMonitor());
        }

        IEnumerator VideoMonitor()
        {
            var finished = false;
            var wasFinished = false;

            while (true)
            {
                // Only the frame the video reaches its end counts, so a video that is not looped
                // and stays at its end is reported once.
                bool isFinished = playerAVPro.Control.IsFinished();
                if (isFinished && !wasFinished)
                {
                    if (_shouldLoop)
                    {
                        playerAVPro.Control.Rewind();
                    }
                    finished = true;
                }
                wasFinished = isFinished;

                if (playerAVPro.Control.IsBuffering())
                    WhileVideoIsBuffering();

                if (playerAVPro.Control.IsPlaying())
                    WhileVideoIsPlaying();

                // Both width and height must be non-zero before metadata counts as ready, so
                // subclasses that divide width by height never divide by zero; _metaDataReady
                // limits the callback to once per load.
                if (playerAVPro.Control.HasMetaData() && playerAVPro.Info.GetVideoWidth() != 0 && playerAVPro.Info.GetVideoHeight() != 0 && !_metaDataReady)
                {
                    _metaDataReady = true;
                    OnVideoMetaDataReady();
                }

                // The finished callback is held until the end of the frame, after the rewind and
                // the other hooks of this pass have run.
                yield return new WaitForEndOfFrame();

                if (finished)
                {
                    finished = false;
                    OnVideoFinishedPlaying();
                }
            }
        }
    }
}
