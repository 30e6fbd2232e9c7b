/*
 * Drives one path tile in the path list: the cached cover image, a stepped progress bar,
 * completion animations and an optional video button. It also lets the user clear the path's
 * progress by tapping the checkmark and dragging it onto a trashcan. Init stores the path and its
 * PathProgress, which Completed, OnEnable, the tap handler and the reset methods read. Tapping the
 * checkmark runs ShowTrashcan, which subscribes to touch and drag events; a touch elsewhere runs
 * ClickDetected to close it, and a drop on the trashcan resets progress. A checkmark setting saved
 * in PlayerPrefs decides whether the checkmark shake hint still plays.
 */
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using System;
using UnityEngine;
using UnityEngine.UI;
using static HapticFeedback;
using static LEGO.DBIX.UI.TrashcanController;
namespace LEGO.DBIX.UI
{
    public class PathElement : BaseElement
    {
        public event CloseProgressAnimationEndHandler CloseProgressAnimationEndEvent;
        /// <summary>
        /// Raised only by the parameterless ResetProgress, not by ResetProgress(bool, bool) or
        /// ResetPathProgressQuiet; OnDestroy drops its subscribers.
        /// </summary>
        public event ResetProgressHandler ResetProgressEvent;

        [Space]
        [Header("Specific")]
        [SerializeField] protected ProgressBar progressSlider;
        [SerializeField] protected Image sliderBackgroundImage;
        [SerializeField] protected Button checkMarkButton;
        [SerializeField] protected TrashcanController trashcan;
        [SerializeField] protected Button playVideoButton;
        [SerializeField] protected RectTransform notCompletedImageAroundShadow;
        [SerializeField] protected GameObject notCompletedImageShadow;
        [SerializeField] protected GameObject completedImageShadow;
        [SerializeField] protected GameObject completedModularShadow;

        protected readonly int ANIM_SHOW_RESET_PROGRESS = Animator.StringToHash("ShowResetProgress");
        protected readonly int ANIM_CLOSE_RESET_PROGRESS = Animator.StringToHash("CloseResetProgress");
        protected readonly int ANIM_RESET_PROGRESS = Animator.StringToHash("ResetProgress");
        protected readonly int ANIM_CHECKMARK_SHAKE = Animator.StringToHash("CheckmarkShake");
        protected readonly int ANIM_CHECKMARK_IDLE = Animator.StringToHash("CheckmarkIdle");

        protected PathProgress _pathProgress;
        /// <summary>
        /// True between the drag controller's click-down and click-up events; while it and
        /// ShowingTrashcan are both set, ClickDetected ignores touches so a drag toward the
        /// trashcan doesn't close it.
        /// </summary>
        protected bool _checkMarkDragStarted = false;
        /// <summary>
        /// Saved under its featurePath when ShowTrashcan runs; the shake hint plays only while no
        /// setting is saved or its feature is off, so it stops once the user has opened the
        /// trashcan.
        /// </summary>
        protected CheckmarkSetting _checkmarkSetting;
        protected NetPromoterScore _netPromoterScore;

        /// <summary>
        /// Seconds between the just-completed trigger and the completion sound in
        /// DoCompletedWithConfetti.
        /// </summary>
        protected float _waitBeforeCompletionSound = 0.4f;
        /// <summary>
        /// Seconds that modular SKUs wait before DoCompletedWithConfetti runs at all.
        /// </summary>
        protected float _waitBeforeCompletionModularPath = 0.4f;

        protected System.Action _fadeCompleteAction;
        public int Completion => _netPromoterScore.Completion;

        /// <summary>
        /// When false, UpdateProgress leaves the bar untouched.
        /// </summary>
        public bool HasProgressBar { get; set; } = true;

        public GameObject CheckMarkObject { get { return checkMark; } }

        public CheckMarkDragController CheckMarkController { get; protected set; }

