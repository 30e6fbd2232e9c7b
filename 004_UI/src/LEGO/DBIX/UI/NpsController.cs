/*
 * Runs a survey prompt as a three-step flow: a looping video, a screen asking the child to fetch a
 * parent, and a parents' screen that opens a parental gate. ShowNPS stores the URL, completion
 * value and callbacks, rewires the buttons and enters the video step. SetState then shows one
 * panel, sets which buttons respond, and starts or stops the video. The video plays through either
 * a player built from the configured NPSPanelAVProPrefab or the panel's Unity VideoPlayer. A
 * passed gate opens the URL, records tracking and calls onComplete; closing and every gate result
 * call onFinalize.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using LEGO.ModelSDK;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Video;
using Path = System.IO.Path;

namespace LEGO.DBIX.UI
{
    using UnityEngine.Networking;

    public class NpsController : MonoBehaviour
    {
        /// <summary>
        /// NONE is only the starting value. SetState has no branch for it, so setting NONE changes
        /// no panel.
        /// </summary>
        public enum State
        {
            NONE = 0,
            VIDEO = 1,
            GO_GET_PARENT = 2,
            FOR_PARENTS = 3
        }

        [SerializeField] ParentalGate parentalGate = null;
        [SerializeField] Button nextButton = null;
        [SerializeField] Button previousButton = null;
        [SerializeField] Button closeButton = null;
        [SerializeField] Button imAParentButton = null;
        [SerializeField] RectTransform videoPanel = null;
        [SerializeField] Button videoPanelButton = null;
        [SerializeField] RectTransform forParentsPanel = null;
        [SerializeField] RectTransform goGetParentsPanel = null;
        [SerializeField] private AudioSource audioSource = null;
        /// <summary>
        /// Current step; NextPressed and BackPressed read it to decide where to go.
        /// </summary>
        State _state = State.NONE;
        Action _onComplete = null;
        Action _onFinalize = null;
        string _npsUrl;
        int _completion = 0;
        VideoPlayer _player = null;
        private VideoPlayerBase _playerAVPro = null;
        
        Coroutine _videoRoutine;
        /// <summary>
        /// Static, so every controller instance shares one render texture. It is sized from the
        /// first video prepared, released on stop, and recreated on the next play.
        /// </summary>
        private static RenderTexture _videoRenderTexture;

        /// <summary>
        /// Sets exactly one of _player and _playerAVPro, depending on whether the config prefab
        /// exists. PlayVideo and StopVideo repeat the same test to choose a player, so the config
        /// must give the same answer for as long as this controller lives.
        /// </summary>
        void Awake()
        {
            if (DbixApplication.Instance.DbixAppConfig.NPSPanelAVProPrefab)
            {
                _playerAVPro = Instantiate(DbixApplication.Instance.DbixAppConfig.NPSPanelAVProPrefab, videoPanel)
                    .GetComponent<VideoPlayerBase>();
            }
            else
            {
                _player = videoPanel.GetComponent<VideoPlayer>();
            }
        }
        /// <summary>
        /// systemMemorySize is in megabytes, so a device with 2048 MB or less counts as low; one
        /// with 3072 MB does not.
        /// </summary>
        private bool DeviceHasLowPerformance()
        {
            if (SystemInfo.systemMemorySize <= 2048)
            {
                return  true;
            }

            return false;
        }
        
        /// <summary>
        /// Stop followed by Play restarts the clip from the beginning. With isLooping turned off in
        /// PrepareVideoRoutine, this handler is what makes the video repeat.
        /// </summary>
        void OnPlayerEndReached(VideoPlayer vp)
        {
            _player.Stop();
            _player.Play();
        }

        void ToggleButton(Button button, bool on)
        {
            button.interactable = on;
        }

        /// <summary>
        /// Each state shows exactly one of the three panels and sets which navigation buttons work:
        /// Next only in the video step, Previous only after it, and Close in all three.
        /// </summary>
        void SetState(State state)
        {
            _state = state;
            
            switch (_state)
            {
                case State.VIDEO:
                    // The video step passes false to the on-demand rendering controller; going to
                    // GO_GET_PARENT passes true.
                    global::OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
                    videoPanel.parent.gameObject.SetActive(true);
                    goGetParentsPanel.gameObject.SetActive(false);
                    forParentsPanel.gameObject.SetActive(false);
                    ToggleButton(nextButton, true);
                    ToggleButton(previousButton, false);
                    ToggleButton(closeButton, true);
                    PlayVideo();
                    break;
                case State.GO_GET_PARENT:
                    global::OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
                    StopVideo();
                    videoPanel.parent.gameObject.SetActive(false);
                    goGetParentsPanel.gameObject.SetActive(true);
                    forParentsPanel.gameObject.SetActive(false);
                    ToggleButton(nextButton, false);
                    ToggleButton(previousButton, true);
                    ToggleButton(closeButton, true);
                    break;
                case State.FOR_PARENTS:
                    StopVideo();
                    videoPanel.parent.gameObject.SetActive(false);
                    goGetParentsPanel.gameObject.SetActive(false);
                    forParentsPanel.gameObject.SetActive(true);
                    ToggleButton(nextButton, false);
                    ToggleButton(previousButton, true);
                    ToggleButton(closeButton, true);
                    break;
            }
        }

        /// <summary>
        /// Only the video step moves forward; in other states Next does nothing. The video panel
        /// button also calls this, so tapping the video advances as well.
        /// </summary>
        void NextPressed()
        {
            switch (_state)
            {
                case State.VIDEO:
                    SetState(State.GO_GET_PARENT);
                    break;
            }
        }

        /// <summary>
        /// Steps back one screen: the parents' screen goes to go-get-parent, and go-get-parent goes
        /// to the video, which starts playback again through SetState.
        /// </summary>
        void BackPressed()
        {
            switch (_state)
            {
                case State.GO_GET_PARENT:
                    SetState(State.VIDEO);
                    break;
                case State.FOR_PARENTS:
                    SetState(State.GO_GET_PARENT);
                    break;
            }
        }

        /// <summary>
        /// Hides the whole controller, passes true to on-demand rendering and calls onFinalize
        /// without calling onComplete.
        /// </summary>
        void ClosePressed()
        {
            StopVideo();
            gameObject.SetActive(false);
            global::OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
            _onFinalize?.Invoke();
        }

        /// <summary>
        /// Shows the parents' panel first, then opens the gate with a callback. Only SUCCESS opens
        /// the survey URL, tracks the click with the stored completion value and calls onComplete.
        /// onFinalize runs after every result, including a wrong answer and a cancel.
        /// </summary>
        void ImAParentPressed()
        {
            SetState(State.FOR_PARENTS);
            parentalGate.Show(result =>
            {
                switch (result)
                {
                    case Result.SUCCESS:
                        Application.OpenURL(_npsUrl);
                        TrackingDBIX.Instance.TrackCustomNPSClicked(_completion);
                        _onComplete?.Invoke();
                        break;
                    case Result.WRONG_ANSWER:
                        LEGOLogger.LogWarning("Parental gate failed. Get a parent!");
                        break;
                    case Result.USER_CANCELLED:
                        LEGOLogger.LogWarning("User cancelled");
                        break;
                }
                _onFinalize?.Invoke();
            });
        }

        void PlayVideo()
        {
            if (DbixApplication.Instance.DbixAppConfig.NPSPanelAVProPrefab)
            {
                //make sure our video player is the first item in the list, so its not overlapping the right texture
                _playerAVPro.transform.SetSiblingIndex(0);
                
                //The padding to left,right,down and up could change depending on your inspector-values for the video-transform!
                RectTransform rectTransform = _playerAVPro.GetComponent<RectTransform>();
                rectTransform.SetLeft(0f);
                rectTransform.SetRight(0f);
                rectTransform.SetTop(0f);
                rectTransform.SetBottom(0f);

                // This branch loads a fixed file from StreamingAssets by absolute path; it uses
                // neither the resource clips nor the shared render texture.
                _playerAVPro
                    .LoadVideo(Application.streamingAssetsPath+"/Nps/Get_Parents_01_Music_And_SFX_original.mp4",
                        VideoPlayerBase.FileLocation.AbsolutePathOrURL);

            }
            else
            {
                // Skipped while a clip is already playing, so entering the video step again does
                // not re-prepare it.
                if (!_player.isPlaying)
                {
                    _videoRoutine = StartCoroutine(PrepareVideoRoutine());
                }
            }
        
        }
        /// <summary>
        /// If the cached file is missing, downloads _player.url and saves it into StreamingAssets;
        /// on a connection or protocol error it only logs. In both cases it then points the player
        /// at the local path, prepares it, and shows the shared render texture on the panel, as
        /// PrepareVideoRoutine does.
        /// </summary>
        IEnumerator DownloadVideoRoutine()
        {
            string videoFile = Path.Combine(Application.streamingAssetsPath, "Nps", "Get_Parents_01_Music_And_SFX_download.webm");

            if (!File.Exists(videoFile))
            {
                var www = new UnityWebRequest(_player.url);
                www.downloadHandler = new DownloadHandlerBuffer();
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    using (var stream = new FileStream(videoFile, FileMode.Create))
                    {
                        stream.Write(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
                    }
                }
            }

            _player.url = videoFile;
            if (!_player.isPrepared)
            {
                _player.Prepare();

                while (!_player.isPrepared)
                    yield return new WaitForEndOfFrame();
            }
      

            yield return new WaitForEndOfFrame();

            // Width and height are only known once the player is prepared, which is why the
            // texture is made after the wait.
            if (_videoRenderTexture == null)
                _videoRenderTexture = new RenderTexture((int)_player.width, (int)_player.height, 24, RenderTextureFormat.ARGB32);

            if (!_videoRenderTexture.IsCreated())
                _videoRenderTexture.Create();

            _player.targetTexture = _videoRenderTexture;

            videoPanel.GetComponent<RawImage>().texture = _videoRenderTexture;
        }
      
        IEnumerator PrepareVideoRoutine()
        {
            // Sets the source to a clip from Resources: the lighter clip on low-memory devices,
            // the high one otherwise.
            _player.playOnAwake = false;
            _player.isLooping = false;
            _player.source = VideoSource.VideoClip;
            
            if (DeviceHasLowPerformance())
            {
                //has low performance, lighter version as default
                VideoClip resourceVideoClip = Resources.Load<VideoClip>(Constants.NPS_RESOURCE_VIDEO_LOW);
                _player.clip = resourceVideoClip;
            }
            else
            {
                VideoClip resourceVideoClip = Resources.Load<VideoClip>(Constants.NPS_RESOURCE_VIDEO_HIGH);
                _player.clip = resourceVideoClip;
            }
            
            // Audio goes through the serialized AudioSource and stays muted during preparation. It
            // is unmuted one frame after the texture is attached, just before Play.
            _player.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _player.EnableAudioTrack(0, true);
            _player.SetTargetAudioSource(0, audioSource);
            audioSource.mute = true;
            _player.Prepare();
            _player.loopPointReached += OnPlayerEndReached;
            // Prepare is asynchronous, so the loop checks isPrepared once per frame.
            if (!_player.isPrepared)
            {
                _player.Prepare();

                while (!_player.isPrepared)
                    yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();
            global::OnDemandRenderingController.Instance.StartOnDemandRendering(false);
            // Created on the first prepared video at the clip's pixel size, with a 24-bit depth
            // buffer. The IsCreated check covers the case where StopVideo has released it.
            if (_videoRenderTexture == null)
                _videoRenderTexture = new RenderTexture((int)_player.width, (int)_player.height, 24, RenderTextureFormat.ARGB32);
            
            if (!_videoRenderTexture.IsCreated())
                _videoRenderTexture.Create();

            _player.targetTexture = _videoRenderTexture;
            
            videoPanel.GetComponent<RawImage>().texture = _videoRenderTexture;

            yield return new WaitForEndOfFrame();
            audioSource.mute = false;
            _player.Play();
        }
        
        /// <summary>
        /// For the Unity player, stops and mutes playback, releases the shared texture and clears
        /// the panel image. It also cancels any preparation still running, so that routine never
        /// reaches its own Play call.
        /// </summary>
        void StopVideo()
        {
            if (DbixApplication.Instance.DbixAppConfig.NPSPanelAVProPrefab)
            {
                _playerAVPro.Stop();
            }
            else
            {
                _player.Stop();
                audioSource.mute = true;
                
                if (_videoRenderTexture != null)
                    _videoRenderTexture.Release();
                videoPanel.GetComponent<RawImage>().texture = null;
                if (_videoRoutine != null)
                    StopCoroutine(_videoRoutine);
            }
        }

        /// <summary>
        /// Clears every button's listeners before adding new ones, so calling ShowNPS again
        /// replaces the earlier handlers instead of stacking them; the new callbacks and URL also
        /// replace the old ones. The object is activated before the video step starts, because an
        /// inactive object cannot start coroutines.
        /// </summary>
        public void ShowNPS(string url, int completion, Action onComplete, Action onFinalize)
        {
            _onComplete = onComplete;
            _onFinalize = onFinalize;
            _npsUrl = url;
            _completion = completion;

            gameObject.SetActive(true);

            nextButton.onClick.RemoveAllListeners();
            nextButton.onClick.AddListener(NextPressed);
            
            previousButton.onClick.RemoveAllListeners();
            previousButton.onClick.AddListener(BackPressed);

            imAParentButton.onClick.RemoveAllListeners();
            imAParentButton.onClick.AddListener(ImAParentPressed);

            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(ClosePressed);
            
            videoPanelButton.onClick.RemoveAllListeners();
            videoPanelButton.onClick.AddListener(NextPressed);
            
            SetState(State.VIDEO);
        }
    }
}
