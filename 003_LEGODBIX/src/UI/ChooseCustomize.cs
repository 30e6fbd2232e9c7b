/*
 * Offers a choice between two views of the current step. Show renders view 0 and view 1 from the
 * step camera into render textures and puts them into two images and a button preview. The swap
 * button toggles the player's view and exchanges the images. While open, the swap panel hides the
 * bricks and step buttons and locks the main input zone until it is closed. While the EOP manager
 * is fullscreen, EOP events turn interaction off, and the snapshots this component owns are freed
 * on each Show and on destroy.
 */
using LEGO.DBIX.UI.EOP;
using UnityEngine;
using UnityEngine.UI;
using LEGO.DBIX.UI;

using LEGO.ModelSDK;

namespace LEGO.DBIX.UI
{
    public class ChooseCustomize : MonoBehaviour
    {
        [SerializeField] private RawImage image1;
        [SerializeField] private RawImage image2;
        [SerializeField] private RawImage imageButton;
        [SerializeField] private StepPanelUI stepsUI;
        [SerializeField] private GameObject swapPanel;
        [SerializeField] private GameObject buttonPanel;
        [SerializeField] private Button showSwapButton;
        [SerializeField] private Button doSwapButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button smallDoSwapButton;

        private bool _showSwap;
        /// <summary>
        /// Makes Hide reset the view only after a Show.
        /// </summary>
        private bool _active = false;
        /// <summary>
        /// Pixels cut from the screen height in each snapshot. Init sets this before Show.
        /// </summary>
        private float _sliderHeight = 0;
        private RenderTexture _currentSnapshot;
        private RenderTexture _nextSnapshot;

        /// <summary>
        /// Release frees the GPU memory and Destroy removes the texture object. The fields are
        /// nulled, so a second call does nothing.
        /// </summary>
        private void ReleaseSnapshots()
        {
            if (_currentSnapshot != null)
            {
                _currentSnapshot.Release();
                Destroy(_currentSnapshot);
                _currentSnapshot = null;
            }
            if (_nextSnapshot != null)
            {
                _nextSnapshot.Release();
                Destroy(_nextSnapshot);
                _nextSnapshot = null;
            }
        }

        /// <summary>
        /// Renders the step camera's current view into a new texture the width of the screen and
        /// shorter by the slider height. The caller owns and must free the result.
        /// </summary>
        private RenderTexture RenderSnapshot()
        {
            // This call with false, paired with the call with true at the end, brackets the
            // capture.
            OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
            RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height - (int)_sliderHeight, 0, RenderTextureFormat.ARGB32);
            renderTexture.Create();
            var cam = DbixApplication.Instance.StepCamera.RenderingCamera;


            // The three feature states are saved so the camera gets its earlier settings back
            // after the capture, which forces edges on and silhouettes and highlights off.
            var showEdgeDisplayValue = cam.HasFeature(Features.EdgeDisplay);
            var showAnimationBrickSilhouetteValue = cam.HasFeature(Features.AnimationBrickSilhouette);
            var showHighlightOverlayTestValue = cam.HasFeature(Features.HighlightOverlay);

            cam.ToggleFeature(Features.EdgeDisplay, true);
            cam.ToggleFeature(Features.AnimationBrickSilhouette, false);
            cam.ToggleFeature(Features.HighlightOverlay, false);

            // For example, screen height 2000 and slider 400 give a ratio of 0.8, so the rect
            // starts at y 0.2 with height 0.8.
            var heightRatio = (Screen.height - _sliderHeight) / Screen.height;
            RenderingManager.RenderSnapshot(cam, renderTexture, new Rect(0, (1-heightRatio), 1, heightRatio), 0, 0, false);

            cam.ToggleFeature(Features.EdgeDisplay, showEdgeDisplayValue);
            cam.ToggleFeature(Features.AnimationBrickSilhouette, showAnimationBrickSilhouetteValue);
            cam.ToggleFeature(Features.HighlightOverlay, showHighlightOverlayTestValue);

            OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
            return renderTexture;
        }

        /// <summary>
        /// Must be called before Show, because the snapshot size uses the slider height.
        /// </summary>
        public void Init(float sliderHeight)
        {
            _sliderHeight = sliderHeight;
        }