        public Model.Submodel.Path SubmodelPath { get; protected set; }


        /// <summary>
        /// Set by ResetProgress when the element sits under a PathElementGroupModular in a modular
        /// SKU; while set, animated modular resets also expand the groups around this index.
        /// Nothing in this class clears it.
        /// </summary>
        protected bool _isResetProgress = false;

        /// <summary>
        /// Reads the PathProgress stored by Init.
        /// </summary>
        public override bool Completed
        {
            get { return _pathProgress.completed; }
        }

        public bool ShowingTrashcan { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            // Registers ShowTrashcan on the checkmark button so a tap opens the trashcan.
            EnableCheckmarkButton(true);
            ShowingTrashcan = false;

            CheckMarkController = GetComponent<CheckMarkDragController>();
            // A drop on the trashcan resets this path's progress.
            trashcan.ItemDroppedEvent += new TrashcanController.ItemDroppedHandler(ResetProgress);

            _checkmarkSetting = new CheckmarkSetting();
        }

        protected void OnEnable()
        {
            // The drag controller starts disabled; ShowTrashcan puts it into drag mode when the
            // trashcan opens.
            CheckMarkController.enabled = false;
            // Only paths whose completion animation already played get the complete state replayed
            // here; a first completion goes through CheckTriggerConfetti instead.
            if (_pathProgress.completed && _pathProgress.playedCompletedAnimation)
            {
                if (_animator != null)
                {
                    _animator.SetTrigger(ANIM_COMPLETE);
                    CheckmarkSetting setting = PlayerPrefsSerializer.Load<CheckmarkSetting>(_checkmarkSetting.featurePath);
                    // True when no setting is saved or its feature is off, that is, until
                    // ShowTrashcan has saved it as on.
                    if ((setting != null && !setting.IsFeatureOn()) || setting == null)
                    {
                        _animator.SetTrigger(ANIM_CHECKMARK_SHAKE);
                    }
                }
            }
        }

        /// <summary>
        /// Half alpha on the main image plus a non-interactable button marks the tile as
        /// unavailable without hiding it.
        /// </summary>
        public void ToggleActive(bool on)
        {
            button.interactable = on;
            var color = mainImage.color;
            color.a = on ? 1f : 0.5f;
            mainImage.color = color;
        }

        /// <summary>
        /// Turning it on loads the cover from the disk cache and sets it as the sprite. Turning it
        /// off releases the cover texture.
        /// </summary>
        public virtual void ToggleImage(bool on)
        {
            if (on)
            {
                //Search Cached Texture and Load it.
                string path = TextureDiskCache.Instance.BuildTexturePath(SubmodelPath.CoverURL.ToValidFileName());
                // The cache key is built from the cover URL turned into a file name.
                byte[] texture2DByteArray = TextureDiskCache.Instance.LoadTexture(path);

                Texture2D texture2D;
                // A cache miss falls back to the shared "image_load_error" resource, which is not
                // stored in CoverAsset, so toggling off later does not unload it.
                if (texture2DByteArray == null)
                {
                    texture2D = AssetCache.GetAddResource<Texture2D>("image_load_error");
                }
                else
                {
                    // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                    // decoded image before it is compressed and applied.
                    texture2D = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
                    texture2D.LoadImage(texture2DByteArray);
                    texture2D.Compress(true);
                    //has no mip maps
                    texture2D.Apply();

                    // Stored on the cover asset so that ToggleImage(false) can find and unload it.
                    SubmodelPath.CoverAsset.Texture = texture2D;
                }

                Sprite newSprite = CreateSpriteFromTexture(texture2D);
                SetSprite(newSprite);
            }
            else
            {
                // There is nothing to release when the path has no cover asset or its texture is
                // already gone.
                if (SubmodelPath.CoverAsset == null)
                    return;

                if (SubmodelPath.CoverAsset.Texture != null)
                    SubmodelPath.CoverAsset.UnloadResources();
            }
        }

