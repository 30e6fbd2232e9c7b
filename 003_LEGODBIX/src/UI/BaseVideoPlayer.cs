/*
 * Plays a video inside a UI panel, either from a VideoClip passed in directly (PlayVideoClip) or
 * by downloading a video asset from a URL (SetupAndPlayVideo). In the URL path, SetupAndPlayUI
 * resets the loading indicator, a cover image is shown, and the download is scheduled; on success
 * the InitVideo coroutine prepares the player and switches the UI over through the virtual hooks
 * InitVideoUI and BeforeVideoPlay, then starts playback. While this runs, Update moves the
 * progress slider and steps the loading animator from _entity's download progress.
 * OnVideoCloseEvent undoes this: it stops playback, hides the controls, releases the shared render
 * texture, destroys the cover texture and clears _entity.
 */
using System;
using System.Collections;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;


namespace LEGO.DBIX.UI
{
    public class BaseVideoPlayer : MonoBehaviour
    {
        [SerializeField]
        protected Image background;
        [SerializeField]
        protected GameObject onScreenButton;
        [SerializeField]
        protected VideoPlayer videoPlayer;
        [SerializeField]
        protected GameObject videoContainer;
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
        protected AudioSource audioSource;
        [SerializeField]
        protected GameObject videoProgressBar;
        [SerializeField]
        protected Animator loadingProgressAnimator;
        [SerializeField]
        protected GameObject videoBorder;
        [SerializeField]
        protected RectTransform videoPanel;
        [SerializeField]
        protected Sprite fullScreenSprite;        
        [SerializeField]
        protected Sprite windowModeSprite;
        [SerializeField]
        protected GameObject fullscreenButton;
        
        /// <summary>
        /// Owned by this instance: it is either created from disk cache bytes or instantiated from
        /// the error image, and UnloadVideoCover destroys it on close.
        /// </summary>
        private Texture2D _videoCoverTexture;
        protected bool _isMuted;
        /// <summary>
        /// Static, so one render texture is shared by every instance of this class and its
        /// subclasses; it takes the size of the first prepared video and is reused after that.
        /// </summary>
        private static RenderTexture _videoRenderTexture;
        protected bool _isFullScreen;
        /// <summary>
        /// Read by VideoLoopPointReached, which restarts the video when a clip ends while this is
        /// true.
        /// </summary>
        protected bool _loopingOn = true;
        /// <summary>
        /// The loading-animator bookkeeping below is reset by SetupAndPlayUI; _lastStep starts at
        /// 0, so the first computed step (at least 1) always counts as a new step.
        /// </summary>
        protected bool _finishedLoading;
        protected bool _playingStuck;
        protected float _lastProgress;
        protected int _lastStep;
        /// <summary>
        /// loadingProgress is passed to Animator.Play as a state hash, while resetLoadingProgress
        /// is used as a trigger parameter.
        /// </summary>
        protected int loadingProgress = Animator.StringToHash("LoadingProgress");
        protected int resetLoadingProgress = Animator.StringToHash("ResetLoadingProgress");
        /// <summary>
        /// Set to the downloading asset so that Update can read its Progress(); a null value counts
        /// as progress 0.
        /// </summary>
        protected Entity _entity;
        /// <summary>
        /// Captured once in Awake so that ToggleBackgroundAlpha can restore the original alpha
        /// after making the background opaque.
        /// </summary>
        protected Color _backgroundColor;

        /// <summary>
        /// The RawImage stays disabled until InitVideo has a render texture to show, and
        /// OnVideoCloseEvent disables it again.
        /// </summary>
        protected virtual void Awake()
        {
            //The playback mode is set to Render Texture as various media players don't support playback fallback URL
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            //Text on the descriptor doesn't disappear
            videoPlayer.GetComponent<RawImage>().enabled = false;

            videoBorder.SetActive(false);
            if (videoProgressBar)
                videoProgressBar.GetComponent<Slider>().value = 0;
            
            if (background)
                _backgroundColor = background.color;
        }

