/*
 * Sample AVPro player UI that starts loading a fixed HLS stream from Start. LoadVideo shows the
 * container, and OnVideoReadyToPlay reveals the progress bar, hides the bricks and plays. Stalls
 * and buffering show the loading bricks. OnVideoCloseEvent stops, closes and hides everything,
 * while the play/pause and mute handlers toggle the base class state.
 */
using LEGO.DBIX.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace LEGO.AVPROBRIDGE
{
    /// <summary>
    /// Sample video player
    /// </summary>
    public class VideoPlayerAVProSample : VideoPlayerAVPro
    {
        [SerializeField]
        protected GameObject videoContainer;

        [SerializeField]
        protected GameObject videoScreen;

        [SerializeField]
        protected GameObject onScreenButton;

        [SerializeField]
        protected GameObject closeButton;

        [SerializeField]
        protected GameObject videoProgressBar;

        [SerializeField]
        protected GameObject muteButton;

        [SerializeField]
        protected Sprite muteIcon;

        [SerializeField]
        protected Sprite unmuteIcon;

        [SerializeField]
        protected GameObject loadingBricks;

        void Start()
        {
            // The bar starts at zero and stays hidden until OnVideoReadyToPlay.
            videoProgressBar.GetComponent<UnityEngine.UI.Slider>().value = 0;
            videoProgressBar.SetActive(false);

            onScreenButton.SetActive(false);

            // Uses the default AbsolutePathOrURL location, so readiness arrives through
            // FinishedBuffering.
            LoadVideo("https://media.example/assets/sample-video/hls/adaptive.m3u8");
        }

        void Update()
        {
            // Played fraction, such as 45 of 180 seconds giving 0.25; skipped while the IsPlaying
            // flag is false or the duration is unknown.
            if (IsPlaying() && videoProgressBar != null && playerAVPro.Info != null && playerAVPro.Info.GetDuration() > 0)
            {
                videoProgressBar.GetComponent<UnityEngine.UI.Slider>().value = (float) (playerAVPro.Control.GetCurrentTime() / playerAVPro.Info.GetDuration());
            }
               
        }

        /// <summary>
        /// EVENT HANDLER, on video control button click
        /// </summary>
        public void OnPlayPauseEvent()
        {
            // Pausing shows the on-screen button and resuming hides it.
            if (IsPlaying())
            {
                if (onScreenButton != null)
                    onScreenButton.SetActive(true);
                Pause();
            }
            else
            {
                if (onScreenButton != null)
                    onScreenButton.SetActive(false);
                Resume();
            }
        }

        /// <summary>
        /// Mute video
        /// </summary>
        public void OnVideoMuteEvent()
        {
            if (!IsMuted())
            {
                // Muting shows muteIcon, unmuting unmuteIcon.
                muteButton.GetComponent<UnityEngine.UI.Image>().sprite = muteIcon;
                MuteVideo(true);
            }
            else
            {
                muteButton.GetComponent<UnityEngine.UI.Image>().sprite = unmuteIcon;
                MuteVideo(false);
            }
        }

        /// <summary>
        /// Resize. Notify this event after you get video metadata
        /// </summary>
        public override void OnVideoMetaDataReady()
        {
            // Skips the base implementation. VideoMonitor calls this only after width and height
            // are both non-zero, so the divisor is never zero.
            videoScreen.GetComponent<UnityEngine.UI.AspectRatioFitter>().aspectRatio = (float)playerAVPro.Info.GetVideoWidth() / (float)playerAVPro.Info.GetVideoHeight();
        }

        public override void LoadVideo(string videoURL, FileLocation fileLocation = FileLocation.AbsolutePathOrURL)
        {
            base.LoadVideo(videoURL, fileLocation);

            videoContainer.SetActive(true);
        }

        public override void OnVideoReadyToPlay()
        {
            base.OnVideoReadyToPlay();

            videoProgressBar.SetActive(true);

            // Hides bricks left by stalls or buffering, then plays, since the media was opened
            // without autoplay.
            loadingBricks.SetActive(false);

            Play();
        }

        /// <summary>
        /// EVENT, on video close click
        /// </summary>
        public void OnVideoCloseEvent()
        {
            // Stop clears the playing flag before Close closes the media; the on-screen button is
            // not hidden here.
            Stop();
            Close();


            muteButton.SetActive(false);
            closeButton.SetActive(false);
            videoProgressBar.SetActive(false);
            videoContainer.SetActive(false);

            loadingBricks.SetActive(false);
        }

        /// <summary>
        /// Replaces the base stall handler without calling it; OnVideoUnstalled hides the bricks
        /// again.
        /// </summary>
        public override void OnVideoStalled()
        {
            loadingBricks.SetActive(true);
        }

        public override void OnVideoUnstalled()
        {
            loadingBricks.SetActive(false);
        }

        protected override void WhileVideoIsBuffering()
        {
            base.WhileVideoIsBuffering();
            // Runs each monitor frame while buffering.
            loadingBricks.SetActive(true);
        }
    }
}
