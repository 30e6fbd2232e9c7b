/*
 * Minimal AVPro player UI. LoadVideo opens media through the base class and shows the container,
 * and OnVideoReadyToPlay starts playback. Metadata sizes the screen to the video's aspect ratio,
 * and OnVideoCloseEvent stops, closes and hides the container.
 */
using LEGO.DBIX.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace LEGO.AVPROBRIDGE
{
    /// <summary>
    /// Video player NPS
    /// </summary>
    public class VideoPlayerAVProNPS : VideoPlayerAVPro
    {
        [SerializeField]
        protected GameObject videoContainer;

        [SerializeField]
        protected GameObject videoScreen;

        [SerializeField]
        protected GameObject onScreenButton;

        [SerializeField]
        protected GameObject muteButton;

        [SerializeField]
        protected Sprite muteIcon;

        [SerializeField]
        protected Sprite unmuteIcon;

        void Start()
        {
            // Both buttons start hidden; the mute button is never shown again by this class.
            muteButton.SetActive(false);
            onScreenButton.SetActive(false);
        }

        void Update()
        {

        }

        /// <summary>
        /// EVENT HANDLER, on video control button click
        /// </summary>
        public void OnPlayPauseEvent()
        {
            // Pausing shows the on-screen button and resuming hides it; IsPlaying reads the base
            // flag, not the player.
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
                muteButton.GetComponent<UnityEngine.UI.Image>().sprite = muteIcon;
                MuteVideo(true);
            }
            else
            {
                muteButton.GetComponent<UnityEngine.UI.Image>().sprite = unmuteIcon;
                MuteVideo(false);
            }
        }

        public override void OnVideoMetaDataReady()
        {
            // Skips the base implementation. It is called only once both dimensions are non-zero,
            // so 1280 by 720 gives 1.7778.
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

            // Needed because the base class opens media without autoplay.
            Play();
        }

        /// <summary>
        /// EVENT, on video close click
        /// </summary>
        public void OnVideoCloseEvent()
        {
            // Stop clears the playing flag before Close closes the media; the on-screen button is
            // left as it is.
            Stop();
            Close();

            muteButton.SetActive(false);
            videoContainer.SetActive(false);
        }

        protected override void WhileVideoIsBuffering()
        {
            base.WhileVideoIsBuffering();

        }
    }
}