        /// <summary>
        /// With useAlpha false the background keeps its captured RGB but gets alpha 1 (opaque);
        /// with true the captured colour, including its own alpha, is restored.
        /// </summary>
        protected virtual void ToggleBackgroundAlpha(bool useAlpha)
        {
            if (!useAlpha)
            {
                background.color = new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 1.0f);
                return;
            }

            background.color = _backgroundColor;
        }

        protected virtual void Update()
        {
            //Update for progress of the video
            if (videoPlayer.isPlaying && videoProgressBar != null)
            {
                // Playback fraction, for example frame 150 of 300 frames sets the slider to 0.5.
                videoProgressBar.GetComponent<Slider>().value = videoPlayer.frame / (float)videoPlayer.frameCount;
            }

            if (loadingProgressAnimator != null && loadingProgressAnimator.gameObject.activeInHierarchy)
            {
                // Loading progress is 1 once InitVideo has finished preparing, 0 when no asset is
                // being loaded, and otherwise the asset's own progress.
                var progress = _finishedLoading ? 1.0f : _entity == null ? 0.0f : _entity.Progress();
                // The remapped value is truncated to an int and clamped, so step always lies
                // between 1 and 10.
                int step = Mathf.Clamp((int)(Utils.Remap(progress, 0f, 1f, 1f, 10f)), 1, 10);
                // A reading lower than the last recorded progress is ignored. _lastProgress only
                // moves when the step increases.
                if (progress >= _lastProgress)
                {
                    // Once progress holds or rises, any reset trigger still pending from
                    // SetupAndPlayUI is cleared so it cannot fire later.
                    if (loadingProgressAnimator.GetBool(resetLoadingProgress))
                    {
                        loadingProgressAnimator.ResetTrigger(resetLoadingProgress);
                    }

                    // On a new step, the loading state is jumped to normalized time equal to the
                    // progress, and the stuck flag is cleared.
                    if (step > _lastStep)
                    {
                        loadingProgressAnimator.Play(loadingProgress, 0, progress);
                        _lastProgress = progress;
                        _playingStuck = false;
                    }
                    else if(!_playingStuck && step != 10)
                    {
                        // The step has not changed and is below 10: a "LoadingStuck" trigger for
                        // that step is fired once, and it cannot fire again until the step
                        // increases.
                        loadingProgressAnimator.SetTrigger("LoadingStuck" + step.ToString());
                        _playingStuck = true;
                    }
                    // Recorded on every non-decreasing reading, so the next comparison uses this
                    // step.
                    _lastStep = step;
                }
            }
        }

        protected virtual void Start()
        {
            // Removing the handler before adding it means at most one copy of
            // VideoLoopPointReached stays subscribed.
            videoPlayer.loopPointReached -= VideoLoopPointReached;
            videoPlayer.loopPointReached += VideoLoopPointReached;
        }

        /// <summary>
        /// With looping off, the player simply stays at the end of the clip.
        /// </summary>
        private void VideoLoopPointReached(VideoPlayer source)
        {
            if (_loopingOn)
            {
                videoPlayer.Play();
            }
        }
        
