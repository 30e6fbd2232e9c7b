/*
 * Runs a full-screen loading overlay: it shows a logo or background, zooms a path image into view,
 * steps a progress animation from the loading entity's progress each frame, and fades out when
 * loading ends. ShowLoadingScreen or ShowPreloadingAnimation open it, and Update reads _entity,
 * _finishedLoading and _preloadingDone to pick animator states. CloseLoadingScreen either hides
 * the overlay at once or raises WaitAfterLoadingEvent and waits for a collider hit or
 * HideKickOffAnimation. Both of those run FinishedLoadingCoroutine. ShowPreloadingAnimation stores
 * its zoom in _pathImageScale, which ShowBackFromLoadingCoroutine reverses.
 */
namespace LEGO.DBIX.UI {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class LoadingScreen : MonoBehaviour {
        public delegate void BackButtonPressedHandler();

        public delegate void WaitAfterLoadingHandler();

        /// <summary>
        /// Duration in seconds of every timed animation here: the path image zoom, the return
        /// animation and both fades.
        /// </summary>
        [SerializeField]
        private float floatLoadImageTime = 0.7f;

        [SerializeField]
        private Image startingBackgroundImage;

        [SerializeField]
        private RawImage loadingBackgroundImage;

        [SerializeField]
        private Image productImage;

        [SerializeField]
        private DBIXImageController briteroCollider;

        /// <summary>
        /// Default vertical anchored position of the progress slider; Awake and each
        /// ShowLoadingScreen call restore LoadingVerticalPos to it.
        /// </summary>
        [SerializeField]
        private float loadingProgressBarLLPos = -625;

        /// <summary>
        /// Slider position used only by the next ShowLoadingScreen call issued from
        /// ShowPreloadingAnimation.
        /// </summary>
        [SerializeField]
        private float loadingProgressBarPos = -673;

        [Space, SerializeField]
        private AnimationCurve loadingAnimationCurve;

        [SerializeField]
        private AnimationCurve colorAnimationCurve;

        [SerializeField]
        private Image loadPathImage;

        [SerializeField]
        private GameObject progressSlider;

        [SerializeField]
        private Animator[] loadingAnimators;

        [SerializeField]
        private Animator loadingProgressAnimator;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private List<Image> emptyBricksImages = new List<Image>();

        [SerializeField]
        private List<Image> filledBricksImages = new List<Image>();

        [SerializeField]
        private CanvasHelper canvasHelper;

        [SerializeField]
        private FranchiseData franchiseData;

        /// <summary>
        /// Fraction of the screen that the visible part of the path image should fill after
        /// zooming; the zoom is then clamped to pathImageMaximumScale.
        /// </summary>
        [SerializeField]
        private float pathImageScreenResScaleFactor = 0.85f;

        [SerializeField]
        private float pathImageMaximumScale = 3f;

        /// <summary>
        /// Animator parameter names are hashed once so that SetTrigger and Play calls avoid string
        /// lookups every frame.
        /// </summary>
        private int kickOutAnimationID = Animator.StringToHash("Kickout");

        private int endKickOutAnimationID = Animator.StringToHash("EndLoadingIdle");

        private int loadingProgress = Animator.StringToHash("LoadingProgress");

        private int resetLoadingProgress = Animator.StringToHash("ResetLoadingProgress");

        private int slideInLoading = Animator.StringToHash("SlideInLoading");

        private bool _runningPreloadAnimation;

        private LEGO.ModelSDK.Entity _entity;

        private Color _loadingBackgroundColor;

        /// <summary>
        /// When true, CloseLoadingScreen(false) keeps the overlay up and waits for the kick-off
        /// exit instead of hiding it immediately.
        /// </summary>
        private bool _canShowKickOffScreenAnimation;

        /// <summary>
        /// Progress recorded at the last step change; Update ignores any reading below it, so the
        /// bar never moves backwards.
        /// </summary>
        private float _lastProgress;

        private int _lastStep;

        private bool _playingStuck;

        private bool _finishedLoading;

        /// <summary>
        /// Gates Update and the end of ShowPreloadingAnimation; set by PreloadingDone or by
        /// ShowLoadingScreen.
        /// </summary>
        private bool _preloadingDone;

        /// <summary>
        /// Zoom applied by ShowPreloadingAnimation, kept so that ShowBackFromLoadingCoroutine can
        /// shrink the image from that size back to 1.
        /// </summary>
        private float _pathImageScale;

