/*
 * Drives a video panel UI around the AVPro player. LoadVideo(VideoPlayerDataInfo) opens the HLS
 * URL through the base class, hides the back button and shows a cover image from the texture disk
 * cache. It also applies the full-screen layout. The base callbacks then switch UI state: ready
 * shows the video surface and progress bar and plays, stalls and buffering show the loading
 * bricks, playing hides the cover, and metadata sets the screen's aspect ratio. OnVideoCloseEvent
 * undoes the load and releases the cover texture.
 */
using LEGO.DBIX.UI;
using LEGO.DBIX;
using static LEGO.DBIX.Model.Submodel.Path;
using LEGO.ModelSDK;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.AVPROBRIDGE
{
    using ImageWithRoundedCorners = LEGO.DBIX.UI.ImageWithRoundedCorners;

    /// <summary>
    /// Video player BRITERO
    /// </summary>
    public class VideoPlayerAVProBRITERO : VideoPlayerAVPro
    {
        [SerializeField]
        protected Image background;

        [SerializeField]
        protected GameObject onScreenButton;

        [SerializeField]
        GameObject videoContainer;

        [SerializeField]
        GameObject videoScreen;

        [SerializeField]
        GameObject videoBorder;

        [SerializeField]
        RectTransform videoPanel;

        [SerializeField]
        protected GameObject loadingContainer;

        [SerializeField]
        protected Sprite muteIcon;
        [SerializeField]
        protected Sprite unmuteIcon;
        [SerializeField]
        protected GameObject videoControlContainer;
        [SerializeField]
        protected GameObject muteButton;
        [SerializeField]
        protected GameObject closeButton;

        [SerializeField]
        protected Sprite fullScreenSprite;
        [SerializeField]
        protected Sprite windowModeSprite;
        [SerializeField]
        protected GameObject fullscreenButton;

        [SerializeField]
        GameObjectLink pathUIBackButtonLink;

        [SerializeField]
        protected GameObject videoProgressBar;

        [SerializeField]
        protected GameObject loadingBricks;

        /// <summary>
        /// Colour the background had at Start: ToggleBackgroundAlpha(true) restores it, and false
        /// keeps its RGB but forces alpha to 1.
        /// </summary>
        protected Color _backgroundColor;

        Texture2D _videoCoverTexture;

        /// <summary>
        /// True only when SetVideoCoverImage created the texture. UnloadVideoCover destroys only
        /// such textures and leaves the shared error image from the asset cache alone.
        /// </summary>
        bool _videoCoverTextureOwned;

        /// <summary>
        /// ToggleFullscreenBase picks its branch from this flag, so it must match the layout
        /// actually applied.
        /// </summary>
        protected bool _isFullScreen = false;

        VideoPlayerDataInfo _videoData;

        protected GameObject _pathUIBackButton;

        void Start()
        {
            // Without a link assigned, _pathUIBackButton stays null, and LoadVideo and
            // OnVideoCloseEvent skip it.
            if (pathUIBackButtonLink)
                _pathUIBackButton = pathUIBackButtonLink.gameObject;

            _backgroundColor = background.color;

            videoProgressBar.GetComponent<Slider>().value = 0;
            videoProgressBar.SetActive(false);
        }

        void Update()
        {
            // The slider shows the played fraction: 30 of 120 seconds gives 0.25. It freezes
            // whenever the IsPlaying flag is false, and the duration check avoids dividing by zero
            // before the length is known.
            if (IsPlaying() && videoProgressBar != null && playerAVPro.Info != null && playerAVPro.Info.GetDuration() > 0)
            {
                videoProgressBar.GetComponent<Slider>().value = (float) (playerAVPro.Control.GetCurrentTime() / playerAVPro.Info.GetDuration());
            }
               
        }

        protected virtual void ToggleBackgroundAlpha(bool useAlpha)
        {
            if (!useAlpha)
                background.color = new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 1);
            else
                background.color = _backgroundColor;
        }

        /// <summary>
        /// Controls are parented to the screen with zero offsets so they fill its rect.
        /// ResetBorderPosition later moves them back under videoContainer and keeps that world
        /// placement.
        /// </summary>
        protected void InitVideoUIPath()
        {
            videoControlContainer.SetActive(true);

            loadingContainer.SetActive(false);
            muteButton.SetActive(true);
            closeButton.SetActive(true);

            ToggleBackgroundAlpha(false);

            // parent this to video screen
            videoControlContainer.transform.SetParent(videoScreen.transform);
            videoControlContainer.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            videoControlContainer.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
        }

        /// <summary>
        /// Resize. Notify this event after you get video metadata
        /// </summary>
        public override void OnVideoMetaDataReady()
        {
            base.OnVideoMetaDataReady();

            // The cover copies the screen's ratio before the line below replaces it, so it takes
            // the value LoadVideo set.
            EnableVideoCoverImage();

            ResetBorderPosition(5);

            // A 1920 by 1080 video gives 1.7778.
            videoScreen.GetComponent<AspectRatioFitter>().aspectRatio = (float)playerAVPro.Info.GetVideoWidth() / (float)playerAVPro.Info.GetVideoHeight();
        }

        public override void OnVideoStalled()
        {
            base.OnVideoStalled();

            loadingBricks.SetActive(true);
        }

        public override void OnVideoUnstalled()
        {
            base.OnVideoUnstalled();

            loadingBricks.SetActive(false);
        }

        public override void OnVideoReadyToPlay()
        {
            base.OnVideoReadyToPlay();

            // The video surface stays disabled from LoadVideo until here, so only the cover is
            // visible while loading.
            videoScreen.GetComponent<DisplayUGUI>().enabled = true;

            // Forces the full-screen layout whatever the current state, then plays, since the
            // media was opened without autoplay.
            ToggleFullscreen(true);

            loadingBricks.SetActive(false);
            videoProgressBar.SetActive(true);

            Play();
        }

        public override void OnVideoError(VideoPlayerBase.Error err)
        {
            // Shows only the cover; the base implementation is not called.
            EnableVideoCoverImage();
        }

        /// <summary>
        /// EVENT, on video close click
        /// </summary>
        public void OnVideoCloseEvent()
        {
            // Stop clears the playing flag and Close closes the media. Every control, the bar and
            // the bricks are then hidden, the same hidden state LoadVideo starts from.
            Stop();
            Close();
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                SnowController.Instance.ToggleSnow(true);
            }
            videoScreen.GetComponent<DisplayUGUI>().enabled = false;
            videoContainer.SetActive(false);
            onScreenButton.SetActive(false);
            videoControlContainer.SetActive(false);
            muteButton.SetActive(false);
            closeButton.SetActive(false);
            videoProgressBar.SetActive(false);
            loadingBricks.SetActive(false);

            ToggleBackgroundAlpha(true);

            UnloadVideoCover();

            // Null when no link was set at Start.
            if (_pathUIBackButton != null)
                _pathUIBackButton.SetActive(true);
        }

        /// <summary>
        /// EVENT, on full screen toggle click
        /// </summary>
        public void OnToggleFullScreenButtonClick()
        {
            ToggleFullscreenBase();
        }

        protected void ToggleFullscreenBase()
        {
            // Full screen stretches the panel over its parent, hides the border and removes the
            // rounded-corner materials.
            if (!_isFullScreen)
            {
                _isFullScreen = true;

                if (fullscreenButton)
                {
                    fullscreenButton.GetComponent<Image>().sprite = fullScreenSprite;
                }

                videoBorder.SetActive(false);

                videoPanel.anchorMin = new Vector2(0, 0);
                videoPanel.anchorMax = new Vector2(1, 1);
                videoPanel.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
                videoPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

                // disable shaders

                videoScreen.GetComponent<DisplayUGUI>().material = null;

                videoBorder.GetComponent<Image>().material = null;

                ToggleBackgroundAlpha(false);
            }
            else
            {
                _isFullScreen = false;

                if (fullscreenButton)
                {
                    fullscreenButton.GetComponent<Image>().sprite = windowModeSprite;
                }

                // Windowed mode centres the panel at 65% of screen width and 80% of height in
                // integer arithmetic: 1920 by 1080 gives 1248 by 864.
                videoPanel.anchorMin = new Vector2(0.5f, 0.5f);
                videoPanel.anchorMax = new Vector2(0.5f, 0.5f);
                videoPanel.sizeDelta = new Vector2(Screen.width * 65 / 100, Screen.height * 80 / 100);

                // reactivate shaders
                videoScreen.GetComponent<DisplayUGUI>().material = videoScreen.GetComponent<ImageWithRoundedCorners>().material;

                videoBorder.GetComponent<Image>().material = videoBorder.GetComponent<ImageWithRoundedCorners>().material;

                // The border is refitted to the resized screen before it is shown again.
                ResetBorderPosition(5);

                videoBorder.SetActive(true);

                ToggleBackgroundAlpha(true);
            }
        }

        protected void ToggleFullscreen(bool state)
        {
            // Presets the flag to the opposite of the wanted state so the toggle lands on it:
            // ToggleFullscreen(true) sets it false, then ToggleFullscreenBase takes the
            // full-screen branch and sets it true.
            _isFullScreen = !state;
            ToggleFullscreenBase();
        }

        /// <summary>
        /// Load and play video
        /// </summary>
        public override void LoadVideo(VideoPlayerDataInfo videoData)
        {
            _videoData = videoData;

            // Uses the default AbsolutePathOrURL location, so readiness arrives through
            // FinishedBuffering.
            base.LoadVideo(_videoData.VideoURL_HLS);

            // When IsXmasFranchise passes, snow and both music tracks stop for the video.
            // OnVideoCloseEvent turns snow back on but does not restart the music.
            if (DbixApplication.Instance.IsXmasFranchise())
            {
                SnowController.Instance.ToggleSnow(false);
                DbixApplication.Instance.AudioManager.StopBriteroMusic();
                DbixApplication.Instance.AudioManager.StopStepMusic();
            }

            // A 16:9 placeholder until OnVideoMetaDataReady sets the real ratio.
            videoScreen.GetComponent<AspectRatioFitter>().aspectRatio = 1.77778f;

            if (_pathUIBackButton != null)
                _pathUIBackButton.SetActive(false);

            videoContainer.SetActive(true);

            videoScreen.GetComponent<DisplayUGUI>().enabled = false;

            ToggleFullscreen(true);

            InitVideoUIPath();

            // With a null or empty cover URL, the container keeps its previous sprite.
            SetVideoCoverImage(_videoData.VideoCoverURL);

            EnableVideoCoverImage();

            ResetBorderPosition(5);
        }

        protected override void WhileVideoIsBuffering()
        {
            base.WhileVideoIsBuffering();

            // Runs each monitor frame while buffering. The bricks are hidden again by
            // OnVideoUnstalled, OnVideoReadyToPlay or OnVideoCloseEvent.
            loadingBricks.SetActive(true);
        }

        protected override void WhileVideoIsPlaying()
        {
            // Runs each frame the player reports playing, so the cover disappears once frames
            // advance and returns only through EnableVideoCoverImage.
            DisableVideoCoverImage();
        }

        protected virtual void ResetBorderPosition(float borderSize = 5)
        {
            // parent this to video screen
            videoBorder.transform.SetParent(videoScreen.transform);
            // Offsets are set while the border is a child of the screen, so with borderSize 5 it
            // reaches 5 units past each screen edge. The reparenting below keeps that world
            // placement.
            videoBorder.GetComponent<RectTransform>().offsetMin = new Vector2(-borderSize, -borderSize);
            videoBorder.GetComponent<RectTransform>().offsetMax = new Vector2(borderSize, borderSize);

            // parent this to video panel
            videoBorder.transform.SetParent(videoPanel.transform);
            // As first sibling, the border is drawn before the panel's other children, behind the
            // screen.
            videoBorder.transform.SetAsFirstSibling();

            //parent this to video container
            videoControlContainer.transform.SetParent(videoContainer.transform);
        }

        /// <summary>
        /// Release cover texture
        /// </summary>
        void UnloadVideoCover()
        {
            // DestroyImmediate with true also permits destroying assets, hence the ownership
            // check; the field is cleared in both cases.
            if (_videoCoverTexture != null && _videoCoverTextureOwned)
                Object.DestroyImmediate(_videoCoverTexture, true);

            _videoCoverTexture = null;
        }

        /// <summary>
        /// Load Video Cover image
        /// </summary>
        /// <param name="videoCoverUrl"> Path to the video cover image, can include local path </param>
        void SetVideoCoverImage(string videoCoverUrl)
        {
            if (videoCoverUrl == null || videoCoverUrl == string.Empty)
                return;

            // Load Texture
            byte[] data = null;

            // load texture from cache
            {
                // Reads only from the disk cache, keyed by the URL made into a file name. A cache
                // miss falls back to the shared error image.
                string placeholderTexturePath = TextureDiskCache.Instance.BuildTexturePath(videoCoverUrl.ToValidFileName());
                data = TextureDiskCache.Instance.LoadTexture(placeholderTexturePath);
                if (data == null)
                {
                    _videoCoverTexture = ModelSDK.Assets.AssetCache.GetAddResource<Texture2D>("image_load_error");
                    _videoCoverTextureOwned = false;
                }
                else
                {
                    // LoadImage replaces the 2 by 2 size with the image's own size before
                    // compression and upload.
                    _videoCoverTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
                    _videoCoverTextureOwned = true;
                    _videoCoverTexture.LoadImage(data);
                    _videoCoverTexture.Compress(true);
                    _videoCoverTexture.Apply();
                }
            }

            if (_videoCoverTexture == null)
                return;

            // The sprite covers the whole texture with a centred pivot at 100 pixels per unit;
            // SetNativeSize then sizes the image to the texture.
            loadingContainer.GetComponent<Image>().sprite = Sprite.Create(_videoCoverTexture, new Rect(0, 0, _videoCoverTexture.width, _videoCoverTexture.height), new Vector2(0.5f, 0.5f), 100);
            loadingContainer.GetComponent<Image>().SetNativeSize();
        }

        /// <summary>
        /// Use this function to show object
        /// </summary>
        protected void EnableVideoCoverImage()
        {
            loadingContainer.SetActive(true);
            loadingContainer.GetComponent<AspectRatioFitter>().aspectRatio = videoScreen.GetComponent<AspectRatioFitter>().aspectRatio;
        }

        protected void DisableVideoCoverImage()
        {
            loadingContainer.SetActive(false);
        }

        /// <summary>
        /// EVENT HANDLER, on video control button click
        /// </summary>
        public void OnPlayPauseEvent()
        {
            // The on-screen button is visible while paused and hidden while playing.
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
            // The icon shows the new state: muting swaps in muteIcon, unmuting unmuteIcon.
            if (!IsMuted())
            {
                muteButton.GetComponent<Image>().sprite = muteIcon;
                MuteVideo(true);
            }
            else
            {
                muteButton.GetComponent<Image>().sprite = unmuteIcon;
                MuteVideo(false);
            }
        }
    }
}