        /// <summary>
        /// Routes audio track 0 to audioSource, prepares the clip and checks isPrepared once per
        /// frame. Only after that does it size the render texture, switch the UI over and play.
        /// </summary>
        private IEnumerator InitVideo(VideoClip clip)
        {
            //Pass in the video clip to play
            videoPlayer.source = VideoSource.VideoClip;
            videoPlayer.clip = clip;
            //Select Audio mode as Audio Source
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            //Enable playback audio result
            videoPlayer.EnableAudioTrack(0, true);

            //Set an Audio Source for the playback audio output
            //Audio Source's player needs to be set as Game Object to prevent playback audio output to other Target Camera
            videoPlayer.SetTargetAudioSource(0, audioSource);

            // Start the video playback buffering
            videoPlayer.Prepare();

            //Wait until the video is ready
            while (!videoPlayer.isPrepared)
            {
                yield return new WaitForEndOfFrame();
            }

            // The render texture is created only once, at the first prepared video's size.
            // Released memory is recreated through the IsCreated check on the next call.
            if (_videoRenderTexture == null)
            {
                _videoRenderTexture = new RenderTexture((int)videoPlayer.width, (int)videoPlayer.height, 24, RenderTextureFormat.ARGB32);
            }
            if (!_videoRenderTexture.IsCreated())
            {
                _videoRenderTexture.Create();
            }

            // From here on, Update treats progress as 1, which gives step 10, so the loader stops
            // firing stuck triggers.
            _finishedLoading = true;
            InitVideoUI();

            //Display video in render
            videoPlayer.targetTexture = _videoRenderTexture;
            videoPlayer.GetComponent<RawImage>().enabled = true;
            videoPlayer.GetComponent<RawImage>().texture = _videoRenderTexture;
            // The fitter keeps the video's proportions, for example 1920x1080 gives 1.777.
            videoPlayer.GetComponent<AspectRatioFitter>().aspectRatio = (float)videoPlayer.width / (float)videoPlayer.height;

            // Subclass hook that runs after the UI switch and before Play.
            BeforeVideoPlay();

            //Play video
            videoPlayer.Play();
        }
        
        /// <summary>
        /// The state is stored inverted and then toggled, so true always ends in fullscreen and
        /// false always ends in window mode. For example, true sets _isFullScreen to false, and the
        /// toggle then takes the fullscreen branch.
        /// </summary>
        protected void ToggleFullscreen(bool state)
        {
            _isFullScreen = !state;
            ToggleFullscreen();
        }

        /// <summary>
        /// Fullscreen stretches the panel to its parent and drops the rounded-corner material,
        /// border and background transparency. Window mode centres the panel at 65% of screen width
        /// and 80% of screen height, restores those three, and realigns the border.
        /// </summary>
        protected virtual void ToggleFullscreen()
        {
            if (!_isFullScreen)
            {
                _isFullScreen = true;

                if (fullscreenButton)
                {
                    fullscreenButton.GetComponent<Image>().sprite = fullScreenSprite;
                }

                videoBorder.SetActive(false);

                // Stretch the video panel to bottom, top, left, right bounds of the content detail
                videoPanel.anchorMin = new Vector2(0f, 0f);
                videoPanel.anchorMax = new Vector2(1f, 1f);
                videoPanel.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);
                videoPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 0f);
                // Remove rounded corners material from video panel
                videoPlayer.GetComponent<RawImage>().material = null;