        public event WaitAfterLoadingHandler WaitAfterLoadingEvent;

        public event BackButtonPressedHandler BackButtonPressedEvent;

        /// <summary>
        /// Slider position that ShowLoadingScreen applies once and then resets to
        /// LoadingProgressBarLlPos, so an override lasts for a single call.
        /// </summary>
        public float LoadingVerticalPos {
            get;

            set;
        }

        public float LoadingProgressBarLlPos {
            get {
                return loadingProgressBarLLPos;
            }

            set {
                loadingProgressBarLLPos = value;
            }
        }

        public Image StartingBackgroundImage {
            get {
                return startingBackgroundImage;
            }
        }

        public Image ProductImage {
            get {
                return productImage;
            }
        }

        public GameObject ProgressSlider {
            get {
                return progressSlider;
            }
        }

        private void Awake() {
            // Removing every listener before adding the handler ensures BackButtonPressed is the
            // only listener, even if listeners were set up in the scene.
            LoadingVerticalPos = LoadingProgressBarLlPos;
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackButtonPressed);

            if (canvasHelper != null) {
                canvasHelper.ApplySafeArea();
            }
        }

        private void OnDestroy() {
            // The instance is checked with Unity's object truth test, so no unsubscribe is
            // attempted once the application object has been destroyed.
            if (DbixApplication.Instance) {
                DbixApplication.Instance.PathLoadedEvent -= FinishedLoading;
            }
        }

        public float GetLoadImageTime() {
            return floatLoadImageTime;
        }

        /// <summary>
        /// Collider callback that ends the kick-off wait. It unsubscribes first so that it fires
        /// only once per showing, triggers the exit animation on every loading animator and starts
        /// the fade-out. Clearing the flag makes any later CloseLoadingScreen(false) hide the
        /// overlay directly.
        /// </summary>
        private void Collider_TriggerHitEvent() {
            briteroCollider.CollisionEvent -= Collider_TriggerHitEvent;
            for (var i = 0; i < loadingAnimators.Length; i++) {
                loadingAnimators[i].SetTrigger(kickOutAnimationID);
            }

            StartCoroutine(FinishedLoadingCoroutine());
            _canShowKickOffScreenAnimation = false;
        }

        public void HideBackButton() {
            backButton.gameObject.SetActive(false);
        }

        public void BackButtonInteractable(bool interactable = true) {
            backButton.interactable = interactable;
        }

        public void SetLoadingBackgroundImage(Texture2D texture) {
            loadingBackgroundImage.texture = texture;
        }

        public void SetStartingBackgroundTex(Texture2D tex) {
            if (tex != null) {
                // Each call builds a new sprite covering the whole texture with a bottom-left
                // pivot; a null texture leaves the current sprite unchanged.
                StartingBackgroundImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                StartingBackgroundImage.type = Image.Type.Simple;
            }
        }

        public void SetStartingBackgroundColor(Color color) {
            StartingBackgroundImage.color = color;
        }

        public void SetLoadingBricksColors(Color emptyColor, Color fillColor) {
            for (var i = 0; i < emptyBricksImages.Count; i++) {
                emptyBricksImages[i].color = emptyColor;
            }

            for (var i = 0; i < filledBricksImages.Count; i++) {
                filledBricksImages[i].color = fillColor;
            }
        }