        public bool HasVideoOption()
        {
            if (SubmodelPath.PathVideoData.HasVideoData())
            {
                return true;
            }

            return false;
        }

        public void EnableVideoPlayButton()
        {
            playVideoButton.gameObject.SetActive(true);
        }

        public void DisableVideoPlayButton()
        {
            playVideoButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// completedModularShadow is optional and null-checked, while completedImageShadow is
        /// required.
        /// </summary>
        public void DisableModularCompletedShadows()
        {
            if(completedModularShadow != null)
            {
                completedModularShadow.SetActive(false);
            }
            completedImageShadow.SetActive(false);
        }

        public void EnableModularCompletedShadows()
        {
            if (completedModularShadow != null)
            {
                completedModularShadow.SetActive(true);
            }
            completedImageShadow.SetActive(true);
        }

        public void SetBagMappingText(string bagText)
        {
            bagMapping.text = bagText;
            bagMappingShadow.text = bagText;
        }

        public void Init(Model.Submodel.Path path, PathProgress pathProgress, Action<Model.Submodel.Path, PathProgress, int, Sprite, Vector2, Vector2> buttonAction, GameObject particleCamera, Action<Model.Submodel.Path.VideoPlayerDataInfo> playVideoButtonAction)
        {
            // Modular SKUs hide the plain shadow and shift the surrounding and completed shadows.
            // Other SKUs instead hide the modular completed shadow's image, so that field needs to
            // be assigned for them.
            if (DbixApplication.Instance.IsModularSku())
            {
                notCompletedImageAroundShadow.offsetMin = new Vector2(2, 40);
                notCompletedImageShadow.SetActive(false);
                completedImageShadow.GetComponent<RectTransform>().offsetMax = new Vector2(completedImageShadow.GetComponent<RectTransform>().offsetMax.x, -4);
                completedImageShadow.GetComponent<RectTransform>().offsetMin = new Vector2(completedImageShadow.GetComponent<RectTransform>().offsetMin.x, -7);
            }
            else
            {
                completedModularShadow.GetComponent<Image>().enabled = false;
            }

            
            SetColors(franchiseData.GetPathCompleteColor(), franchiseData.GetProgressBarColor());
            // SubmodelPath and _pathProgress have to be set before ToggleImage and UpdateProgress
            // below, which read them.
            SubmodelPath = path;

            _pathProgress = pathProgress;

            ToggleImage(true);
            // Clearing listeners first keeps a repeated Init from stacking tap handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // The handler gets the path, its progress, the list index, the current sprite, the
                // image rect size and its world position.
                buttonAction(SubmodelPath, _pathProgress, indexInList, mainImage.sprite, mainImageRectTransform.rect.size, mainImageRectTransform.position);
                // Each tap records this path as the last entered one and saves SKU progress.
                DbixApplication.Instance.BiProgressTracker.LastEnteredPath(path.PathName);
                DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();
                HapticFeedback.VibrateWeak();
            });

            // Without video data or an action, the video button keeps whatever active state it
            // already has.
            if (SubmodelPath.PathVideoData.HasVideoData() && playVideoButtonAction != null)
            {
                playVideoButton.gameObject.SetActive(true);
                playVideoButton.onClick.RemoveAllListeners();
                playVideoButton.onClick.AddListener(()=>
                {
                    playVideoButtonAction(SubmodelPath.PathVideoData);
                });
            }

            // Name labels are hidden on path tiles.
            elementName.gameObject.SetActive(false);
            nameShadow.gameObject.SetActive(false);
            UpdateProgress();
            _particleCamera = particleCamera;
        }

