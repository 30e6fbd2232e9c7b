/*
 * Shows a comparison of two renders of the step camera, one taken before Player.ToggleView(1) and
 * one after it. Each render goes into its own RenderTexture sized to the screen minus the slider.
 * Show renders both, then sends MSG_FADE_BRICKS, whose callback reveals the panel and hides the
 * bricks; Hide reverses that. The textures live until replaced or until OnDestroy.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class RightVsWrong : MonoBehaviour
    {
        [SerializeField] private RawImage imageRight;
        [SerializeField] private RawImage imageWrong;
        [SerializeField] private Animator animator;
        [SerializeField] private StepPanelUI stepsUI;

        /// <summary>
        /// Set by Init. If Init isn't called first, this is 0 and snapshots cover the full screen
        /// height.
        /// </summary>
        private float _sliderHeight;
        private RenderTexture _snapshotRight;
        private RenderTexture _snapshotWrong;
        
        private delegate void PanelFadeDoneHandler();

        private event PanelFadeDoneHandler PanelFadeDoneEvent;

        private void Start()
        {
            animator.SetBool( "visible", false );
        }

        private void OnDestroy()
        {
            ReleaseSnapshot( _snapshotRight );
            ReleaseSnapshot( _snapshotWrong );
        }

        /// <summary>
        /// Release frees the GPU surface and Destroy frees the object. The null check lets callers
        /// pass a snapshot that was never made.
        /// </summary>
        private static void ReleaseSnapshot( RenderTexture snapshot )
        {
            if ( snapshot == null ) return;
            snapshot.Release();
            Destroy( snapshot );
        }

        /// <summary>
        /// Pauses on-demand rendering and turns off SSAO, edge detection and anti-aliasing for the
        /// capture, then restores each one. Example: screen height 1920 with a 120 slider gives a
        /// 1800-pixel texture, heightRatio 0.9375, and rect (0, 0.0625, 1, 0.9375).
        /// </summary>
        private RenderTexture RenderSnapshot()
        {
            OnDemandRenderingController.Instance?.StartOnDemandRendering( false );
            //Create a snapshot
            RenderTexture snapshot = new RenderTexture( Screen.width, Screen.height - ( int ) _sliderHeight, 0, RenderTextureFormat.ARGB32 );
            snapshot.Create();

            //Turn off camera post effects
            var dRC = DbixApplication.Instance.StepCamera.RenderingCamera;
            // The states are saved so each feature returns to its prior setting, not simply to on.
            bool ssaoState = dRC.HasFeature(Features.SSAO);
            bool edgeState = dRC.HasFeature(Features.EDGEDETECTION);
            bool antiAliasingState = dRC.HasFeature(Features.ANTIALIASING);

            dRC.ToggleFeature(Features.SSAO, false);
            dRC.ToggleFeature(Features.EDGEDETECTION, false);
            dRC.ToggleFeature(Features.ANTIALIASING, false);


            float heightRatio = ( Screen.height - _sliderHeight ) / Screen.height;

            RenderingManager.RenderSnapshot( DbixApplication.Instance.StepCamera.RenderingCamera, snapshot,
                new Rect( 0, 1 - heightRatio, 1, heightRatio ) );

            dRC.ToggleFeature(Features.SSAO, ssaoState);
            dRC.ToggleFeature(Features.EDGEDETECTION, edgeState);
            dRC.ToggleFeature(Features.ANTIALIASING, antiAliasingState);
            OnDemandRenderingController.Instance?.StartOnDemandRendering( true );

            return snapshot;
        }

        public void Init( float sliderHeight )
        {
            _sliderHeight = sliderHeight;
        }

        public void Show( StepInfo stepInfo )
        {
            // Each old texture is released before it is replaced. The view is toggled only between
            // the two captures and set back to 0 afterwards.
            gameObject.SetActive( true );
            //First render the correct and fully assembled view
            ReleaseSnapshot( _snapshotRight );
            var renderTextureRight = RenderSnapshot();
            _snapshotRight = renderTextureRight;
            imageRight.texture = renderTextureRight;
            imageRight.SizeToParent(0f, false);
            DbixApplication.Instance.Player.ToggleView( 1 );
            //Then render the wrong partly built view
            ReleaseSnapshot( _snapshotWrong );
            var renderTextureWrong = RenderSnapshot();
            _snapshotWrong = renderTextureWrong;
            DbixApplication.Instance.Player.ToggleView( 0 );
            imageWrong.texture = renderTextureWrong;
            imageWrong.SizeToParent(0f, false);
            animator.SetBool( "visible", false );

            // Remove-then-add keeps one subscription across repeated Show calls.
            PanelFadeDoneEvent -= PanelFadeCallback;
            PanelFadeDoneEvent += PanelFadeCallback;

            DbixMessageManager.Instance.SendMessage( this, DbixMessages.MessageType.MSG_FADE_BRICKS, stepInfo ,
                new System.Action(() =>
                {
                    animator.SetBool( "visible", true );
                    DbixApplication.Instance.Player.ShowBricks( false );
                }));
        }

        /// <summary>
        /// Bricks are shown again only if the panel was active. The callback is unsubscribed either
        /// way.
        /// </summary>
        public void Hide() {
            if (gameObject.activeInHierarchy) {
                if ( animator != null && animator.runtimeAnimatorController != null) {
                    animator.SetBool( "visible", false );
                }
                gameObject.SetActive( false );
                DbixApplication.Instance.Player.ShowBricks( true );
            }

            PanelFadeDoneEvent -= PanelFadeCallback;
        }

        public void PanelFadeCallback()
        {
            // Unlocks prev/next only if it is currently locked. It runs when the fade animation
            // ends while the panel is shown.
            if ( InputManager.Instance.LockedZone.HasFlag( InputManager.Zone.PREVNEXT ) )
            {
                InputManager.Instance.UnlockZones( InputManager.Zone.PREVNEXT );
            }
        }

        //Called via animation event
        public void PanelFadeAnimationDone()
        {
            PanelFadeDoneEvent?.Invoke();
        }
    }
}
