using System;
using LEGO.DBIX;
using static LEGO.DBIX.Model.Submodel.Path;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LEGO.AVPROBRIDGE {
    /// <summary>
    /// Steps-UI variant of the AVPro player. While a video is open it reparents the close and mute
    /// buttons into the video container and hides the step panel's exit and settings buttons.
    /// OnVideoCloseEvent puts them back, so every open must be paired with a close.
    /// </summary>
    public class VideoPlayerAVProSteps : VideoPlayerAVPro {
        [SerializeField]
        protected Image background;

        [SerializeField]
        protected GameObject onScreenButton;

        //Container that holds the video panel border and volume control buttons
        [SerializeField]
        GameObject videoContainer;

        //Panel that holds the VideoDisplay of the Video Player.
        [SerializeField]
        GameObject videoScreen;

        //Panel that acts as the borde for the video player..
        [SerializeField]
        GameObject videoBorder;

        //Rect Transform component of the panel that displays the 2D video.
        [SerializeField]
        RectTransform videoPanel;

        //Conatiner object for the video cover image.
        [SerializeField]
        protected GameObject loadingContainer;

        //Icon that is used to show the muted video state.
        [SerializeField]
        protected Sprite muteIcon;

        //Icon that is used to show the unmuted video state.
        [SerializeField]
        protected Sprite unmuteIcon;

        //Container that hold the video progress bar, fullscreen and mute
        [SerializeField]
        protected GameObject videoControlContainer;

        //The mute button object.
        [SerializeField]
        GameObjectLink muteButtonLink;

        //The close button object.
        [SerializeField]
        GameObjectLink closeButtonLink;

        //The fullscreen sprite for toggling between fullscreen and non fullscreen mod.
        [SerializeField]
        protected Sprite fullScreenSprite;

        //The non fullscreen sprite.
        [SerializeField]
        protected Sprite windowModeSprite;

        //The fullscreen button object.
        [SerializeField]
        protected GameObject fullscreenButton;

        //The exit button object on the step panel.
        [SerializeField]
        GameObjectLink stepPanelExitButtonLink;

        //The settings button on the step panel.
        [SerializeField]
        protected GameObjectLink stepPaneSettingsButtonLink;

        //Represents the current playing time of the current video.
        [SerializeField]
        protected GameObject videoProgressBar;

        //Object will be displayed when buffering of a video is happening.
        [SerializeField]
        protected GameObject loadingBricks;


        protected Color _backgroundColor;

        //The cover image of the video.
        Texture2D _videoCoverTexture;

        //True when _videoCoverTexture was created by this player rather than taken from AssetCache.
        bool _videoCoverTextureOwned;

        //Flag to indicate if the video is in full screen mode or not
        protected bool _isFullScreen = false;

        //Parent of the close button. To reset the close button when the video is closed
        Transform _closeButtonParent;

        //Parent of the mute button. To reset the mute button when the video is closed
        Transform _muteButtonParent;

        //The VideoURL and VideoCoverURL and other videoData that was sent to this player.
        VideoPlayerDataInfo _videoData;

        //The reference to the back button on the gameobjects that holds the video player prefab.
        protected GameObject _pathUIBackButton;

        //Mute button gameobject.
        protected GameObject _muteButton;
        //Close button gameobject.
        protected GameObject _closeButton;
        //Settings button on the video pane gameobject.
        protected GameObject _stepPanelSettingsButton;
        //Exit button on the video pane gameobject.
        protected GameObject _stepPanelExitButton;

        //The teacher content video player in the steps UI
        void Start() {
            _closeButton = closeButtonLink.gameObject;
            _muteButton = muteButtonLink.gameObject;
            _stepPanelExitButton = stepPanelExitButtonLink.gameObject;
            _stepPanelSettingsButton = stepPaneSettingsButtonLink.gameObject;

            // The inspector colour, including its alpha, is kept so windowed mode can restore the
            // translucent background after fullscreen forces alpha to 1.
            _backgroundColor = background.color;

            // Runs before _closeButtonParent is captured, which matters because
            // ToggleFullscreenSteps reparents videoControlContainer, not the buttons.
            ToggleFullscreen(false);
            _closeButton.SetActive(false);
            _muteButton.SetActive(false);
            // The original parents are captured once, at Start, before any reparenting.
            // OnVideoCloseEvent relies on them to put the buttons back, so these lines must run
            // before the first LoadVideo.
            _closeButtonParent = _closeButton.transform.parent;
            _muteButtonParent = _muteButton.transform.parent;
            videoProgressBar.GetComponent<Slider>().value = 0.0f;
            videoProgressBar.SetActive(false);
        }

        //Updates the progress bar with the current playing position of the video.
        void Update() {
            // The duration check guards against dividing by zero before metadata arrives. Only the
            // position is read here, so the slider stays display-only and never seeks.
            if (IsPlaying() && videoProgressBar != null && playerAVPro.Info != null && playerAVPro.Info.GetDuration() > 0d) {
                // The slider value is the fraction of the video played: at 30 s of a 120 s video
                // it shows 0.25.
                videoProgressBar.GetComponent<Slider>().value = (float)(playerAVPro.Control.GetCurrentTime() / playerAVPro.Info.GetDuration());
            }
        }


        //Briefly toggles the transparency of the Background of the video panel
        protected virtual void ToggleBackgroundAlpha(bool useAlpha) {
            // false means opaque. Fullscreen uses it so nothing shows through behind the video.
            if (useAlpha == false) {
                background.color = new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 1.0f);
            } else {
                background.color = _backgroundColor;
            }
        }

        /// <summary>
        ///    Call this function whenever the video player is instatiated.
        ///    Sets up the close and mute button positions, defines listeners for the buttons, and child elements.
        /// </summary>
        protected void InitVideoUISteps() {
            //Sets the panel size of the video containing object. 
            videoPanel.sizeDelta = new Vector2(Screen.width * 65 / 100, Screen.height * 80 / 100);

            //Move the close and mute buttons in front of the video panel.
            _closeButton.SetActive(true);
            _muteButton.SetActive(true);

            //Positions the close and mute buttons at the top right of the panel.
            _closeButton.GetComponent<RectTransform>().anchoredPosition = _stepPanelExitButton.GetComponent<RectTransform>().anchoredPosition;
            _muteButton.GetComponent<RectTransform>().anchoredPosition = _stepPanelSettingsButton.GetComponent<RectTransform>().anchoredPosition;

            _closeButton.transform.SetParent(videoContainer.transform);
            _muteButton.transform.SetParent(videoContainer.transform);

            // Listeners are removed before they are added, so repeated loads don't stack handlers
            // and fire close or mute several times per click.
            _closeButton.GetComponent<Button>().onClick.RemoveAllListeners();
            _closeButton.GetComponent<Button>().onClick.AddListener(OnVideoCloseEvent);
            _muteButton.GetComponent<Button>().onClick.RemoveAllListeners();
            _muteButton.GetComponent<Button>().onClick.AddListener(OnVideoMuteEvent);

            _stepPanelExitButton.SetActive(false);
            _stepPanelSettingsButton.SetActive(false);


            //Show the wrapper that holds the progress bar and fullscreenbutton
            videoControlContainer.SetActive(true);
            //Move videocontrol container to videoScreen so it doesnt interfere with setsiblingindex messing up the border
            videoControlContainer.transform.SetParent(videoScreen.transform);
            //resize to fill the videoScreen
            videoControlContainer.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
            videoControlContainer.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
        }

        /// <summary>
        ///    When the video of the player in the steps ui has loaded it's meta data, this function will be called when OnVideoMetaDataReady is triggered from the video player.
        ///    Positions the video border correctly and syncs the video panels aspect ratio to the actual video.
        /// </summary>
        public override void OnVideoMetaDataReady() {
            base.OnVideoMetaDataReady();

            // This runs before the aspect ratio is updated, so the cover copies the ratio it held
            // before this line. That is the 16:9 default, or the ratio of a previous video.
            EnableVideoCoverImage();

            //Resets the border for the video panel to it's new position.
            ResetBorderPosition();

            //Sets the AspectRatioFitter aspect ratio of the videoScreen to the actual video aspect ratio.
            videoScreen.GetComponent<AspectRatioFitter>().aspectRatio = (float)playerAVPro.Info.GetVideoWidth() / playerAVPro.Info.GetVideoHeight();
        }

        /// <summary>
        ///    Shows the loading indicator if the video starts to buffer.
        /// </summary>
        public override void OnVideoStalled() {
            base.OnVideoStalled();
            loadingBricks.SetActive(true);
        }

        /// <summary>
        ///   Hides the loading indicator when the video is done buffering.
        /// </summary>
        public override void OnVideoUnstalled() {
            base.OnVideoUnstalled();
            loadingBricks.SetActive(false);
        }

        /// <summary>
        ///    Called when the video is about to be played.
        ///    Displays the video, hide loading indicator and show the progress bar and video image then work begins.
        /// </summary>
        public override void OnVideoReadyToPlay() {
            base.OnVideoReadyToPlay();
            videoScreen.GetComponent<DisplayUGUI>().enabled = true;

            loadingBricks.SetActive(false);
            videoProgressBar.SetActive(true);
            Play();
        }

        public override void OnVideoError(LEGO.DBIX.UI.VideoPlayerBase.Error err) {
            EnableVideoCoverImage();
        }

        /// <summary>
        ///     Triggered when the close button is clicked.
        /// </summary>
        public void OnVideoCloseEvent() {
            Stop();
            Close();

            //  If youre a christmas child, you get a white Christmas
            if (DbixApplication.Instance.IsXmasFranchise()) {
                SnowController.Instance.ToggleSnow(true);
            }

            //Sets the display to display off, so when you re-open the video player, you will not see previous black screens..
            videoScreen.GetComponent<DisplayUGUI>().enabled = false;
            videoContainer.SetActive(false);
            onScreenButton.SetActive(false);
            // The null-conditional operator here doesn't detect a destroyed Unity object, only a
            // true null reference.
            videoControlContainer?.SetActive(false);

            _muteButton.SetActive(false);
            _closeButton.SetActive(false);
            videoProgressBar.SetActive(false);
            loadingBricks.SetActive(false);


            //Since the close and mute buttons are within the video containing container, set the parent of the buttons back to their original parents.
            _closeButton.transform.SetParent(_closeButtonParent);
            _muteButton.transform.SetParent(_muteButtonParent);
            _stepPanelExitButton?.SetActive(true);
            _stepPanelSettingsButton?.SetActive(true);

            //Resets the background of the video panel transparency
            ToggleBackgroundAlpha(true);

            UnloadVideoCover();
        }

        /// <summary>
        ///     Triggered when fullscren button has been clicked.
        /// </summary>
        public void OnToggleFullScreenButtonClick() {
            ToggleFullscreenSteps();
        }

        /// <summary>
        ///    Toggles between fullscreen and  non fullscreen mode depending on the current state.
        ///    Will disable the border, and stretch the video panel to full size, or it will resize the video panel back to it's original size.
        /// </summary>
        protected void ToggleFullscreen(bool state) {
            // Stores the inverse of the requested state because ToggleFullscreenSteps flips
            // _isFullScreen. Passing false therefore ends in windowed mode, and passing true ends
            // in fullscreen.
            _isFullScreen = !state;
            ToggleFullscreenSteps();
        }

        /// <summary>
        ///    Toggles between fullscreen and  non fullscreen mode depending on the current state.
        ///    Will disable the border, and stretch the video panel to full size, or it will resize the video panel back to it's original size.
        /// </summary>
        protected void ToggleFullscreenSteps() {
            // The control container is parented under videoScreen first so the zero offsets
            // stretch it to the screen's size. At the end of this method it is moved back under
            // videoContainer.
            videoControlContainer.transform.SetParent(videoScreen.transform);
            videoControlContainer.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
            videoControlContainer.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);

            if (_isFullScreen == false) {
                _isFullScreen = true;
                if (fullscreenButton) {
                    fullscreenButton.GetComponent<Image>().sprite = fullScreenSprite;
                }

                videoBorder.SetActive(false);
                videoPanel.anchorMin = new Vector2(0f, 0f);
                videoPanel.anchorMax = new Vector2(1f, 1f);
                videoPanel.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);
                videoPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 0f);

                //Needed to set the material to null, otherwise it'll cause errors with GUI.width/height.
                //In addition it also restores the AspectRatioFitter to be correctly sized.
                videoScreen.GetComponent<DisplayUGUI>().material = null;
                videoBorder.GetComponent<Image>().material = null;

                ToggleBackgroundAlpha(false);
            } else {
                _isFullScreen = false;
                if (fullscreenButton) {
                    fullscreenButton.GetComponent<Image>().sprite = windowModeSprite;
                }

                videoPanel.anchorMin = new Vector2(0.5f, 0.5f);
                videoPanel.anchorMax = new Vector2(0.5f, 0.5f);
                // Integer arithmetic: on a 1920x1080 screen this gives 1248x864. Each product is
                // truncated toward zero.
                videoPanel.sizeDelta = new Vector2(Screen.width * 65 / 100, Screen.height * 80 / 100);

                //Set the material back to the original 'ImageWithRounddedCorners' material
                videoScreen.GetComponent<DisplayUGUI>().material = videoScreen.GetComponent<ImageWithRoundedCorners>().material;
                videoBorder.GetComponent<Image>().material = videoBorder.GetComponent<ImageWithRoundedCorners>().material;
                // The border must be re-fitted before it is shown again, since the panel size has
                // just changed.
                ResetBorderPosition();
                videoBorder.SetActive(true);

                //Etiherway, toggle the background alpha on/off.
                ToggleBackgroundAlpha(true);
            }

            //move the controlContainer back to the videoContainer so it will not be disabled when videoScreen if disabled
            videoControlContainer.transform.SetParent(videoContainer.transform);
        }

        /// <summary>
        ///    This will take the provided Video URL (which contains the URL for the video and the video cover in JSON), and attempt to load the data.
        ///    This function is called from the VideoViewerApp.
        ///    Hides the gameobjects in the respectable canvases.
        ///    Properly sizes the 'videoScreen' AspectRatioFitter to make it look the player be in the correct aspect ratio (16:9).
        ///    Initalizes the UI of the containing video player and sets the video cover image to be displayed at the start.
        /// </summary>
        public override void LoadVideo(VideoPlayerDataInfo videoData) {
            _videoData = videoData;
            // The HLS URL is handed to AVPro as an absolute path or URL. The cover is loaded
            // separately from the disk cache.
            base.LoadVideo(_videoData.VideoURL_HLS, FileLocation.AbsolutePathOrURL);

            //If In-Game with a child, always turn the snow off.
            if (DbixApplication.Instance.IsXmasFranchise()) {
                SnowController.Instance.ToggleSnow(false);
                DbixApplication.Instance.AudioManager.StopBriteroMusic();
                DbixApplication.Instance.AudioManager.StopStepMusic();
            }

            //Set the 1st aspect ratio just in case the video does not contain valid information on its aspect ration.
            videoScreen.GetComponent<AspectRatioFitter>().aspectRatio = 1.77778f;

            //Show video container.
            videoContainer.SetActive(true);

            //Disable the actual video to stop it from displaying so its aspect error can be resolved. Enabled once video is in READY_TO_PLAY state.
            videoScreen.GetComponent<DisplayUGUI>().enabled = false;

            //Toggle fullscreen to initalize the button/image states.
            ToggleFullscreen(false);

            InitVideoUISteps();

            SetVideoCoverImage(_videoData.VideoCoverURL);
            // The cover is shown from the start. WhileVideoIsPlaying hides it, and OnVideoError
            // and OnVideoMetaDataReady show it again.
            EnableVideoCoverImage();

            ResetBorderPosition();
        }

        protected override void WhileVideoIsBuffering() {
            base.WhileVideoIsBuffering();
            loadingBricks.SetActive(true);
        }

        protected override void WhileVideoIsPlaying() {
            DisableVideoCoverImage();
        }

        /// <summary>
        ///     Used to initialize/restore the borders position in the 3 states the video player has (fullscreen, non fullscreen, and editor wireframe)
        /// </summary>
        protected virtual void ResetBorderPosition(float borderSize = 5f) {
            // The border is parented to videoScreen only long enough for the offsets to be
            // computed against the screen rect. With the default 5 it ends up 5 units larger on
            // every side. It then moves to videoPanel as the first sibling, so it renders behind
            // the video.
            videoBorder.transform.SetParent(videoScreen.transform);
            videoBorder.GetComponent<RectTransform>().offsetMin = new Vector2(-borderSize, -borderSize);
            videoBorder.GetComponent<RectTransform>().offsetMax = new Vector2(borderSize, borderSize);
            videoBorder.transform.SetParent(videoPanel.transform);
            videoBorder.transform.SetAsFirstSibling();

            // Move the control container back on top of the border object, or its controls won't show (this is pretty hacky)
            videoControlContainer.transform.SetParent(videoContainer.transform);
        }

        /// <summary>
        ///    Eliminates textures of the preview of the video.
        /// </summary>
        void UnloadVideoCover() {
            if (_videoCoverTexture != null && _videoCoverTextureOwned) {
                // DestroyImmediate is used so the texture memory is released right on close, not
                // at the end of the frame.
                UnityEngine.Object.DestroyImmediate(_videoCoverTexture, true);
            }

            _videoCoverTexture = null;
        }

        /// <summary>
        ///     Function to load an image from the texture cache and replace the image on the 'VideoScreenImage' GameObject image.
        ///     Once the image has loaded into the _videoCoverTexture, the image wil be compressed.
        /// </summary>
        /// <param name="videoCoverUrl"> The URL of the cover image. This is extracted from the Video URL that was provided to the player. </param>
        void SetVideoCoverImage(string videoCoverUrl) {
            // A null or empty URL leaves _videoCoverTexture unchanged and keeps the image's
            // previous sprite.
            if (videoCoverUrl == null || videoCoverUrl == string.Empty) {
                return;
            }

            //Checks to see if the cover image is in the global cache.
            string coverCacheFilePath = TextureDiskCache.Instance.BuildTexturePath(videoCoverUrl.ToValidFileName());
            byte[] imageData = TextureDiskCache.Instance.LoadTexture(coverCacheFilePath);

            //use the error image instead
            if (imageData == null) {
                // This texture comes from AssetCache and is shared, so UnloadVideoCover leaves it
                // alone.
                _videoCoverTexture = AssetCache.GetAddResource<Texture2D>("image_load_error");
                _videoCoverTextureOwned = false;
            } else {
                //The sizes of 2, 2 will be replaced by the size of the image when the image loads.
                _videoCoverTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
                _videoCoverTextureOwned = true;
                _videoCoverTexture.LoadImage(imageData);
                // Compression happens after decoding, so it works on the real pixel data. Apply
                // uploads the result to the GPU.
                _videoCoverTexture.Compress(true);
                _videoCoverTexture.Apply();
            }

            //The image texture has not been set. Don't try to go any fuether.
            if (_videoCoverTexture == null) {
                return;
            }

            //Convert the Texture2d output above to a sprite, so we can use it as an image for the UI.
            loadingContainer.GetComponent<Image>().sprite = Sprite.Create(_videoCoverTexture, new Rect(0, 0, _videoCoverTexture.width, _videoCoverTexture.height), new Vector2(0.5f, 0.5f), 100);

            //Resizes the Image to match the native size of the image.
            loadingContainer.GetComponent<Image>().SetNativeSize();
        }

        /// <summary>
        ///     Activates the gameobject 'VideoCover', which displays the image of the actual video.
        /// </summary>
        protected void EnableVideoCoverImage() {
            loadingContainer.SetActive(true);
            loadingContainer.GetComponent<AspectRatioFitter>().aspectRatio = videoScreen.GetComponent<AspectRatioFitter>().aspectRatio;
        }

        /// <summary>
        ///     De-activates the gameobject 'VideoCover', which displays the image of the actual video.
        /// </summary>
        protected void DisableVideoCoverImage() {
            loadingContainer.SetActive(false);
        }


        /// <summary>
        /// onScreenButton is shown while paused and hidden while playing.
        /// </summary>
        public void OnPlayPauseEvent() {
            if (IsPlaying()) {
                onScreenButton?.SetActive(true);
                Pause();
            } else {
                onScreenButton?.SetActive(false);
                Resume();
            }
        }

        /// <summary>
        ///     Toggles the mute state for the video player
        /// </summary>
        public void OnVideoMuteEvent() {
            // The icon shows the new state: after muting, muteIcon is displayed.
            if (!IsMuted()) {
                _muteButton.GetComponent<Image>().sprite = muteIcon;
                MuteVideo(true);
            } else {
                _muteButton.GetComponent<Image>().sprite = unmuteIcon;
                MuteVideo(false);
            }
        }
    }
}