        /// <summary>
        /// raycastTarget decides whether the checkmark image receives taps at all; disabling also
        /// removes every click listener, including ShowTrashcan.
        /// </summary>
        public void EnableCheckmarkButton(bool enable)
        {
            if (enable)
            {
                checkMarkButton.GetComponent<Image>().raycastTarget = true;
                checkMarkButton.onClick.AddListener(ShowTrashcan);
            }
            else
            {
                checkMarkButton.GetComponent<Image>().raycastTarget = false;
                checkMarkButton.onClick.RemoveAllListeners();
            }
        }
        protected override void SetColors(Color primaryColor, Color secondaryColor)
        {
            base.SetColors(primaryColor, secondaryColor);
            // The secondary color also tints the progress bar's track.
            sliderBackgroundImage.color = secondaryColor;
        }

        public void UpdateProgress()
        {
            if (HasProgressBar)
            {
                SetProgress(_pathProgress.Progress);
            }
        }

        public void ShowMainImage(bool show)
        {
            mainImage.gameObject.SetActive(show);

        }

        public Vector2 GetMainImagePos()
        {
 
            return mainImageRectTransform.position;
        }

        public Image GetMainImage()
        {
            return mainImage;
        }

        protected void SetProgress(float progress)
        {
            progressSlider.SetProgress(progress);
        }

        /// <summary>
        /// Returns false only when the base check fails; otherwise it returns true whether or not
        /// this path played its completion.
        /// </summary>
        public override bool CheckTriggerConfetti()
        {
            if (!base.CheckTriggerConfetti())
            {
                return false;
            }

            // Plays the completion once: the played flag is set and saved before the animation
            // starts, so later calls and OnEnable treat the path as already celebrated.
            if (_pathProgress.completed && !_pathProgress.playedCompletedAnimation)
            {
                _pathProgress.playedCompletedAnimation = true;
                DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();

                // Modular SKUs delay the whole sequence by _waitBeforeCompletionModularPath
                // seconds, 0.4 by default.
                if (DbixApplication.Instance.IsModularSku())
                {
                    StartCoroutine(Utils.WaitAndActionCo(_waitBeforeCompletionModularPath, () => {
                        DoCompletedWithConfetti();
                    }));
                }
                else
                {
                    DoCompletedWithConfetti();
                }
            }

            return true;
        }

        /// <summary>
        /// Timeline with the defaults: the just-completed trigger and, if the hint is still unseen,
        /// the shake fire at 0 s, and the sound plays at 0.4 s.
        /// </summary>
        private void DoCompletedWithConfetti()
        {
            _animator.SetTrigger(ANIM_JUST_COMPLETED);
            CheckmarkSetting setting = PlayerPrefsSerializer.Load<CheckmarkSetting>(_checkmarkSetting.featurePath);
            if ((setting != null && !setting.IsFeatureOn()) || setting == null)
            {
                _animator.SetTrigger(ANIM_CHECKMARK_SHAKE);
            }

            StartCoroutine(Utils.WaitAndActionCo(_waitBeforeCompletionSound, () => {

                DbixApplication.Instance.AudioManager.PlayOnModelCompleteSound();
            }));
        }
       