                ToggleBackgroundAlpha(false);
                return;
            }
            
            _isFullScreen = false;

            if (fullscreenButton)
            {
                fullscreenButton.GetComponent<Image>().sprite = windowModeSprite;
            }

            videoPanel.anchorMin = new Vector2(0.5f, 0.5f);
            videoPanel.anchorMax = new Vector2(0.5f, 0.5f);
            // Integer arithmetic, for example a 1920x1080 screen gives 1248x864.
            videoPanel.sizeDelta = new Vector2(Screen.width * 65 / 100, Screen.height * 80 / 100);
            // Assign rounded corners material to video panel
            videoPlayer.GetComponent<RawImage>().material = videoPlayer.GetComponent<ImageWithRoundedCornersBase>().material;
            
            // The material is copied from the ImageWithRoundedCornersBase component on the video
            // object.
            ResetBorderPosition();
            videoBorder.SetActive(true);

            ToggleBackgroundAlpha(true);

        }

        /// <summary>
        /// The border is shown only in window mode. The control container, which InitVideoUI fitted
        /// under the video player, is then moved back under videoContainer.
        /// </summary>
        protected virtual void BeforeVideoPlay()
        {
            if (!_isFullScreen)
            {
                videoBorder.SetActive(true);
            }
            ResetBorderPosition();
            videoControlContainer.transform.SetParent(videoContainer.transform);
        }

        /// <summary>
        /// Parenting under the video player first makes the offsets relative to the video's rect,
        /// so the border sticks out borderSize units past every edge. Unity's default SetParent
        /// keeps that world rect when the border moves to the panel.
        /// </summary>
        protected virtual void ResetBorderPosition(float borderSize = 5.0f)
        {
            videoBorder.transform.SetParent(videoPlayer.transform);
            videoBorder.GetComponent<RectTransform>().offsetMin = new Vector2(-borderSize, -borderSize);
            videoBorder.GetComponent<RectTransform>().offsetMax = new Vector2(borderSize, borderSize);
            videoBorder.transform.SetParent(videoPanel.transform);

            // Instant z order to movie parent
            videoBorder.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Hides the loader and cover, shows the controls, makes the background opaque and fits the
        /// control container to the video rect.
        /// </summary>
        protected virtual void InitVideoUI()
        {
            //Reset loading button
            loadingProgressAnimator?.gameObject.SetActive(false);

            //Show the following UI
            videoControlContainer.SetActive(true);
            loadingContainer.SetActive(false);
            videoProgressBar.SetActive(true);
            muteButton.SetActive(true);
            closeButton.SetActive(true);

            // Switch background image to full alpha
            ToggleBackgroundAlpha(false);

            //Move into the video player for Layout Group to work as the video player also uses layout group
            videoControlContainer.transform.SetParent(videoPlayer.transform);
            videoControlContainer.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            videoControlContainer.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
        }
        
        /// <summary>
        /// Direct-clip path: it skips SetupAndPlayUI, the cover image and _entity, so Update reads
        /// progress as 0 until InitVideo finishes. StartOnDemandRendering gets false here and true
        /// on close.
        /// </summary>
        public void PlayVideoClip(VideoClip clip)
        {
            //Active display containers
            videoContainer.SetActive(true);

            OnDemandRenderingController.Instance.StartOnDemandRendering(false);
            StartCoroutine(InitVideo(clip));
        }

        private void UnloadVideoCover()
        {
            // DestroyImmediate with allowDestroyingAssets true. The error image is instantiated
            // when it is loaded, so only the copy is destroyed, never the cached asset.
            if (_videoCoverTexture != null)
            {
                // The cover is either a texture created here or a copy of the error image from
                // AssetCache; both are destroyed on close.
                DestroyImmediate(_videoCoverTexture, true);
            }
            _videoCoverTexture = null;
        }

        /// <summary>
        /// Looks up the cover in the disk cache by a filename derived from the URL and falls back
        /// to a copy of the error image when no bytes are found.
        /// </summary>
        private void SetVideoCoverImage(string videoCoverUrl)
        {
            var validFilename = videoCoverUrl.ToValidFileName();
            string filepath = TextureDiskCache.Instance.BuildTexturePath(validFilename);
            byte[] imgdata = TextureDiskCache.Instance.LoadTexture(filepath);
            
            //meant to create a copy of the image instead of assigning a static image 
            //To not modify it 
            if (imgdata == null)
                _videoCoverTexture = Instantiate(AssetCache.GetAddResource<Texture2D>("image_load_error"));
            else
            {
                // The 2x2 size is replaced by LoadImage with the decoded image's size. It is then
                // compressed and applied.
                _videoCoverTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                _videoCoverTexture.LoadImage(imgdata);
                _videoCoverTexture.Compress(highQuality: true);
                _videoCoverTexture.Apply();
            }
            
            // The sprite covers the whole texture with a centred pivot, and SetNativeSize sizes
            // the image to it.
            loadingContainer.GetComponent<Image>().sprite = Sprite.Create(_videoCoverTexture, new Rect(0, 0, _videoCoverTexture.width, _videoCoverTexture.height), new Vector2(0.5f, 0.5f));
            loadingContainer.GetComponent<Image>().SetNativeSize();
        }

        /// <summary>
        /// Shows the loader, queues an animator reset, forces fullscreen with a transparent
        /// background and clears the progress counters.
        /// </summary>
        protected virtual void SetupAndPlayUI()
        {
            //Active display containers
            loadingContainer.SetActive(true);

            //Reset loading button
            loadingProgressAnimator?.gameObject.SetActive(true);
            loadingProgressAnimator?.SetTrigger(resetLoadingProgress);

            //Set video in fullscreen mode
            ToggleFullscreen(true);
            // ToggleFullscreen(true) made the background opaque, so this restores its own alpha
            // while loading.
            ToggleBackgroundAlpha(true);

            _finishedLoading = false;
            _lastProgress = 0.0f;
            _playingStuck = false;
            _lastStep = 0;
        }

        public void SetupAndPlayVideo(string videoUrl, string videoCoverUrl)
        {
            // Only an exactly empty string is rejected here.
            if (videoUrl == string.Empty)
            {
                UnityEngine.Debug.LogWarning("Video URL for setup is empty");
                return;
            }

            SetupAndPlayUI();
            
            //Active display containers
            videoContainer.SetActive(true);

            SetVideoCoverImage(videoCoverUrl);

            OnDemandRenderingController.Instance.StartOnDemandRendering(false);

            // Requests a single bundle asset described by one (url, null) pair and takes the first
            // result. It becomes _entity so Update can follow its progress.
            var videoAsset = AssetCache.GetAddBundleAssets<VideoAsset>(DbixApplication.Instance.Provider, new Tuple<string, string>[] { new Tuple<string, string>(videoUrl, null) })[0] as VideoAsset;
            _entity = videoAsset;

            // Success starts InitVideo; cancellation or any other status logs a warning and closes
            // the player.
            RequestOperator.Instance.ScheduleSingle(videoAsset, (result, entity) =>
            {
                if (result == EntityStatus.SUCCESS)
                {
                    StartCoroutine(InitVideo(videoAsset.Clip));
                }
                else if (result == EntityStatus.CANCELED)
                {
                    UnityEngine.Debug.LogWarning("Canceled video asset download");
                    OnVideoCloseEvent();
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Failed video asset download");
                    OnVideoCloseEvent();
                }
            }, 1);
        }
        
        public void SwitchLoopingOn(bool looping)
        {
            _loopingOn = looping;
        }

        public virtual void OnVideoCloseEvent()
        {
            // Called with true here, the reverse of the false passed when playback starts.
            OnDemandRenderingController.Instance.StartOnDemandRendering(true);

            //Text on the descriptor doesn't disappear
            videoPlayer.GetComponent<RawImage>().enabled = false;

            //Stop video playback
            videoPlayer.Stop();

            //Hide the following UI
            videoContainer.SetActive(false);

            // Some of these references are null-checked and others are not, so muteButton and
            // closeButton must be assigned.
            onScreenButton?.SetActive(false);
            videoControlContainer?.SetActive(false);
            videoProgressBar?.SetActive(false);
            muteButton.SetActive(false);
            closeButton.SetActive(false);

            // Switch background image back to its own alpha
            ToggleBackgroundAlpha(true);
            
            //Release the texture for reuse
            _videoRenderTexture?.Release();

            // Release frees the texture's memory but keeps the object, and InitVideo calls Create
            // again before reuse.
            UnloadVideoCover();

            _entity = null;
        }

        /// <summary>
        /// Each call flips the mute state, the audio source's mute flag and the button icon
        /// together.
        /// </summary>
        public void OnVideoMuteEvent()
        {
            if (!_isMuted)
            {
                muteButton.GetComponent<Image>().sprite = muteIcon;
                audioSource.mute = true;
                _isMuted = true;
            }
            else
            {
                muteButton.GetComponent<Image>().sprite = unmuteIcon;
                audioSource.mute = false;
                _isMuted = false;
            }
        }

        /// <summary>
        /// The on-screen button is shown only while paused.
        /// </summary>
        public void OnPlayPauseEvent()
        {
            if (videoPlayer.isPlaying) //Video on Play
            {
                onScreenButton?.SetActive(true);
                videoPlayer.Pause();
            }
            else //Video on Pause
            {
                onScreenButton?.SetActive(false);
                videoPlayer.Play();
            }
        }
    }
}