        /// <summary>
        /// Moves the path sprite from startPosition to the screen centre while zooming it and
        /// fading in the loading background, then waits until PreloadingDone is called.
        /// ShowLoadingScreen is reused to reset state, and afterwards the collider subscription is
        /// removed and the kick-off flag is cleared, so this path never waits on a collider hit.
        /// </summary>
        public IEnumerator ShowPreloadingAnimation(Sprite pathSprite, Vector2 imageSize, Vector2 startPosition) {
            _runningPreloadAnimation = true;
            LoadingVerticalPos = loadingProgressBarPos;
            ShowLoadingScreen(null, false, false, false);
            _canShowKickOffScreenAnimation = false;
            briteroCollider.CollisionEvent -= Collider_TriggerHitEvent;
            loadPathImage.gameObject.SetActive(true);
            ProgressSlider.gameObject.SetActive(true);
            // Forces a layout pass so that the canvas values read below reflect the newly
            // activated objects.
            Canvas.ForceUpdateCanvases();
            ProductImage.gameObject.SetActive(false);

            var startColor = new Color(1, 1, 1, 0);
            var targetColor = new Color(1, 1, 1, 1);
            StartingBackgroundImage.gameObject.SetActive(false);
            loadingBackgroundImage.gameObject.SetActive(true);
            loadingBackgroundImage.color = startColor;
            // Resets the parent container to the anchor origin so that the world-space position
            // lerp below starts from a known layout.
            loadPathImage.transform.parent.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            loadPathImage.sprite = pathSprite;
            var loadPathImageRect = loadPathImage.GetComponent<RectTransform>();
            loadPathImageRect.transform.localScale = Vector3.one;

            loadPathImageRect.pivot = new Vector2(0.5f, 0.5f);
            Vector2 targetPivot;
            // Item1 holds the first and last opaque texture columns, Item2 the first and last
            // opaque rows rescaled to the rect height; targetPivot is the centre of the opaque
            // area.
            var verticalPixelRange = GetRealImageRect(loadPathImage.sprite.texture, imageSize.y, out targetPivot);
            loadPathImageRect.sizeDelta = new Vector2(Mathf.Abs(imageSize.x), Mathf.Abs(imageSize.y));
            loadPathImage.preserveAspect = true;

            var loadImageStartPosition = startPosition;
            var loadImageTargetPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

            // The zoom makes the opaque area fill pathImageScreenResScaleFactor of the screen on
            // its tighter axis. For example, with a 1000 px tall screen, factor 0.85, a 200-unit
            // opaque height and canvas scale 1, the vertical scale is 4.25. A horizontal value of
            // 2.04 is smaller, so that is used, and it is then clamped to the range from 1 to
            // pathImageMaximumScale.
            var verticalScale = Screen.height * pathImageScreenResScaleFactor /
                                ((verticalPixelRange.Item2.y - verticalPixelRange.Item2.x) * loadPathImage.canvas.scaleFactor);
            var horizontalScale = Screen.width * pathImageScreenResScaleFactor /
                                  ((verticalPixelRange.Item1.y - verticalPixelRange.Item1.x) * loadPathImage.canvas.scaleFactor);
            _pathImageScale = Mathf.Clamp(verticalScale > horizontalScale ? horizontalScale : verticalScale, 1f, pathImageMaximumScale);

            // Cleared after ShowLoadingScreen has set it, so Update and the wait loop below stay
            // blocked until PreloadingDone is called.
            _preloadingDone = false;
            for (var i = 0; i < loadingAnimators.Length; i++) {
                loadingAnimators[i].SetTrigger(slideInLoading);
            }

            var timer = 0f;
            // Position, background alpha, scale and pivot all advance on the same timer /
            // floatLoadImageTime fraction. The pivot moves toward targetPivot so that the opaque
            // part, rather than the whole rect, lands centred.
            while (timer < floatLoadImageTime || loadPathImageRect.transform.localScale.x < _pathImageScale) {
                timer += Time.deltaTime;
                loadPathImageRect.position = Vector2.Lerp(loadImageStartPosition, loadImageTargetPosition, loadingAnimationCurve.Evaluate(timer / floatLoadImageTime));
                loadingBackgroundImage.color = Color.Lerp(startColor, targetColor, colorAnimationCurve.Evaluate(timer / floatLoadImageTime));
                loadPathImageRect.transform.localScale =
                    Vector3.Lerp(Vector3.one, Vector3.one * _pathImageScale, timer / floatLoadImageTime);
                loadPathImageRect.pivot = Vector2.Lerp(new Vector2(0.5f, 0.5f), targetPivot, timer / floatLoadImageTime);
                yield return null;
            }

            // Holds the coroutine open after the animation until PreloadingDone or a new
            // ShowLoadingScreen sets the flag.
            while (!_preloadingDone) {
                yield return null;
            }

            _runningPreloadAnimation = false;
        }

