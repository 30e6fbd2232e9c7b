/*
 * Centres a chosen item in a horizontal scroll view by moving the content's anchored x, either at
 * once or over about a second. CalculateSizes turns each BaseElement child's rect into the content
 * x that centres it, clamped to the scrollable range. Gotos run as a coroutine guarded by a
 * started flag and a stored handle. Each goto ends by raising GotoItemDoneEvent, which
 * ScrollViewContentsDeleteProgress waits on. Touches in the MAIN zone cancel a goto unless
 * IgnoreScreenTouched is set. Modular paths take positions from ScrollViewContentsModular instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    [RequireComponent(typeof(ScrollRect))]
    [DisallowMultipleComponent]
    public class ScrollViewController : MonoBehaviour
    {
        public delegate void GotoItemCompleteHandler();
        public event GotoItemCompleteHandler GotoItemDoneEvent;

        [SerializeField] private ScrollViewContentsAnimator scrollViewContentsAnimator;
        [SerializeField] private ChoosePathUI choosePathUI;
        
        private ScrollRect _scrollRect;
        private RectTransform _contentRect;
        /// <summary>
        /// Half the viewport width, measured once in Awake and reused for every item position.
        /// </summary>
        private float _viewportCenter;
        private BaseElement[] _items;
        /// <summary>
        /// The content x that would centre each item, kept in the same order as _items.
        /// </summary>
        private float[] _itemPositions;
        private float _scrollContainerWidth;
        private int _currentItem;
        private Coroutine _goToItemCoroutine;
        /// <summary>
        /// True from the point a goto has measured sizes until it finishes. A second goto waits in
        /// GoToItemCoroutine while it is set.
        /// </summary>
        private bool _goToItemStarted;
        private bool _ignoreScreenTouched;

        private void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
            _contentRect = _scrollRect.content;
            _viewportCenter = (_scrollRect.viewport.rect.width) * 0.5f;
        }

        private void OnEnable()
        {
            // Removing before adding keeps repeated enables from subscribing ScreenTouched twice.
            InputManager.Instance.AnyTouchEnterRecognized -= ScreenTouched;
            InputManager.Instance.AnyTouchEnterRecognized += ScreenTouched;
        }

        private void OnDisable()
        {
            InputManager.Instance.AnyTouchEnterRecognized -= ScreenTouched;
        }

        // Used to ignore further screen touches
        public void IgnoreScreenTouched(bool ignore = true)
        {
            _ignoreScreenTouched = ignore;
        }

        public void StopAnimations()
        {
            scrollViewContentsAnimator.StopAnimation();
        }

        public void StopGotoItem(bool screenTouched = false)
        {
            //... stop later execution from delegates
            if (_goToItemCoroutine != null)
            {
                // A cancelled goto still raises GotoItemDoneEvent, so subscribers waiting on its
                // completion are not left hanging.
                StopCoroutine(_goToItemCoroutine);
                _goToItemCoroutine = null;
                _goToItemStarted = false;
                GotoItemDoneEvent?.Invoke();
            }

            // The contents animation keeps running in the progress reset view and when a touch
            // caused the stop.
            if (choosePathUI.CurrentState != ChoosePathUI.State.PROGRESS_RESET_VIEW && !screenTouched)
            {
                scrollViewContentsAnimator.StopAnimation();
            }

            CheckTriggerConfetti();
            choosePathUI.StopLoadingScreenAnimation();
        }

        private void ScreenTouched(InputManager.Zone zone, Vector2 position)
        {
            if (_ignoreScreenTouched)
            {
                return;
            }

            // Touches outside the MAIN zone neither cancel a goto nor change the hints.
            if (!zone.HasFlag(InputManager.Zone.MAIN))
            {
                return;
            }

            StopGotoItem(true);
            choosePathUI.ChangeEducationalHintsState(ChoosePathUI.EducationalHintState.TUC_CARRY_THAT_WEIGHT, false);
            choosePathUI.RestartBackButtonRectTransform();
        }

        public void UpdateItems()
        {
            // GetComponentsInChildren with no argument skips inactive children and returns them in
            // hierarchy order, which becomes the item index order.
            _items = _contentRect.GetComponentsInChildren<BaseElement>();
        }

        public void SetFocusedItem(int itemIndex, bool immediately = false)
        {
            //! Activate Scroll Rect Game Object (fix consecutive calls for this method with immediately = false)
            gameObject.SetActive(true);

            //! DBOX-1348 Set default elasticity after all Current Modular Scroll View Items are fetched from DB
            if (DbixApplication.Instance.IsModularSku())
            {
                // On modular paths, the elasticity is set 0.1 s later through the captured game
                // object.
                var o = gameObject;
                StartCoroutine(Utils.WaitAndActionCo(0.1f, () =>
                {
                    o.GetComponent<ScrollRect>().elasticity = 0.1f;
                }));
            }

            _currentItem = itemIndex;

            // Both handlers are removed before one is added, so exactly one goto is pending for
            // when the contents animation completes.
            scrollViewContentsAnimator.AnimationCompleteEvent -= GotoCurrentItemNow;
            scrollViewContentsAnimator.AnimationCompleteEvent -= GotoCurrentItem;

            if (immediately)
            {
                scrollViewContentsAnimator.AnimationCompleteEvent += GotoCurrentItemNow;
            }
            else
            {
                scrollViewContentsAnimator.AnimationCompleteEvent += GotoCurrentItem;
            }

            //... stop later execution from delegates
            if (_goToItemCoroutine != null)
            {
                StopCoroutine(_goToItemCoroutine);
                _goToItemCoroutine = null;
                _goToItemStarted = false;
                GotoItemDoneEvent?.Invoke();
            }

            //... if moving with animation
            if (!immediately)
            {
                //... MODULAR SKU
                if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
                {
                    // Modular paths start the element group and go to the item at once, without
                    // waiting for the contents animation.
                    var modularScrollItems = scrollViewContentsAnimator.GetComponent<ScrollViewContentsModular>();
                    modularScrollItems.StartElementsGroup(itemIndex);
                    GotoCurrentItemNow();
                    return;
                }

                //... STANDARD SKU
                scrollViewContentsAnimator.StartAnimation();
            }
            //... if moving immediately
            else
            {
                GotoCurrentItemNow();
            }
        }

        public void CalculateSizes()
        {
            // Forcing a canvas update makes the rect sizes and positions read below current for
            // this frame.
            Canvas.ForceUpdateCanvases();
            UpdateItems();
            _scrollRect.StopMovement();

            _scrollContainerWidth = _contentRect.rect.width;
            _itemPositions = new float[_items.Length];

            for (int i = 0; i < _itemPositions.Length; i++)
            {
                _itemPositions[i] = _items[i].RectTransform.anchoredPosition.x + _items[i].RectTransform.sizeDelta.x / 2f;
                _itemPositions[i] = _viewportCenter - _itemPositions[i];
                // A trace: with a viewport 1000 wide (centre 500) and content 3000 wide, an item
                // at x 1200 with width 200 has centre 1300. That gives 500 - 1300 = -800, inside
                // [-2000, 0]. An item at x 0 gives 400, which clamps to 0.
                _itemPositions[i] = Mathf.Clamp(_itemPositions[i], -_scrollContainerWidth + _viewportCenter * 2, 0);
            }
        }

        public float GetCurrentItemModularPosition()
        {
            Canvas.ForceUpdateCanvases();
            _scrollRect.StopMovement();
            var modularScrollView = scrollViewContentsAnimator.GetComponent<ScrollViewContentsModular>();
            return modularScrollView.GetPathElementPositionInModularStructure(_currentItem, _viewportCenter);
        }

        public void ScrollToZero()
        {
            _currentItem = 0;

            //... MODULAR SKU: Reset current element position (10043)
            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                // On modular paths, -1 marks no current item, and GoToItemCoroutine then uses
                // position 0.
                _currentItem = -1;
            }
            
            GotoCurrentItem();
        }

        public void ScrollToItem(int item, bool immediately = false)
        {
            // A request is dropped while a goto is running, as is a negative index.
            if (_goToItemCoroutine != null)
            {
                return;
            }

            if (item < 0)
            {
                return;
            }

            _currentItem = item;

            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                // Modular paths store the index one lower than the requested one.
                _currentItem = item - 1;
            }

            _goToItemCoroutine = StartGoToItem(immediately);

            // A direct request cancels any goto still queued on the contents animation's
            // completion.
            scrollViewContentsAnimator.AnimationCompleteEvent -= GotoCurrentItem;

            scrollViewContentsAnimator.AnimationCompleteEvent -= GotoCurrentItemNow;
        }

        private void GotoCurrentItemNow()
        {
            _goToItemCoroutine = StartGoToItem(true);
            scrollViewContentsAnimator.AnimationCompleteEvent -= GotoCurrentItemNow;
        }

        private void GotoCurrentItem()
        {
            if (_goToItemCoroutine != null)
            {
                return;
            }
            _goToItemCoroutine = StartGoToItem(false);
            scrollViewContentsAnimator.AnimationCompleteEvent -= GotoCurrentItem;
        }

        /// <summary>
        /// Starts a goto and returns its handle, or null when it needed no frame: it has then already ended, and its
        /// own clearing of the handle ran before the handle could be stored.
        /// </summary>
        private Coroutine StartGoToItem(bool immediately)
        {
            // If another goto is still running, the new coroutine stops at its waiting loop. The
            // flag is then still set, so this handle is returned.
            Coroutine routine = StartCoroutine(GoToItemCoroutine(immediately));
            return _goToItemStarted ? routine : null;
        }

        private IEnumerator GoToItemCoroutine(bool immediately = false)
        {
            while (_goToItemStarted)
            {
                yield return null;
            }

            float position = 0;
            CalculateSizes();

            _goToItemStarted = true;

            //... STANDARD SKU: Keep the current item within the loaded elements
            if (!DbixApplication.Instance.IsModularSku())
            {
                // Standard paths clamp the index into the loaded items. Modular paths may keep -1.
                _currentItem = Mathf.Clamp(_currentItem, 0, _items.Length - 1);
            }

            // When the content is no wider than the viewport, or on modular -1, the position stays
            // 0.
            if (_scrollContainerWidth > _viewportCenter * 2 && _currentItem >= 0)
            {
                position = _itemPositions[_currentItem];
            }

            //... MODULAR SKU
            if (DbixApplication.Instance.IsModularSku() && choosePathUI.IsLoadingPaths)
            {
                position = GetCurrentItemModularPosition();
                // The modular position is clamped to the same range CalculateSizes uses for
                // standard items.
                position = Mathf.Clamp(position, -_scrollContainerWidth + _viewportCenter * 2, 0);

                /* If current item's index isn't defined yet (-1),
                 keep positions at the end of Scroll View (too big backgrounds...) */
                if (_currentItem == -1)
                {
                    position = 0;
                }
            }

            if (!DbixApplication.Instance.IsModularSku() && _currentItem == 0)
            {
                position = 0;
            }

            float time = 0;
            if (!immediately)
            {
                // Each frame moves the fraction time of the remaining distance, and time grows by
                // deltaTime. The loop ends after about one second, or once the floored values are
                // within 1 unit.
                while (time < 1 && Mathf.Abs(Mathf.Floor(_contentRect.anchoredPosition.x) - Mathf.Floor(position)) > 1)
                {
                    _contentRect.anchoredPosition = new Vector3(Mathf.Lerp(_contentRect.anchoredPosition.x, position, time), _contentRect.anchoredPosition.y);
                    time += Time.deltaTime;
                    yield return null;
                }
            }
            // The final assignment lands exactly on the target, whichever way the loop ended.
            _contentRect.anchoredPosition = new Vector3(position, _contentRect.anchoredPosition.y);

            CheckTriggerConfetti();
            // The handle is cleared only after the event. A handler that calls ScrollToItem during
            // the event still finds a goto running and is ignored.
            _goToItemStarted = false;
            GotoItemDoneEvent?.Invoke();
            _goToItemCoroutine = null;
        }

        private void CheckTriggerConfetti()
        {
            // Items are null until UpdateItems has run once.
            if (_items == null) return;
            
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i].CheckTriggerConfetti();
            }
        }

        public bool DelegateExists(Action d)
        {
            if (GotoItemDoneEvent == null)
            {
                return false;
            }

            for (int i = 0; i < GotoItemDoneEvent.GetInvocationList().Length; i++)
            {
                // Only the method is compared, not the target instance. A handler on any object
                // with the same method counts as a match.
                if (GotoItemDoneEvent.GetInvocationList()[i].Method == d.Method)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
