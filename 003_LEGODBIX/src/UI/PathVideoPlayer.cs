using UnityEngine;


namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Player for path screens: opens in fullscreen and restores the path back button when closed.
    /// </summary>
    public class PathVideoPlayer : BaseVideoPlayer
    {
        // Button to toggle path UI back to interactive mode if exit button is clicked
        [SerializeField]
        protected GameObject pathUIBackButton;

        protected override void Awake()
        {
            base.Awake();

            // Switch to fullscreen mode for path video player by default
            ToggleFullscreen(true);
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitVideoUI()
        {
            base.InitVideoUI();
        }

        public override void OnVideoCloseEvent()
        {
            base.OnVideoCloseEvent();

            pathUIBackButton?.SetActive(true);
        }

        public void OnToggleFullScreenButtonClick()
        {
            ToggleFullscreen();
        }

        /// <summary>
        /// The path back button stays hidden while the video is open.
        /// </summary>
        protected override void SetupAndPlayUI()
        {
            base.SetupAndPlayUI();

            pathUIBackButton?.SetActive(false);
        }
    }
}