        /// <summary>
        /// Finds the bounding box of pixels with non-zero alpha. GetPixels32 returns rows from
        /// bottom to top, so "top" is the lowest opaque row index and "bottom" the highest. An
        /// unreadable texture yields its full size and a centred pivot. A fully transparent one
        /// leaves every bound at 0, which gives a pivot of (0,0).
        /// </summary>
        private Tuple<Vector2, Vector2> GetRealImageRect(Texture2D texture, float rectVerticalSize, out Vector2 pivot) {
            if (!texture.isReadable) {
                pivot = new Vector2(0.5f, 0.5f);
                return new Tuple<Vector2, Vector2>(new Vector2(0, texture.width), new Vector2(0, texture.height));
            }

            var pixels = texture.GetPixels32();
            var top = 0;
            var bottom = 0;
            for (var index = 0; index < pixels.Length; index++) {
                if (pixels[index].a > 0) {
                    top = index / texture.width;
                    break;
                }
            }

            for (var index = pixels.Length - 1; index >= 0; index--) {
                if (pixels[index].a > 0) {
                    bottom = index / texture.width;
                    break;
                }
            }

            var horizontalBeginning = 0;
            // Scans column by column from the left. Setting w to the width also exits the outer
            // loop once the first opaque column is found.
            for (var w = 0; w < texture.width; w++) {
                for (var h = 0; h < texture.height; h++) {
                    if (pixels[w + h * texture.width].a > 0) {
                        horizontalBeginning = w;
                        w = texture.width;
                        break;
                    }
                }
            }

            var horizontalEnd = 0;
            // Mirror of the scan above from the right edge; setting w to -1 ends the outer loop.
            for (var w = texture.width - 1; w >= 0; w--) {
                for (var h = 0; h < texture.height; h++) {
                    if (pixels[w + h * texture.width].a > 0) {
                        horizontalEnd = w;
                        w = -1;
                        break;
                    }
                }
            }

            // For example, with a 100x200 texture, opaque columns 20 to 80 and rows 40 to 120, the
            // centres are 50 and 80, which gives a pivot of (0.5, 0.4).
            var horizontalCenter = (horizontalEnd - horizontalBeginning) * 0.5f + horizontalBeginning;
            var verticalCenter = (bottom - top) * 0.5f + top;
            pivot = new Vector2(horizontalCenter / texture.width, verticalCenter / texture.height);

            // Only the row bounds are converted from texture pixels to rect units; the column
            // bounds stay in texture pixels.
            top = (int)LEGO.ModelSDK.Utils.Remap(top, 0, texture.height, 0, rectVerticalSize);
            bottom = (int)LEGO.ModelSDK.Utils.Remap(bottom, 0, texture.height, 0, rectVerticalSize);
            return new Tuple<Vector2, Vector2>(new Vector2(horizontalBeginning, horizontalEnd), new Vector2(top, bottom));
        }

        public void PreloadingDone() {
            _preloadingDone = true;
        }

        /// <summary>
        /// Reverses the preload zoom: it fades the loading background from opaque to clear, shrinks
        /// the image from _pathImageScale to 1 and returns the pivot to the centre, moving the
        /// image to targetPosition when asked. Input stays locked until the end. StopAllCoroutines
        /// halts any preload or fade-out coroutine running on this component first.
        /// </summary>
        public IEnumerator ShowBackFromLoadingCoroutine(Vector2 targetPosition, bool moveLoadingImage, Action action) {
            InputManager.Instance.LockZones(InputManager.Zone.ALL);
            StopAllCoroutines();
            loadPathImage.gameObject.SetActive(true);
            StartingBackgroundImage.gameObject.SetActive(false);
            var loadPathImageRect = loadPathImage.GetComponent<RectTransform>();

            var startColor = new Color(loadingBackgroundImage.color.r, loadingBackgroundImage.color.g, loadingBackgroundImage.color.b, 1);
            var targetColor = new Color(loadingBackgroundImage.color.r, loadingBackgroundImage.color.g, loadingBackgroundImage.color.b, 0);
            loadingBackgroundImage.color = startColor;

            ProgressSlider.gameObject.SetActive(false);
            // Without movement the image is hidden and the action runs at once; with movement the
            // action runs only after the animation finishes.
            if (!moveLoadingImage) {
                loadPathImage.gameObject.SetActive(false);
                action?.Invoke();
            }

            // Waits one frame before capturing the image's start position and pivot.
            yield return null;

            loadPathImageRect.transform.localScale = Vector3.one;
            var startPosition = loadPathImageRect.position;
            var currentPivot = loadPathImageRect.pivot;

            var timer = 0f;
            while (timer < floatLoadImageTime) {
                timer += Time.deltaTime;

                if (moveLoadingImage) {
                    loadPathImageRect.position = Vector2.Lerp(startPosition, targetPosition, loadingAnimationCurve.Evaluate(timer / floatLoadImageTime));
                }

                loadingBackgroundImage.color = Color.Lerp(startColor, targetColor, colorAnimationCurve.Evaluate(timer / floatLoadImageTime));
                loadPathImageRect.transform.localScale = Vector3.Lerp(Vector3.one * _pathImageScale, Vector3.one, timer / floatLoadImageTime);
                loadPathImageRect.pivot = Vector2.Lerp(currentPivot, new Vector2(0.5f, 0.5f), timer / floatLoadImageTime);
                yield return null;
            }

            if (moveLoadingImage) {
                action?.Invoke();
            }

            // Non-forced close, so when the kick-off flag is still set this raises
            // WaitAfterLoadingEvent instead of hiding the overlay.
            CloseLoadingScreen(false);
            InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
        }