        /// <summary>
        /// Full reset with the animation and tracking, then notifies ResetProgressEvent
        /// subscribers.
        /// </summary>
        public void ResetProgress()
        {
            ResetProgress(false, true);
            ResetProgressEvent?.Invoke();
        }
        /// <summary>
        /// Resets, tracks and saves the same data, but skips the triggers, the checkmark button,
        /// modular restructuring and the event, and jumps the animator straight to the
        /// IdleNotComplete state.
        /// </summary>
        public void ResetPathProgressQuiet()
        {
            DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).ResetProgress();
            _pathProgress.ResetProgress();
            TrackingDBIX.Instance.TrackCustomResetModelPathProgression(_pathProgress.pathName);
            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();
            _animator.Play("IdleNotComplete");
        }

        /// <summary>
        /// Resets the current submodel's progress as well as this path's, then saves; it tracks
        /// only when track is true. With noAnimation it skips the reset trigger, re-enabling the
        /// checkmark button and all modular scroll updates.
        /// </summary>
        public void ResetProgress(bool noAnimation, bool track=false)
        {
            if (DbixApplication.Instance.IsModularSku() && transform.parent.GetComponent<PathElementGroupModular>() != null)
            {
                _isResetProgress = true;
            }
            if (!noAnimation)
            {
                _animator.SetTrigger(ANIM_RESET_PROGRESS);
                EnableCheckmarkButton(true);
            }

            // The submodel lookup uses the application's current Submodel, not this path.
            DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).ResetProgress();
            _pathProgress.ResetProgress();
            if(track)
            {
                TrackingDBIX.Instance.TrackCustomResetModelPathProgression(_pathProgress.pathName);
            }
            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();

            // Each scroll call is skipped when neither the parent nor the grandparent holds a
            // ScrollViewContentsModular.
            if (DbixApplication.Instance.IsModularSku() && !noAnimation)
            {
                GetScrollViewParent()?.ReassemblePathStructure();
                GetScrollViewParent()?.OnProgressResetCheckStructure();
                if (_isResetProgress)
                {
                    // For an element at index 5, this expands for indexes 3 and 5 with no delay.
                    GetScrollViewParent()?.ExpandItemIndexGroupStructure(indexInList - 2, true, true, 0f);
                    GetScrollViewParent()?.ExpandItemIndexGroupStructure(indexInList, true, true, 0f);
                }
                GetScrollViewParent()?.GetPathUIManager().GetScrollViewController().ScrollToItem(indexInList, false);
            }
        }

        /// <summary>
        /// Looks only at the parent and then the grandparent, and returns null when neither has the
        /// component.
        /// </summary>
        private ScrollViewContentsModular GetScrollViewParent()
        {
            if(transform.parent != null && transform.parent.GetComponent<ScrollViewContentsModular>())
            {
                return transform.parent.GetComponent<ScrollViewContentsModular>();
            }
            else if (transform.parent != null && transform.parent.parent != null && transform.parent.parent.GetComponent<ScrollViewContentsModular>())
            {
                return transform.parent.parent.GetComponent<ScrollViewContentsModular>();
            }

            return null;
        }

        protected void ShowTrashcan()
        {
            //Fixing Modular -> No animation while animating entry.
            if (DbixApplication.Instance.IsModularSku())
            {
                if (GetScrollViewParent().IsDoingEntryAnimations())
                {
                    return;
                }
                // The element's background fades, the mounting group expands if it is collapsed,
                // and the group's collapse timer stops so the group stays open while the trashcan
                // shows.
                var parent = transform.parent.GetComponent<PathElementGroupModular>();
                if(GetComponent<ModularElement>() != null)
                {
                    GetComponent<ModularElement>().FadeOutBackground();
                    if (!GetScrollViewParent().GetMountingGroup().GroupIsExpanded())
                    {
                        GetScrollViewParent().ExpandGroupStructure(false, 0f);
                    }
                }

                if (parent)
                {
                    parent.StopGroupCollapseTimer();
                }
            }

            // ShowingTrashcan keeps the touch and drag handlers from being subscribed twice;
            // ShowTrashcanCleanup clears it.
            if (!ShowingTrashcan)
            {
                CheckMarkController.DragMode(true);
                // From now on any touch reaches ClickDetected, which closes the trashcan.
                InputManager.Instance.AnyTouchEnterRecognized += new InputManager.AnyTouchEnterRecognizedHandler(ClickDetected);
                CheckMarkController.CheckMarkClickDownEvent += new CheckMarkDragController.CheckMarkClickDownHandler(CheckMarkDragStarted);
                CheckMarkController.CheckMarkClickUpEvent += new CheckMarkDragController.CheckMarkClickUpHandler(CheckMarkDragStopped);
                _animator.SetTrigger(ANIM_SHOW_RESET_PROGRESS);
                _animator.SetTrigger(ANIM_CHECKMARK_IDLE);
                ShowingTrashcan = true;
                // Removing the button listener keeps further taps from re-entering while the
                // trashcan is open; ClickDetected restores it.
                EnableCheckmarkButton(false);

                // Saving the feature as on stops the checkmark shake in OnEnable and
                // DoCompletedWithConfetti from then on.
                _checkmarkSetting.SetFeatureOn(true);
                PlayerPrefsSerializer.Save(_checkmarkSetting.featurePath, _checkmarkSetting);
            }
        }

        public void AllowDrag()
        {
            CheckMarkController.ToggleDrag(true);
        }

        public void DoNotAllowDrag()
        {
            CheckMarkController.ToggleDrag(false);
        }

        public void CheckMarkDragStarted(CheckMarkDragController checkMarkController, UnityEngine.EventSystems.PointerEventData eventData)
        {
            _checkMarkDragStarted = true;
            // The trashcan accepts a drop only after a drag has begun.
            trashcan.CanDrop(true);
        }

        public void CheckMarkDragStopped(CheckMarkDragController checkMarkController)
        {
            _checkMarkDragStarted = false;
        }

        protected void ClickDetected(InputManager.Zone zone, Vector2 position)
        {
            // Only touches in the MAIN zone close the trashcan.
            if (!zone.HasFlag(InputManager.Zone.MAIN))
            {
                return;
            }

            // A touch that belongs to the checkmark drag must not close it.
            if(ShowingTrashcan && _checkMarkDragStarted)
            {
                return;
            }

            if (DbixApplication.Instance.IsModularSku())
            {
                if (GetScrollViewParent().IsDoingEntryAnimations())
                {
                    return;
                }
                // In modular SKUs the background fades back in and the group's collapse timer
                // restarts.
                var parent = transform.parent.GetComponent<PathElementGroupModular>();
                if (GetComponent<ModularElement>() != null)
                {
                    GetComponent<ModularElement>().FadeInBackground(false);
                }
                if (parent)
                {
                    parent.StartGroupCollapseTimer();
                }
            }
            // Closing leaves ShowingTrashcan and the drag subscriptions in place;
            // ShowTrashcanCleanup removes those.
            _animator.SetTrigger(ANIM_CLOSE_RESET_PROGRESS);
            EnableCheckmarkButton(true);
            // A new delegate with the same target and method equals the subscribed one, so this
            // removal works.
            InputManager.Instance.AnyTouchEnterRecognized -= new InputManager.AnyTouchEnterRecognizedHandler(ClickDetected);
        }

        public void CloseProgressAnimationEnd()
        {
            CloseProgressAnimationEndEvent?.Invoke();
        }

        /// <summary>
        /// Resets the trashcan state and removes all three handlers that ShowTrashcan added, so a
        /// later ShowTrashcan can subscribe again.
        /// </summary>
        public void ShowTrashcanCleanup()
        {
            ShowingTrashcan = false;
            _checkMarkDragStarted = false;
            InputManager.Instance.AnyTouchEnterRecognized -= new InputManager.AnyTouchEnterRecognizedHandler(ClickDetected);
            CheckMarkController.CheckMarkClickDownEvent -= new CheckMarkDragController.CheckMarkClickDownHandler(CheckMarkDragStarted);
            CheckMarkController.CheckMarkClickUpEvent -= new CheckMarkDragController.CheckMarkClickUpHandler(CheckMarkDragStopped);
        }

        protected void OnDestroy()
        {
            // This event and the touch handler are cleared. The trashcan ItemDroppedEvent handler
            // from Awake stays subscribed.
            ResetProgressEvent = null;
            InputManager.Instance.AnyTouchEnterRecognized -= new InputManager.AnyTouchEnterRecognizedHandler(ClickDetected);
        }

        public delegate void CloseProgressAnimationEndHandler();
        public delegate void ResetProgressHandler();
    }
}
