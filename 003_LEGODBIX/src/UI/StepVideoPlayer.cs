/*
 * Keeps the step video player in window mode by default. During playback it moves its close and
 * mute buttons into videoContainer at the positions of the step panel's exit and settings buttons,
 * and hides those originals. On close it returns the buttons to their recorded parents and shows
 * the originals again. Its ToggleFullscreen wraps the base version, placing the controls under the
 * video player only while the panel is resized.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class StepVideoPlayer : BaseVideoPlayer
    {
        [SerializeField]
        protected GameObject stepPanelExitButton;
        [SerializeField]
        protected GameObject stepPanelSettingsButton;

        /// <summary>
        /// Recorded in Awake so that OnVideoCloseEvent can put the buttons back after InitVideoUI
        /// moves them.
        /// </summary>
        private Transform _closeButtonParent;
        private Transform _muteButtonParent;

        protected override void Awake()
        {
            base.Awake();

            // False ends in window mode, which also shows the border and restores the background
            // alpha.
            ToggleFullscreen(false);
            closeButton.SetActive(false);
            muteButton.SetActive(false);

            _closeButtonParent = closeButton.transform.parent;
            _muteButtonParent = muteButton.transform.parent;
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void Start()
        {
            base.Start();
        }

        public void OnToggleFullScreenButtonClick()
        {
            ToggleFullscreen();
        }

        protected override void ToggleFullscreen()
        {
            //Move into the video player for Layout Group to work as the video player also uses layout group
            videoControlContainer.transform.SetParent(videoPlayer.transform);
            // Fitting the controls to the video rect before the base resize means they follow the
            // panel's new size, and the later SetParent keeps that world rect.
            videoControlContainer.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            videoControlContainer.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);

            base.ToggleFullscreen();

            //Move back out the video player 
            videoControlContainer.transform.SetParent(videoContainer.transform);
        }

        /// <summary>
        /// Replaces the base version: it sets the window-mode panel size again and takes over the
        /// panel's button positions.
        /// </summary>
        protected override void InitVideoUI()
        {
            //Set window mode size
            videoPanel.sizeDelta = new Vector2(Screen.width * 65 / 100, Screen.height * 80 / 100);

            //Show the following UI
            closeButton.SetActive(true);
            muteButton.SetActive(true);

            // Copy button geometry from step panel
            closeButton.GetComponent<RectTransform>().anchoredPosition = stepPanelExitButton.GetComponent<RectTransform>().anchoredPosition;
            // Copies only anchoredPosition, so the placement matches when the two buttons share
            // anchors.
            muteButton.GetComponent<RectTransform>().anchoredPosition = stepPanelSettingsButton.GetComponent<RectTransform>().anchoredPosition;

            // Move buttons into the background container
            closeButton.transform.SetParent(videoContainer.transform);
            muteButton.transform.SetParent(videoContainer.transform);

            // Hide original buttons
            stepPanelExitButton.SetActive(false);
            stepPanelSettingsButton.SetActive(false);

            videoControlContainer.SetActive(true);
            videoControlContainer.transform.SetParent(videoPlayer.transform);
            videoControlContainer.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            videoControlContainer.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
            
            videoProgressBar.SetActive(true);
        }

        protected override void BeforeVideoPlay()
        {
            base.BeforeVideoPlay();
        }

        /// <summary>
        /// After the base close, the player returns to window mode and swaps the step panel's own
        /// buttons back in.
        /// </summary>
        public override void OnVideoCloseEvent()
        {
            base.OnVideoCloseEvent();

            //Return to window mode
            ToggleFullscreen(false);

            closeButton.transform.SetParent(_closeButtonParent);
            muteButton.transform.SetParent(_muteButtonParent);
            stepPanelExitButton.SetActive(true);
            stepPanelSettingsButton.SetActive(true);
        }

        /// <summary>
        /// Empty on purpose. It skips the base loader reset, the fullscreen switch and the clearing
        /// of the loading counters for this player.
        /// </summary>
        protected override void SetupAndPlayUI()
        {
            
        }
    }
}