        public void ShowLogoScreen() {
            gameObject.SetActive(true);
            StartingBackgroundImage.gameObject.SetActive(true);
            ProductImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Resets all progress-tracking state and reopens the overlay. Subscriptions to the
        /// collider and PathLoadedEvent are removed before being added, so repeated calls never
        /// stack handlers. _lastStep is reset to 0, so the first Update always takes the
        /// step-advance branch.
        /// </summary>
        public void ShowLoadingScreen(LEGO.ModelSDK.Entity entity, bool showAppLogo, bool showBackButton = false, bool resetAnimation = true) {
            _preloadingDone = true;
            backButton.gameObject.SetActive(showBackButton);
            backButton.interactable = true;
            gameObject.SetActive(true);

            _runningPreloadAnimation = false;
            loadingProgressAnimator.gameObject.SetActive(true);
            StartingBackgroundImage.gameObject.SetActive(showAppLogo);
            ProductImage.gameObject.SetActive(showAppLogo);
            if (resetAnimation) {
                loadingProgressAnimator.SetTrigger(resetLoadingProgress);
            }

            SetLoadingEntity(entity);

            _canShowKickOffScreenAnimation = true;
            briteroCollider.CollisionEvent -= Collider_TriggerHitEvent;
            briteroCollider.CollisionEvent += Collider_TriggerHitEvent;

            _lastProgress = 0f;
            _playingStuck = false;
            _lastStep = 0;

            DbixApplication.Instance.PathLoadedEvent -= FinishedLoading;
            DbixApplication.Instance.PathLoadedEvent += FinishedLoading;
            _finishedLoading = false;

            var anchoredPosition = ProgressSlider.GetComponent<RectTransform>().anchoredPosition;
            // Applies the one-shot vertical position, then restores the default for later calls.
            ProgressSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, LoadingVerticalPos);
            ProgressSlider.SetActive(true);
            LoadingVerticalPos = LoadingProgressBarLlPos;
        }

        public void ShowSimpleLoadingScreen(LEGO.ModelSDK.Entity entity, bool showAppLogo, bool showBackButton = false, bool resetAnimation = true) {
            loadingBackgroundImage.color = franchiseData.GetLoadingBackgroundColor();
            loadingBackgroundImage.gameObject.SetActive(true);
            ShowLoadingScreen(entity, showAppLogo, showBackButton, resetAnimation);
            // Hidden after ShowLoadingScreen, because that call reactivates the slider.
            ProgressSlider.gameObject.SetActive(false);
        }

        public void HideKickOffAnimation() {
            // Starting a coroutine on an inactive object fails in Unity, so the call does nothing
            // while the overlay is hidden.
            if (isActiveAndEnabled == false) return;
            for (var i = 0; i < loadingAnimators.Length; i++) {
                loadingAnimators[i].SetTrigger(endKickOutAnimationID);
            }

            StartCoroutine(FinishedLoadingCoroutine());
        }

