/*
 * Drives the player's bottom controls: previous and next buttons, a step slider with a bookmark
 * marker, and a path-complete button. Awake wires the buttons and the slider's pointer events and
 * subscribes to application events. PlayerLoaded runs when player setup finishes: it sizes the
 * slider, restores the saved bookmark and subscribes to per-step player events, which
 * OnExitPlayerEvent removes. A slider drag runs ClickOnHandle, then MoveSlider, then SlideToStep,
 * and ends in ClickOffHandle; the flags _clickedOnSlider, _clickedOnHandle and Sliding carry that
 * state between them. Button presses only move the player when a listener invokes the callback
 * passed through NextStepClickedEvent or PrevStepClickedEvent.
 */
using System;
using System.Collections;
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class PlayerUIController : MonoBehaviour
    {
        [SerializeField] private Button prevStepButton;
        [SerializeField] public Button nextStepButton;
        [SerializeField] public Button pathCompleteButton;
        [SerializeField] private Animator nextButtonAnimator;

        [SerializeField] private Slider stepsSlider;
        [SerializeField] private GameObject sliderContainer;
        [SerializeField] private Transform handle;

        [Header("Bookmark")] [SerializeField] private Image bookmarkImage;

        public bool Sliding { get; private set; }

        /// <summary>
        /// Hashed once so Animator calls use ints. Exit drives _bookmarkAnimator and the other
        /// three drive nextButtonAnimator.
        /// </summary>
        private readonly int ANIM_EXIT_TRIGGER = Animator.StringToHash("Exit");
        private readonly int ANIM_PATH_COMPLETE_BUTTON = Animator.StringToHash("PathComplete");
        private readonly int ANIM_PATH_INCOMPLETE_BUTTON = Animator.StringToHash("PathIncomplete");
        private readonly int ANIM_PATH_IS_COMPLETE = Animator.StringToHash("PathIsComplete");

        /// <summary>
        /// Step the bookmark marks, or -1 for none. PlayerPreStepEvent saves it to _pathProgress on
        /// every step change.
        /// </summary>
        private int _bookmarkStepIndex = -1;
        private Animator _bookmarkAnimator;

        private ClickSlider _stepsClickSlider;

        private PathProgress _pathProgress;

        /// <summary>
        /// Set while a press on the slider is active. NextStep and PrevStep ignore clicks while it
        /// is set, and MoveSlider snaps the value back unless the press is a handle drag.
        /// </summary>
        private bool _clickedOnSlider;
        /// <summary>
        /// True only when the press began with the slider already at Player.TargetStep, meaning a
        /// handle drag. Only then does MoveSlider change steps.
        /// </summary>
        private bool _clickedOnHandle;
        /// <summary>
        /// World x where PlayBookmarkAnimation puts the bookmark image.
        /// </summary>
        private float _handlePosX;

        private DisableButton _disablePrevButton;
        public RectTransform RectTransform { get; private set; }

        public bool PathCompleteButtonActive => nextButtonAnimator.GetBool(ANIM_PATH_IS_COMPLETE);

        public delegate void BookmarkClickedHandler();

        /// <summary>
        /// The Action performs the actual step, so a handler that never calls it cancels the move.
        /// </summary>
        public delegate void NextStepClickedHandler( Action onComplete );

        public event BookmarkClickedHandler BookmarkClickedEvent;
        public event NextStepClickedHandler NextStepClickedEvent;

        public delegate void PrevStepClickedHandler( Action onComplete );

        public event PrevStepClickedHandler PrevStepClickedEvent;

        private void Awake()
        {
            // Removing first keeps a single listener.
            prevStepButton.onClick.RemoveListener( PrevStep );
            prevStepButton.onClick.AddListener( PrevStep );

            nextStepButton.onClick.RemoveListener( NextStep );
            nextStepButton.onClick.AddListener( NextStep );

            RectTransform = GetComponent<RectTransform>();
            _bookmarkAnimator = bookmarkImage.GetComponent<Animator>();

            _stepsClickSlider = stepsSlider.GetComponent<ClickSlider>();
            _stepsClickSlider.PointerDownEvent += ClickOnHandle;
            _stepsClickSlider.PointerUpEvent += ClickOffHandle;

            _disablePrevButton = prevStepButton.GetComponent<DisableButton>();
            
            // These subscriptions outlive player sessions and are removed only in AppExit.
            DbixApplication.Instance.PlayerSetupFinishedEvent += PlayerLoaded;
            DbixApplication.Instance.ExitToParentAppEvent += AppExit;

            HapticFeedback.Init();
        }
        
        public void ShowSlider(bool show)
        {
            sliderContainer.SetActive( show );
        }
        
        /// <summary>
        /// Ignored during a slider press, a multi-touch or an EOP animation. When the EOP is
        /// fullscreen, the click only closes it through ClickFullScreenEop(false) and no step
        /// happens.
        /// </summary>
        private void NextStep() {
            if (_clickedOnSlider)
                return;

            if (Input.touchCount > 1)
                return;

            if (DbixApplication.Instance.DbixUI.EopManager.IsAnimating)
                return;

            HapticFeedback.VibrateWeak();

            if ( DbixApplication.Instance.DbixUI.EopManager.State == EopManager.EopState.FULLSCREEN ) {
                DbixApplication.Instance.DbixUI.EopManager.ClickFullScreenEop( false );
                return;
            }

            if ( DbixApplication.Instance.IsXmasFranchise() ) {
                DbixApplication.Instance.AudioManager.PlayXmasNextOrBackStepSound();
            } else {
                DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound( true, false ) ;
            }

            // With no subscriber the callback never runs and the player doesn't advance.
            NextStepClickedEvent?.Invoke( () =>
            {
                DbixApplication.Instance.Player.NextStep(); 
            } );
        }

        private void TriggerPrevStep()
        {
            StartCoroutine( TriggerPrevStepCoroutine() );
        }

        private IEnumerator TriggerPrevStepCoroutine()
        {
            yield return null; //waiting 1 frame to make sure current step has animated its bricks into initial position

            if ( DbixApplication.Instance.IsXmasFranchise() )
            {
                DbixApplication.Instance.AudioManager.PlayXmasNextOrBackStepSound();
            }
            else
            {
                DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound( false, false );
            }
                
            // Completion is forced before the back callback is handed out, so the step back starts
            // from a finished step.
            DbixApplication.Instance.Player.ForceStepCompletion();
            PrevStepClickedEvent?.Invoke( () =>
            {
                DbixApplication.Instance.Player.PrevStep();
            } );
            
            // Going back from a completed path reverts the complete button to its normal state.
            if ( PathCompleteButtonActive ) 
                AnimateCompleteButton( false );
        }

        private void PrevStep()
        {
            if ( _clickedOnSlider )
                return;

            if ( Input.touchCount > 1 )
                return;

            // In auto-EOP fullscreen, the config decides what happens. With the back button
            // enabled, PrevFromEop is flagged and the step back still happens; otherwise the EOP
            // closes and no step is taken. Haptics fire only outside this case.
            if (DbixApplication.Instance.DbixUI.StepPanelUI.animator.GetBool(UIAnimationController.ANIM_AUTO_EOP) && DbixApplication.Instance.DbixUI.EopManager.State == EopManager.EopState.FULLSCREEN) {
                if (DbixApplication.Instance.DbixAppConfig.EopFullScreenBackButtonEnabled) {
                    DbixApplication.Instance.DbixUI.EopManager.PrevFromEop = true;
                } else {
                    DbixApplication.Instance.DbixUI.EopManager.CloseFullscreenEop( true );
                    return;
                }
            } else {
                HapticFeedback.VibrateWeak();
            }

            TriggerPrevStep();
        }

        private void PlayerLoaded( PathInfo pathInfo )
        {
            _pathProgress = pathInfo.PathProgress;

            // Modular paths hide the slider and skip its setup, the bookmark included.
            if ( pathInfo.IsModular )
            {
                ShowSlider( false );
            }
            else
            {
                ShowSlider(true);
                
                // Listeners are cleared before the range and value are set, so restoring SavedStep
                // doesn't run MoveSlider. With 10 steps, maxValue is 9.
                stepsSlider.onValueChanged.RemoveAllListeners();
                stepsSlider.maxValue = pathInfo.Steps.Count - 1;
                stepsSlider.value = _pathProgress.SavedStep;
                stepsSlider.onValueChanged.AddListener( MoveSlider );
            
                _clickedOnSlider = false;
                _clickedOnHandle = false;

                _bookmarkStepIndex = _pathProgress.BookmarkStep;

                if ( _bookmarkStepIndex == -1 )
                {
                    bookmarkImage.gameObject.SetActive( false );
                }
                else
                {
                    // The handle is moved to the bookmark step only to read its x, then moved
                    // back. Example: saved step 7, bookmark 3: the value becomes 3, x is read,
                    // then the value returns to 7, and MoveSlider never fires.
                    int stepBackUp = (int) stepsSlider.value;

                    SetSliderValueWithoutEventTrigger( _bookmarkStepIndex );
                    _handlePosX = handle.position.x;
                    PlaceBookmark();
                
                    SetSliderValueWithoutEventTrigger( stepBackUp );
                }
            }
            

            _disablePrevButton.DisableButtonInteraction( (int) stepsSlider.value == 0 );

            // Subscribed on every load, so OnExitPlayerEvent has to run between loads; otherwise
            // each handler would fire once per load.
            DbixApplication.Instance.Player.PreStepEvent += PlayerPreStepEvent;
            DbixApplication.Instance.ExitPlayerEvent += OnExitPlayerEvent;
            DbixApplication.Instance.Player.PreStepFullScreenEopEvent += OnPreStepFullScreenEopEvent;
            SetPathCompleteButtonInteractable( false );
        }
        
        private void OnExitPlayerEvent()
        {
            DbixApplication.Instance.ExitPlayerEvent -= OnExitPlayerEvent;
            DbixApplication.Instance.Player.PreStepEvent -= PlayerPreStepEvent;
            DbixApplication.Instance.Player.PreStepFullScreenEopEvent -= OnPreStepFullScreenEopEvent;
        }
        
        private void AppExit()
        {
            DbixApplication.Instance.PlayerSetupFinishedEvent -= PlayerLoaded;
            DbixApplication.Instance.ExitToParentAppEvent -= AppExit;
        }

        private void OnPreStepFullScreenEopEvent( StepTransition stepTransition ) {
            if (DbixApplication.Instance.DbixAppConfig.EopFullScreenBackButtonEnabled) {
                // Only when the fullscreen back button is enabled, prev is disabled for a
                // transition into the first step.
                _disablePrevButton.DisableButtonInteraction(stepTransition.to.IsFirst);
                
            }
        }

        private void PlayerPreStepEvent( StepTransition stepTransition )
        {
            // Keeps the slider on the incoming step without running MoveSlider.
            SetSliderValueWithoutEventTrigger( stepTransition.to.Index );

            // Reaching the bookmarked step by buttons clears the bookmark. During a slide it stays
            // so the user can jump back.
            if ( !Sliding && stepTransition.to.Index == _bookmarkStepIndex )
            {
                RemoveBookmark();
                _bookmarkStepIndex = -1;
            }

            _pathProgress.SaveBookmark( _bookmarkStepIndex );

            _disablePrevButton.DisableButtonInteraction( stepTransition.to.IsFirst );

            // Next is disabled on the last step.
            nextStepButton.interactable = !stepTransition.to.IsLast;
        }

        private void ClickOnHandle( PointerEventData eventData )
        {
            // Compares the slider value with TargetStep; the Abs > 0 test is just inequality.
            // Value 5 and target 5 means a handle drag starts. Value 8 and target 5 means the
            // press either hit the bookmark image or is a track tap that gets snapped back to 5.
            if ( Mathf.Abs( (int) stepsSlider.value - DbixApplication.Instance.Player.TargetStep ) > 0 )
            {
                if ( RectTransformUtility.RectangleContainsScreenPoint( ( RectTransform ) bookmarkImage.transform, eventData.position ) )
                {
                    BookmarkClicked();
                }
                else
                {
                    _clickedOnSlider = true;
                    SetSliderValueWithoutEventTrigger( DbixApplication.Instance.Player.TargetStep );
                    _clickedOnHandle = false;
                }
            }
            else
            {
                _clickedOnSlider = true;
                // A drag starts here. The handle position is kept for the bookmark that
                // PlaceBookmark shows when the slide begins.
                _handlePosX = handle.position.x;
                _clickedOnHandle = true;
            }
        }

        /// <summary>
        /// eventData is never read, which is why BookmarkClicked can pass null. Without an active
        /// slide, this only clears the flags.
        /// </summary>
        private void ClickOffHandle( PointerEventData eventData )
        {
            _clickedOnSlider = false;
            _clickedOnHandle = false;

            if ( Sliding )
            {
                Sliding = false;
                TrackingDBIX.Instance.TrackCustomSliderWasUsed();
                DbixApplication.Instance.AudioManager.PlayGenericClickSound( true );
                // Re-enables the EOP that SlideToStep turned off.
                DbixApplication.Instance.DbixUI.EopManager.SetActive( true );
                DbixApplication.Instance.Player.SlidingEnded();
            }
        }

        private void MoveSlider( float value )
        {
            // Value changes not caused by a handle drag don't move the player. While pressed, the
            // value is forced back to TargetStep.
            if ( !_clickedOnHandle )
            {
                if ( _clickedOnSlider )
                    SetSliderValueWithoutEventTrigger( DbixApplication.Instance.Player.TargetStep );

                return;
            }

            if ( ( int ) value != DbixApplication.Instance.Player.TargetStep )
            {
                // On the first step change of a drag, the step being left becomes the bookmark.
                // For a drag from 4 to 6, step 4 is bookmarked at the handle x recorded in
                // ClickOnHandle.
                if ( !Sliding )
                    _bookmarkStepIndex = DbixApplication.Instance.Player.TargetStep;
                PlaceBookmark();
                SlideToStep( (int) value );
            }
        }

        /// <summary>
        /// While Sliding is true, PlayerPreStepEvent keeps the bookmark and PlaceBookmark and
        /// AnimateCompleteButton do nothing.
        /// </summary>
        private void SlideToStep( int step )
        {
            Sliding = true;
            DbixApplication.Instance.Player.SlideToStep( step );
            DbixApplication.Instance.DbixUI.EopManager.SetActive( false );
            DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound( true, true );
        }

        private void PlaceBookmark()
        {
            if ( !Sliding )
            {
                // The 0.35 s wait outlasts RemoveBookmark's 0.25 s hide, so the marker is hidden
                // first and then shown at the new x, and not left hidden.
                if ( bookmarkImage.gameObject.activeInHierarchy )
                {
                    RemoveBookmark();
                    StartCoroutine( Utils.WaitAndActionCo( 0.35f, PlayBookmarkAnimation ) );
                }
                else
                {
                    PlayBookmarkAnimation();
                }
            }
        }

        private void PlayBookmarkAnimation()
        {
            bookmarkImage.gameObject.SetActive( true );
            bookmarkImage.transform.position = new Vector3( _handlePosX, bookmarkImage.transform.position.y, bookmarkImage.transform.position.z );
        }

        private void RemoveBookmark()
        {
            _bookmarkAnimator.SetTrigger( ANIM_EXIT_TRIGGER );
            // The delay lets the exit animation play before the object is deactivated.
            StartCoroutine( Utils.WaitAndActionCo( 0.25f, () => bookmarkImage.gameObject.SetActive( false ) ) );
        }

        private void BookmarkClicked()
        {
            // Only reachable from ClickOnHandle, where this flag is still set by an earlier press
            // that hasn't been released.
            if ( _clickedOnSlider )
                return;
            
            BookmarkClickedEvent?.Invoke();      
            // Sliding and then at once ending the slide turns the bookmark into a single jump, not
            // a drag.
            SlideToStep( _bookmarkStepIndex );
            ClickOffHandle( null );
            RemoveBookmark();
            _bookmarkStepIndex = -1;
        }

        private void SetSliderValueWithoutEventTrigger( int value )
        {
            // Every listener is removed and only MoveSlider is re-added.
            stepsSlider.onValueChanged.RemoveAllListeners();
            stepsSlider.value = value;
            stepsSlider.onValueChanged.AddListener( MoveSlider );
        }

        public void AnimateCompleteButton( bool forward )
        {
            // Skipped while sliding, so a drag across the last step doesn't animate the button.
            if ( Sliding )
                return;

            if ( nextButtonAnimator )
            {
                if ( forward )
                {
                    nextButtonAnimator.SetBool( ANIM_PATH_IS_COMPLETE, true );
                    // The bool is set now and checked again after 0.5 s, so reversing within that
                    // half-second cancels the reveal.
                    Invoke( nameof(PathCompleteButtonAnimation), 0.5f );
                    HapticFeedback.Vibrate3TimesWeak();
                }
                else
                {
                    nextButtonAnimator.SetTrigger( ANIM_PATH_INCOMPLETE_BUTTON );
                    nextButtonAnimator.SetBool( ANIM_PATH_IS_COMPLETE, false );
                    pathCompleteButton.interactable = false;
                }
            }
        }

        private void PathCompleteButtonAnimation()
        {
            if ( nextButtonAnimator.GetBool( ANIM_PATH_IS_COMPLETE ) )
            {
                nextButtonAnimator.SetTrigger( ANIM_PATH_COMPLETE_BUTTON );
                // Example: a forward call at t=0 reveals the button at 0.5 s, and it becomes
                // clickable at 3.5 s.
                Invoke( nameof(SetPathCompleteButtonInteractable), 3.0f );
                TogglePathCompleteButton( true );
            }
        }

        public void TogglePathCompleteButton( bool state, bool testAnimator = false )
        {
            // With testAnimator false the visibility always changes. With true, it changes only
            // when nextButtonAnimator is missing.
            if ( !testAnimator || !nextButtonAnimator )
            {
                pathCompleteButton.gameObject.SetActive( state );
            }
        }

        /// <summary>
        /// Parameterless overload so Invoke can call it by name.
        /// </summary>
        private void SetPathCompleteButtonInteractable()
        {
            SetPathCompleteButtonInteractable( true );
        }

        public void SetPathCompleteButtonInteractable( bool interactable )
        {
            pathCompleteButton.interactable = interactable;
        }
    }
}
