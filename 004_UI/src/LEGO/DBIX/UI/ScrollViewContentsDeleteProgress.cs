/*
 * Gathers the visible path items into a random cluster beside a trashcan, lets the user drag any
 * item's checkmark toward it, and when a checkmark is dropped there resets every item's progress
 * and animates the items back. StartBunchInAnimation waits for a trashcan-showing element to close
 * its progress, or for the scroll view to reach zero. Either way it reaches
 * ContinueBunchInAnimation, which starts BunchInAnimationCoroutine. That coroutine rebuilds six
 * parallel lists, indexed alike per item, and staggers AnimateItem runs. The drag handlers are
 * hooked only once item 0 lands. The trashcan drop runs ResetProgress, which leads to
 * ExitProgressResetAnimation and finally EndExitProgressReset, which restores layout, input and
 * buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    //... Handles the reset progress view: gathers the path items next to the trashcan and lets their checkmarks be dragged into it
    public class ScrollViewContentsDeleteProgress : MonoBehaviour
    {
        public delegate void ResetProgressEndedHandler();
        public delegate void BunchInAnimationEndedHandler();

        /// <summary>
        /// With the defaults, each target lies 0 to 50 units left of the cluster centre and 0 to 50
        /// units above the item's own y, since the offset is maxSpread * 0.5 minus a random value
        /// from minSpread to maxSpread.
        /// </summary>
        [SerializeField] private float minSpread = 50f;
        [SerializeField] private float maxSpread = 100f;
        /// <summary>
        /// Smallest distance allowed between two targets. A random candidate closer than this to
        /// any earlier target is redrawn.
        /// </summary>
        [SerializeField] private float minOffset = 50f;
        /// <summary>
        /// Counts each too-close comparison, not each draw. Once the count passes this, the last
        /// candidate is kept even if it is still too close.
        /// </summary>
        [SerializeField] private int maxRechecks = 10;
        [SerializeField] private float moveTime = 2f;
        [SerializeField] private float timeBetweenItems = 0.5f;
        [SerializeField] private float checkMarkBunchInTime = 1f;
        /// <summary>
        /// Caps how far the other checkmarks close in on the dragged one. At 0.85, an initial
        /// offset of 100 shrinks to no less than 15.
        /// </summary>
        [SerializeField] private float maxCheckmarkBunchInPercentage = 0.85f;
        /// <summary>
        /// Added to the first item's anchored x to give the cluster's horizontal centre.
        /// </summary>
        [SerializeField] private float XAnchorOffset = 300;
        [SerializeField] private AnimationCurve animationSpeed;

        /// <summary>
        /// Hashed animator state and trigger names. They are used with SetTrigger on the trashcan
        /// animator and with SetTrigger or Play on each item's animator.
        /// </summary>
        private readonly int ANIM_BUNCH_IN = Animator.StringToHash("BunchIn");
        public readonly int ANIM_BUNCH_OUT = Animator.StringToHash("BunchOut");
        private readonly int ANIM_IDLE_NO_SHOW = Animator.StringToHash("IdleNoShow");
        private readonly int ANIM_SHOW = Animator.StringToHash("Show");
        private readonly int ANIM_HIDE = Animator.StringToHash("Hide");
        private readonly int ANIM_PICKUP_CHECKMARK = Animator.StringToHash("PickupCheckmark");
        private readonly int ANIM_RESET_ALL_PROGRESS = Animator.StringToHash("ResetAllProgress");

        public event ResetProgressEndedHandler ResetProgressEndedEvent;
        public event BunchInAnimationEndedHandler BunchInAnimationEndedEvent;

        [SerializeField] private Animator trashcanAnimator;
        [SerializeField] private ChoosePathUI choosePathUI;
        [SerializeField] private ScrollViewController scrollViewController;
        [SerializeField] private TrashcanController trashcanController;
        [SerializeField] private ScrollRect scrollRect;

        /// <summary>
        /// These six lists share one index per gathered item. They are cleared and refilled
        /// together in BunchInAnimationCoroutine, so index i refers to the same item in each.
        /// </summary>
        private List<RectTransform> _transformsList = new List<RectTransform>();
        private List<Vector2> _initialPositions = new List<Vector2>();
        private List<Vector2> _targetPositions = new List<Vector2>();
        private List<CheckMarkDragController> _checkmarkControllerList = new List<CheckMarkDragController>();
        private List<GameObject> _checkmarksList = new List<GameObject>();
        /// <summary>
        /// World positions of the checkmarks after landing, recorded at the end of AnimateItem.
        /// LateUpdate measures offsets from them, and CheckmarkDragStopped snaps back to them.
        /// </summary>
        private List<Vector2> _initialCheckmarksPositions = new List<Vector2>();
        private HorizontalLayoutGroup _horizontalLayoutGroup;
        /// <summary>
        /// Index into the parallel lists of the checkmark under the pointer. LateUpdate pulls every
        /// other checkmark toward it.
        /// </summary>
        private int _checkMarkDragIndex;
        private float _bunchCheckmarkTimer;
        private bool _checkmarkBunchIn;
        /// <summary>
        /// Set while the cluster is shown. It blocks a second StartBunchInAnimation until
        /// EndExitProgressReset or OnEnable clears it.
        /// </summary>
        private bool _bunchedIn;
        private Coroutine _bunchInAnimationCoroutine;
        private Coroutine _exitProgressAnimationCoroutine;
        private bool _isDragging;
        private Vector2 _dragPosition;

        private void Awake()
        {
            // A checkmark dropped on the trashcan is what triggers the actual progress reset.
            trashcanController.ItemDroppedEvent += ResetProgress;
            _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            choosePathUI.BackButtonPressedEvent += ClearTransformList;
        }

        private void ClearTransformList()
        {
            //... Stop coroutines if needed
            if (_bunchInAnimationCoroutine != null)
            {
                // Only these two coroutines stop. AnimateItem runs already started from them keep
                // going, but they exit once they find _transformsList emptied below.
                StopCoroutine(_bunchInAnimationCoroutine);
            }

            if (_exitProgressAnimationCoroutine != null)
            {
                // The unregister step must run before the list is cleared, since it loops over
                // _transformsList.Count.
                StopCoroutine(_exitProgressAnimationCoroutine);
            }

            //... Unregister checkmark trigger events
            UnregisterCheckmarkEvents();

            //... Clear the list
            _transformsList.Clear();
        }

        private void OnEnable()
        {
            // Each time the view is enabled, the trashcan returns to its hidden idle state and a
            // new bunch-in is allowed.
            trashcanAnimator.SetTrigger(ANIM_IDLE_NO_SHOW);
            _bunchedIn = false;
        }

        public void StartBunchInAnimation()
        {
            if (_bunchedIn)
                return;

            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                var modularScrollItems = GetComponent<ScrollViewContentsModular>();
                modularScrollItems.FadeoutModularMainBackground(0.5f);
            }

            // The back button stays disabled until FinishedBunchInAnimation enables it. Ignoring
            // touches keeps ScreenTouched from cancelling the scroll this method waits on.
            choosePathUI.EnableBackButton(false);
            _bunchedIn = true;
            scrollViewController.IgnoreScreenTouched();
            choosePathUI.EnterResetProgressView();

            //... Wait for the item showing the trashcan to close its progress before bunching in
            for (int i = 0; i < _transformsList.Count; i++)
            {
                // Only the first element showing the trashcan is subscribed. The early return
                // skips the scroll, and ContinueBunchInAnimation then requests the scroll itself.
                if (_transformsList[i].GetComponent<PathElement>().ShowingTrashcan)
                {
                    _transformsList[i].GetComponent<PathElement>().CloseProgressAnimationEndEvent += ContinueBunchInAnimation;
                    return;
                }
            }

            // The subscription comes before StopGotoItem because that call raises
            // GotoItemDoneEvent when a goto is running. In that case ContinueBunchInAnimation can
            // run right here.
            scrollViewController.GotoItemDoneEvent += ContinueBunchInAnimation;
            scrollViewController.StopGotoItem();
            scrollViewController.ScrollToZero();
        }

        private void CheckmarkDragStarted(CheckMarkDragController checkMarkController, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The dragged checkmark snaps to the pointer, and the bunch timer restarts from zero
            // so the others close in again gradually.
            _checkMarkDragIndex = _checkmarkControllerList.IndexOf(checkMarkController);
            _checkmarksList[_checkMarkDragIndex].transform.position = eventData.position;
            _checkmarkBunchIn = true;
            _bunchCheckmarkTimer = 0f;
            trashcanController.CanDrop(true);
            for (int i = 0; i < _transformsList.Count; i++)
            {
                // The trigger selects the pickup state, and speed 0 freezes it. CheckmarkDrag can
                // then scrub the pose frame by frame with Play.
                var animator = _transformsList[i].GetComponent<Animator>();
                animator.enabled = true;
                animator.SetTrigger(ANIM_PICKUP_CHECKMARK);
                animator.speed = 0;
            }
            _isDragging = true;
            _dragPosition = eventData.position;
        }

        private void CheckmarkDragStopped(CheckMarkDragController checkMarkController)
        {
            _checkmarkBunchIn = false;
            // Every checkmark returns to its recorded landing position, undoing both the drag and
            // LateUpdate's bunching.
            for (int i = 0; i < _checkmarksList.Count; i++)
            {
                _checkmarksList[i].transform.position = _initialCheckmarksPositions[i];
            }
            trashcanController.CanDrop(false);
            
            for (int i = 0; i < _transformsList.Count; i++)
            {
                _transformsList[i].GetComponent<Animator>().enabled = true;
                // With speed still 0 from the drag start, playing at time 0 holds the first frame
                // of the pickup state.
                _transformsList[i].GetComponent<Animator>().Play(ANIM_PICKUP_CHECKMARK, 0, 0);
            }

            _isDragging = false;
        }

        private void CheckmarkDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The stored position is also applied to the dragged checkmark in LateUpdate, after
            // other updates that frame.
            _dragPosition = eventData.position;
            for (int i = 0; i < _transformsList.Count; i++)
            {
                //... Update checkmark animation position according to the distance between the checkmark and the trashcan in relation to the initial position
                float remapValue = Utils.Remap(_dragPosition.x, _transformsList[0].position.x, trashcanController.transform.position.x, 0, 1);
                // The remapped value, clamped to 0..0.99, becomes the pickup state's normalized
                // time. The pose therefore follows the drag's x between the first item and the
                // trashcan without reaching the clip's end.
                _transformsList[i].GetComponent<Animator>().Play(ANIM_PICKUP_CHECKMARK, 0, Mathf.Clamp(remapValue, 0.0f, 0.99f));
            }
        }

        public void ExitProgressResetAnimation(int animationID)
        {
            // MAIN input stays locked until EndExitProgressReset unlocks it. The scroll rect
            // disabled during bunch-in is turned back on.
            InputManager.Instance.LockZones(InputManager.Zone.MAIN);
            scrollRect.enabled = true;
            trashcanAnimator.SetTrigger(ANIM_HIDE);
            // The handle is kept so ClearTransformList can stop this coroutine if the back button
            // is pressed.
            _exitProgressAnimationCoroutine = StartCoroutine(ExitProgressResetCoroutine(animationID));

            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                var transform = base.transform.GetComponent<ScrollViewContentsModular>();
                transform.GetModularElement().FadeInBackground(false);
            }
        }

        private IEnumerator ExitProgressResetCoroutine(int animationID)
        {
            Action endAction = null;
            // Items are started from last to first, all in the same frame. Only the run for index
            // 0 gets EndExitProgressReset as its end action.
            for (int i = _transformsList.Count - 1; i >= 0; i--)
            {
                if (i == 0)
                    endAction = EndExitProgressReset;

                StartCoroutine(AnimateItem(_targetPositions, _initialPositions, i, animationID, endAction));
            }

            // This coroutine ends after a frame, while the AnimateItem runs it started continue on
            // their own.
            yield return null;
        }

        private void UnregisterCheckmarkEvents()
        {
            //... Unregister checkmark trigger events
            for (int i = 0; i < _transformsList.Count; i++)
            {
                // The loop bound uses _transformsList.Count, which matches
                // _checkmarkControllerList because both are filled together. Disabling each
                // controller stops further drag input.
                _checkmarkControllerList[i].CheckMarkClickDownEvent -= CheckmarkDragStarted;
                _checkmarkControllerList[i].CheckMarkDragEvent -= CheckmarkDrag;
                _checkmarkControllerList[i].CheckMarkClickUpEvent -= CheckmarkDragStopped;
                _checkmarkControllerList[i].enabled = false;
            }
        }

        private void EndExitProgressReset()
        {
            UnregisterCheckmarkEvents();

            for (int i = 0; i < _transformsList.Count; i++)
            {
                // These re-enable the checkmark and video buttons that BunchInAnimationCoroutine
                // disabled.
                _transformsList[i].GetComponent<PathElement>().EnableCheckmarkButton(true);

                if (_transformsList[i].GetComponent<PathElement>().HasVideoOption())
                {
                    _transformsList[i].GetComponent<PathElement>().EnableVideoPlayButton();
                }
            }
            _bunchedIn = false;
            // Turning the layout group back on returns positioning to the layout, which replaces
            // the cluster positions.
            _horizontalLayoutGroup.enabled = true;

            InputManager.Instance.UnlockZones(InputManager.Zone.MAIN);

            ResetProgressEndedEvent?.Invoke();

            scrollViewController.IgnoreScreenTouched(false);
            choosePathUI.ShowNpsCard(true);

            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                var modularScrollItems = GetComponent<ScrollViewContentsModular>();
                modularScrollItems.ReassemblePathStructure();
                modularScrollItems.ExpandGroupStructure(true, 0);
                modularScrollItems.CollapseGroupStructure(false, 0);
                modularScrollItems.AnimateMountingStepMainImage();

                var transform = base.transform.GetComponent<ScrollViewContentsModular>();
                transform.FadeinModularMainBackground(0.5f);
            }
        }

        private void ContinueBunchInAnimation()
        {
            // The method is still subscribed to GotoItemDoneEvent only when it came through the
            // scroll path. Then it unsubscribes everywhere and starts the cluster. When it came
            // from an element's CloseProgressAnimationEndEvent, it subscribes and scrolls to zero,
            // so it runs again here once the scroll is done.
            if (scrollViewController.DelegateExists(ContinueBunchInAnimation))
            {
                for (int i = 0; i < _transformsList.Count; i++)
                {
                    // Removing a handler that was never added does nothing, so every element can
                    // be unsubscribed.
                    _transformsList[i].GetComponent<PathElement>().CloseProgressAnimationEndEvent -= ContinueBunchInAnimation;
                }

                scrollViewController.GotoItemDoneEvent -= ContinueBunchInAnimation;

                _bunchInAnimationCoroutine = StartCoroutine(BunchInAnimationCoroutine());
            }
            else
            {
                scrollViewController.GotoItemDoneEvent += ContinueBunchInAnimation;
                scrollViewController.ScrollToZero();
            }
        }

        private IEnumerator BunchInAnimationCoroutine()
        {
            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                // A collapsed mounting group is expanded first, and the coroutine waits 0.5 s
                // while the background fades. Otherwise only the fade runs.
                if (!transform.GetComponent<ScrollViewContentsModular>().GetMountingGroup().GroupIsExpanded())
                {
                    transform.GetComponent<ScrollViewContentsModular>().ExpandGroupStructure(false, 0);
                    transform.GetComponent<ScrollViewContentsModular>().GetModularElement().FadeOutBackground();
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    transform.GetComponent<ScrollViewContentsModular>().GetModularElement().FadeOutBackground();
                }

                transform.GetComponent<ScrollViewContentsModular>().RestorePathStructure();
                // A frame is allowed to finish after the structure is restored, before child
                // positions are read below.
                yield return new WaitForEndOfFrame();
            }

            // With the layout group off, the anchoredPosition values set by AnimateItem are not
            // overridden by the layout. The scroll rect is off so the content cannot be scrolled
            // meanwhile.
            _horizontalLayoutGroup.enabled = false;
            scrollRect.enabled = false;
            _transformsList.Clear();
            _targetPositions.Clear();
            _initialPositions.Clear();
            _checkmarkControllerList.Clear();
            _initialCheckmarksPositions.Clear();
            _checkmarksList.Clear();

            trashcanAnimator.SetTrigger(ANIM_SHOW);
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform tm = transform.GetChild(i);
                // Inactive children are skipped, so the lists and their indices cover only the
                // visible items.
                if (!tm.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var rect = tm.GetComponent<RectTransform>();
                _transformsList.Add(rect);
                _initialPositions.Add(rect.anchoredPosition);
                _checkmarksList.Add(tm.GetComponent<PathElement>().CheckMarkObject);
                rect.GetComponent<PathElement>().EnableCheckmarkButton(false);

                if (rect.GetComponent<PathElement>().HasVideoOption())
                {
                    rect.GetComponent<PathElement>().DisableVideoPlayButton();
                }

                _checkmarkControllerList.Add(rect.GetComponent<PathElement>().CheckMarkController);
            }

            // Calculating where the items should go
            float xStart = _transformsList[0].anchoredPosition.x + XAnchorOffset;
            for (int i = 0; i < _transformsList.Count; i++)
            {
                Vector2 currentPos = Vector2.zero;
                bool tooClose = true;
                int rechecks = 0;

                while (tooClose)
                {
                    tooClose = false;
                    // A trace with the defaults: if both random values are 75, the offset is 50 -
                    // 75 = -25. The x becomes xStart - 25, and the y becomes the item's y + 25.
                    currentPos = new Vector2(xStart + (maxSpread * 0.5f - UnityEngine.Random.Range(minSpread, maxSpread)), _transformsList[i].anchoredPosition.y - (maxSpread * 0.5f - UnityEngine.Random.Range(minSpread, maxSpread)));
                    for (int a = 0; a < _targetPositions.Count; a++)
                    {
                        // Every earlier target that is too close adds to rechecks. One draw can
                        // therefore use up several rechecks.
                        if ((currentPos - _targetPositions[a]).magnitude < minOffset)
                        {
                            tooClose = true;
                            rechecks++;
                        }
                    }

                    if (rechecks > maxRechecks)
                        break;
                }

                _targetPositions.Add(currentPos);
                // A placeholder, replaced by the real world position when AnimateItem for this
                // index finishes.
                _initialCheckmarksPositions.Add(Vector2.zero);
            }


            // now animating all of the items to their target positions.
            Action finishAction = null;
            // Items start from last to first, timeBetweenItems apart. Item 0 starts last and
            // carries FinishedBunchInAnimation.
            for (int i = _transformsList.Count - 1; i >= 0; i--)
            {
                if (i == 0)
                    finishAction = FinishedBunchInAnimation;

                StartCoroutine(AnimateItem(_initialPositions, _targetPositions, i, ANIM_BUNCH_IN, finishAction));
                yield return new WaitForSeconds(timeBetweenItems);
            }

            // This is raised after the final wait, not when the motion ends. With 4 items and the
            // defaults, it fires at about 2 s, while item 0 (started at about 1.5 s) lands at
            // about 3.5 s.
            BunchInAnimationEndedEvent?.Invoke();
        }

        private void FinishedBunchInAnimation()
        {
            // Drag handlers are attached only now, so checkmarks cannot be dragged while items are
            // still moving.
            InputManager.Instance.UnlockZones(InputManager.Zone.MAIN | InputManager.Zone.PREVNEXT);
            for (int i = 0; i < _checkmarkControllerList.Count; i++)
            {
                _checkmarkControllerList[i].CheckMarkClickDownEvent += CheckmarkDragStarted;
                _checkmarkControllerList[i].CheckMarkDragEvent += CheckmarkDrag;
                _checkmarkControllerList[i].CheckMarkClickUpEvent += CheckmarkDragStopped;
                _checkmarkControllerList[i].enabled = true;
            }
            choosePathUI.EnableBackButton(true);
        }

        private IEnumerator AnimateItem(List<Vector2> fromList, List<Vector2> toList, int index, int animationID, Action endAction)
        {
            // Waiting one frame lets a ClearTransformList in the meantime be caught by the
            // empty-list check.
            yield return null;

            if (_transformsList.Count == 0)
                yield break;

            var animator = _transformsList[index].GetComponent<Animator>();
            animator.enabled = true;
            animator.SetTrigger(animationID);
            // Speed 1 undoes the speed 0 that a drag may have left on this animator.
            animator.speed = 1;
            float timer = 0;

            while (timer < moveTime)
            {
                // The curve maps elapsed time to a 0..1 fraction. Vector2.Lerp clamps its t, so
                // curve values outside 0..1 stop at the endpoints.
                float percent = animationSpeed.Evaluate(timer / moveTime);

                if (_transformsList.Count == 0)
                    yield break;

                _transformsList[index].anchoredPosition = Vector2.Lerp(fromList[index], toList[index], percent);
                timer += Time.deltaTime;
                yield return null;
            }

            if (_transformsList.Count == 0)
                yield break;

            // The loop can end with percent short of 1, so the item is snapped onto its exact
            // target.
            _transformsList[index].anchoredPosition = toList[index];
            // This recorded world position is what LateUpdate and CheckmarkDragStopped use as the
            // checkmark's home.
            _initialCheckmarksPositions[index] = _checkmarksList[index].transform.position;
            _checkmarkControllerList[index].DragMode(false);

            endAction?.Invoke();
        }

        private void LateUpdate()
        {
            if (_checkmarkBunchIn)
            {
                if (_isDragging)
                {
                    _checkmarksList[_checkMarkDragIndex].transform.position = _dragPosition;
                }

                _bunchCheckmarkTimer += Time.deltaTime;
                // The fraction grows with time and is then capped. With checkMarkBunchInTime 1,
                // after 0.5 s an offset of (100, 0) from the dragged checkmark shrinks to (50, 0),
                // and from 0.85 s onward it stays at (15, 0).
                float percent = _bunchCheckmarkTimer / checkMarkBunchInTime;
                percent = percent > maxCheckmarkBunchInPercentage ? maxCheckmarkBunchInPercentage : percent;

                for (int i = 0; i < _checkmarksList.Count; i++)
                {
                    if (i != _checkMarkDragIndex)
                    {
                        // Each other checkmark is placed relative to the dragged one's current
                        // position, so the group follows the pointer while it tightens.
                        _checkmarksList[i].transform.position = _checkmarksList[_checkMarkDragIndex].transform.position + Vector3.Lerp(_initialCheckmarksPositions[i] - _initialCheckmarksPositions[_checkMarkDragIndex], Vector2.zero, percent);
                    }
                }
            }
        }

        private void ResetProgress()
        {
            choosePathUI.ExitProgressResetView();

            for (int i = 0; i < _transformsList.Count; i++)
            {
                // Checkmarks are hidden and each element's progress is reset before the items
                // animate back with the reset trigger.
                _checkmarksList[i].SetActive(false);
                _transformsList[i].GetComponent<PathElement>().ResetProgress(true, false);
            }

            TrackingDBIX.Instance.TrackCustomResetModelProgression();
            ExitProgressResetAnimation(ANIM_RESET_ALL_PROGRESS);

            HapticFeedback.Vibrate3TimesWeak();
        }
    }
}