        /// <summary>
        /// A forced close, or one made when no kick-off is pending, hides every part at once.
        /// Otherwise the overlay stays up, WaitAfterLoadingEvent is raised and progress is marked
        /// complete. Either way the logo background alpha is restored to 1.
        /// </summary>
        public void CloseLoadingScreen(bool force = false) {
            _entity = null;
            backButton.gameObject.SetActive(false);
            if (!force && _canShowKickOffScreenAnimation) {
                WaitAfterLoadingEvent?.Invoke();
                _finishedLoading = true;
            } else {
                gameObject.SetActive(false);
                loadingProgressAnimator.gameObject.SetActive(false);
                ProgressSlider.gameObject.SetActive(false);
                loadPathImage.gameObject.SetActive(false);
                loadingBackgroundImage.gameObject.SetActive(false);
            }

            StartingBackgroundImage.color = new Color(StartingBackgroundImage.color.r, StartingBackgroundImage.color.g, StartingBackgroundImage.color.b, 1);
        }

        /// <summary>
        /// PathLoadedEvent handler: marks loading complete so that Update drives the bar to full,
        /// and removes the back button.
        /// </summary>
        private void FinishedLoading() {
            _finishedLoading = true;
            backButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Fades the logo background to transparent over floatLoadImageTime with input locked, then
        /// hides every part and restores the background's original alpha for the next showing.
        /// </summary>
        private IEnumerator FinishedLoadingCoroutine() {
            HideBackButton();
            InputManager.Instance.LockZones(InputManager.Zone.ALL);
            var timer = 0f;

            var startColor = new Color(StartingBackgroundImage.color.r, StartingBackgroundImage.color.g, StartingBackgroundImage.color.b, 1);
            var targetColor = new Color(StartingBackgroundImage.color.r, StartingBackgroundImage.color.g, StartingBackgroundImage.color.b, 0);
            while (timer < floatLoadImageTime) {
                timer += Time.deltaTime;
                StartingBackgroundImage.color = Color.Lerp(startColor, targetColor, colorAnimationCurve.Evaluate(timer / floatLoadImageTime));
                yield return null;
            }

            ProgressSlider.SetActive(false);
            loadPathImage.gameObject.SetActive(false);
            loadingBackgroundImage.gameObject.SetActive(false);
            gameObject.SetActive(false);
            StartingBackgroundImage.color = startColor;
            loadingProgressAnimator.gameObject.SetActive(false);
            InputManager.Instance.UnlockZones(InputManager.Zone.ALL);
        }

        public void SetLoadingEntity(LEGO.ModelSDK.Entity entity) {
            _entity = entity;
        }

        private void Update() {
            // No stepping while the progress animator is missing or hidden, or while a preload is
            // waiting for PreloadingDone.
            if (loadingProgressAnimator == null || loadingProgressAnimator.gameObject.activeInHierarchy == false || _runningPreloadAnimation || !_preloadingDone) return;
            var curentProgress = _finishedLoading ? 1 : _entity?.Progress() ?? 0;
            // Progress is mapped to steps from 1 to 10 and truncated; for example, a remapped
            // value of 4.15 becomes step 4.
            var currentStep = Mathf.Clamp((int)LEGO.ModelSDK.Utils.Remap(curentProgress, 0f, 1f, 1f, 10f), 1, 10);
            if (curentProgress < _lastProgress) return;
            // Clears a reset trigger still pending from ShowLoadingScreen so that it does not fire
            // after progress has started.
            if (loadingProgressAnimator.GetBool(resetLoadingProgress)) {
                loadingProgressAnimator.ResetTrigger(resetLoadingProgress);
            }

            //IF we've moved to the next stage of loading then transition to it
            if (currentStep > _lastStep) {
                // Jumps the progress state to the normalized time equal to the current progress,
                // so the animation matches the loaded fraction.
                loadingProgressAnimator.Play(loadingProgress, 0, curentProgress);
                _lastProgress = curentProgress;
                _playingStuck = false;
            }
            //IF we've not reached the next stage of loading then stay still
            else if (!_playingStuck && currentStep != 10) {
                // Fires a step-specific idle trigger once per stalled step; the final step has no
                // stuck state.
                loadingProgressAnimator.SetTrigger("LoadingStuck" + currentStep);
                _playingStuck = true;
            }

            _lastStep = currentStep;
        }

        /// <summary>
        /// Notifies listeners, stops the running downloads, force-hides the overlay and leaves for
        /// the parent application.
        /// </summary>
        private void BackButtonPressed() {
            BackButtonPressedEvent?.Invoke();
            LEGO.ModelSDK.RequestOperator.Instance.StopDownloads();
            CloseLoadingScreen(true);
            DbixApplication.Instance.ExitToParentApp();
        }
    }
}