        public void Show(StepInfo stepInfo)
        {
            _active = true;
            gameObject.SetActive(true);
            buttonPanel.SetActive(true);
            swapPanel.SetActive(true);
            // Old snapshots are freed before new ones are made, so repeated calls to Show don't
            // pile up textures.
            ReleaseSnapshots();
            RenderTexture currentSnapshot = RenderSnapshot();
            _currentSnapshot = currentSnapshot;
            image1.texture = currentSnapshot;
            image1.SizeToParent(0f,false);
            image1.UpdateOutlinePixelSizeInShader();
            // Switches to view 1 only long enough to capture it, then returns to view 0. image1
            // therefore holds view 0 and image2 holds view 1.
            DbixApplication.Instance.Player.ToggleView(1);
            RenderTexture nextSnapshot = RenderSnapshot();
            _nextSnapshot = nextSnapshot;
            DbixApplication.Instance.Player.ToggleView(0);
            image2.texture = nextSnapshot;
            image2.SizeToParent(0f, false);
            image2.UpdateOutlinePixelSizeInShader();
            // The button preview uses the same texture as image2, which is the view not currently
            // shown.
            imageButton.texture = nextSnapshot;
            imageButton.SizeToParent(0f, true);
            imageButton.UpdateOutlinePixelSizeInShader();

            // Listeners are cleared before each one is added, so repeated calls to Show don't
            // stack handlers.
            showSwapButton.onClick.RemoveAllListeners();
            showSwapButton.onClick.AddListener(OnSwapButtonClick);
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(OnCloseButtonClick);
            doSwapButton.onClick.RemoveAllListeners();
            doSwapButton.onClick.AddListener(OnDoSwapButtonClick);
            smallDoSwapButton.onClick.RemoveAllListeners();
            smallDoSwapButton.onClick.AddListener(OnDoSwapButtonClick);

            // Starts in the compact state, with the button panel visible, the swap panel hidden
            // and main input unlocked.
            SetShowSwap(false);
            SetInteractable(true);
        }

        private void OnDoSwapButtonClick()
        {
            // The textures are swapped rather than rendered again, and the button keeps showing
            // the view not on screen.
            var tempTex = image1.texture;
            image1.texture = image2.texture;
            image2.texture = tempTex;
            imageButton.texture = image2.texture;

            // Toggles between the two views: (0+1)%2 gives 1 and (1+1)%2 gives 0.
            DbixApplication.Instance.Player.ToggleView((DbixApplication.Instance.Player.GetCurrentView() + 1) % 2);
        }

        private void OnCloseButtonClick()
        {
            SetShowSwap(false);
        }

        private void OnSwapButtonClick()
        {
            SetShowSwap(true);
        }

        public void Hide()
        {
            // Does nothing unless Show ran. Otherwise it restores view 0 and brick visibility.
            if (_active)
            {
                SetShowSwap(false);
                gameObject.SetActive(false);
                DbixApplication.Instance.Player.ToggleView(0);
                DbixApplication.Instance.Player.ShowBricks(true);
                _active = false;
            }
        }

        public void SetShowSwap(bool show)
        {
            _showSwap = show;
            if (_showSwap)
            {
                buttonPanel.SetActive(false);
                swapPanel.SetActive(true);
                DbixApplication.Instance.Player.ShowBricks(false);
                stepsUI.ShowButtons(false);
                // Hides the step panel at once while the swap panel is open; the close branch
                // unhides it.
                DbixApplication.Instance.DbixUI.StepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_HIDE_INSTANT);
                InputManager.Instance.LockZones(InputManager.Zone.MAIN);
            }
            else
            {
                stepsUI.ShowButtons(true);
                buttonPanel.SetActive(true);
                swapPanel.SetActive(false);
                DbixApplication.Instance.Player.ShowBricks(true);
                DbixApplication.Instance.DbixUI.StepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_UNHIDE_INSTANT);
                // Unlocks only when MAIN is locked at the moment, so the close path can run from
                // Show and Hide without an unmatched unlock.
                if (InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.MAIN))
                {
                    InputManager.Instance.UnlockZones(InputManager.Zone.MAIN);
                }
            }
        }

        private void RegisterEvents()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent += EOPFullscreenCallback;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += EOPSmallCallback;
        }

        private void UnregisterEvents()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent -= EOPFullscreenCallback;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= EOPSmallCallback;
        }

        /// <summary>
        /// Events are hooked only while the object is enabled, so deactivating it in Hide also
        /// stops the EOP callbacks.
        /// </summary>
        private void OnEnable()
        {
            RegisterEvents();
        }

        private void OnDisable()
        {
            UnregisterEvents();
        }

        private void OnDestroy()
        {
            // Frees the snapshot textures this component owns and detaches the button handlers.
            UnregisterEvents();
            RemoveAllListeners();
            ReleaseSnapshots();
        }

        private void EOPSmallCallback()
        {
            SetInteractable(true);
        }

        private void EOPFullscreenCallback()
        {
            SetInteractable(false);
        }

        public void SetInteractable(bool interactable)
        {
            showSwapButton.interactable = interactable;
            closeButton.interactable = interactable;
            doSwapButton.interactable = interactable;
            smallDoSwapButton.interactable = interactable;
            // A CanvasGroup must be on this object; turning off blocksRaycasts lets clicks pass
            // through while interaction is off.
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.interactable = interactable;
            canvasGroup.blocksRaycasts = interactable;
        }

        public void RemoveAllListeners()
        {
            showSwapButton.onClick.RemoveAllListeners();
            closeButton.onClick.RemoveAllListeners();
            doSwapButton.onClick.RemoveAllListeners();
            smallDoSwapButton.onClick.RemoveAllListeners();
        }
    }
}
