/*
 * Slides the active children of a horizontal layout in from an offset position when StartAnimation
 * runs. It records each child's laid-out position and disables the HorizontalLayoutGroup so those
 * positions can be animated. It then starts one coroutine per child, staggering the ones near the
 * visible width and placing the rest directly. The first run waits for a delay set by the loading
 * screen's wait event, and later runs wait 0.25 seconds. StopAnimation stops every started
 * coroutine and restores the layout, and AnimationCompleteEvent fires when a chosen item finishes
 * moving.
 */
using LEGO.ModelSDK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ScrollViewContentsAnimator : MonoBehaviour
    {
        [SerializeField] ScrollViewData scrollViewData;
        [SerializeField] CanvasGroup cg_Content;
        [SerializeField] GameObjectLink loadingScreenLink;
        [SerializeField] Canvas parentCanvas;
        public event AnimationCompleteHandler AnimationCompleteEvent;

        HorizontalLayoutGroup _horizontalLayoutGroup;

        List<Vector2> _targetPositions = new List<Vector2>();
        List<RectTransform> _transformList = new List<RectTransform>();
        List<Coroutine> _startedCoroutinesList = new List<Coroutine>();
        float _slideInDelay = 0f;
        float _canvasWidth = 0f;

        void Awake()
        {
            _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            // The first slide-in waits delayRealTime only if the loading screen raises this event;
            // otherwise it starts with the initial delay of 0.
            loadingScreenLink.gameObject.GetComponent<LoadingScreen>().WaitAfterLoadingEvent += new LoadingScreen.WaitAfterLoadingHandler(SetSlideInDelay);
            // This width is the bound for deciding which items are near enough to animate.
            _canvasWidth = parentCanvas.GetComponent<RectTransform>().sizeDelta.x;
        }

        void SetSlideInDelay()
        {
            _slideInDelay = scrollViewData.delayRealTime;
        }

        public void StartAnimation()
        {
            // Stopping first means a restart never leaves two slide-ins moving the same children.
            StopAnimation();
            _startedCoroutinesList.Add(StartCoroutine(SlideInItems()));
        }

        public void StopAnimation()
        {
            for (int i = 0; i < _startedCoroutinesList.Count; i++)
            {
                if (_startedCoroutinesList[i] != null)
                {
                    StopCoroutine(_startedCoroutinesList[i]);
                }
            }

            _startedCoroutinesList.Clear();

            // Re-enabling the layout group and forcing a canvas update puts the children back at
            // their laid-out positions, and the content is shown again.
            _horizontalLayoutGroup.enabled = true;
            Canvas.ForceUpdateCanvases();

            cg_Content.alpha = 1f;
        }

        IEnumerator SlideInItems()
        {
            cg_Content.alpha = 0f;

            _targetPositions.Clear();
            _transformList.Clear();
            // Forcing the layout makes the anchored positions read below the final laid-out ones;
            // only active children count, and count keeps the two lists aligned.
            Canvas.ForceUpdateCanvases();

            int count = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _transformList.Add(transform.GetChild(i).GetComponent<RectTransform>());
                    _targetPositions.Add(_transformList[count++].anchoredPosition);
                }
            }

            for (int i = 0; i < _transformList.Count; i++)
            {
                // The starting x is the target x multiplied by initialOffset.
                _transformList[i].anchoredPosition = new Vector2(_transformList[i].anchoredPosition.x * scrollViewData.initialOffset, _transformList[i].anchoredPosition.y);
            }

            AnimationCompleteHandler finishedEvent = null;
            // Disabled so the layout group doesn't overwrite the positions being animated.
            _horizontalLayoutGroup.enabled = false;
            yield return Utils.WaitCO(_slideInDelay);

            // Later runs use a fixed 0.25 second delay.
            _slideInDelay = 0.25f;
            cg_Content.alpha = 1f;

            for (int i = 0; i < _transformList.Count; i++)
            {
                // An item gets the completion handler when its x minus half its width lies inside
                // the canvas and it is either the last item or the next item starts past the
                // canvas; once set, finishedEvent stays set for every later animated item.
                if ((i == _transformList.Count - 1 && _targetPositions[i].x - _transformList[i].sizeDelta.x * 0.5f < _canvasWidth)
                    || (i + 1 < _transformList.Count && _targetPositions[i].x - _transformList[i].sizeDelta.x * 0.5f < _canvasWidth && _targetPositions[i + 1].x - _transformList[i + 1].sizeDelta.x * 0.5f > _canvasWidth))
                {
                    finishedEvent = AnimationCompleteEvent;
                }

                // Items whose x minus their full width lies inside the canvas play a snap sound
                // and are staggered by itemsDelay; the others get no handler and no wait.
                if (_targetPositions[i].x - _transformList[i].sizeDelta.x < _canvasWidth)
                {
                    DbixApplication.Instance.AudioManager.PlayFrameSnap();
                    _startedCoroutinesList.Add(StartCoroutine(MoveTransform(_transformList[i], _targetPositions[i], finishedEvent)));

                    yield return Utils.WaitCO(scrollViewData.itemsDelay);
                }
                else
                {
                    // MoveTransform applies the same test, so these items skip its loop and jump
                    // to their target.
                    _startedCoroutinesList.Add(StartCoroutine(MoveTransform(_transformList[i], _targetPositions[i])));
                }
            }
        }

        IEnumerator MoveTransform(RectTransform rectTransform, Vector2 targetPosition, AnimationCompleteHandler animationCompleteHandler = null)
        {
            float timer = 0f;
            if (targetPosition.x - rectTransform.sizeDelta.x < _canvasWidth)
            {
                // Each frame x is target x + initialOffset * curve(timer / slideInTime); with
                // slideInTime 0.5 and timer 0.25, the curve is read at 0.5.
                while (timer < scrollViewData.slideInTime)
                {
                    float evaluatedHorizontalPos = scrollViewData.slideInCurve.Evaluate(timer / scrollViewData.slideInTime);
                    rectTransform.anchoredPosition = new Vector2(targetPosition.x + scrollViewData.initialOffset * evaluatedHorizontalPos, targetPosition.y);
                    timer += Time.deltaTime;
                    yield return null;
                }
            }

            // Sets the exact target after the loop, because the last frame's time may stop short
            // of slideInTime.
            rectTransform.anchoredPosition = new Vector2(targetPosition.x, targetPosition.y);

            if (animationCompleteHandler != null)
            {
                // The layout group is re-enabled before the handler is notified, so the layout
                // controls positions again.
                _horizontalLayoutGroup.enabled = true;
                animationCompleteHandler?.Invoke();
            }
        }

        public delegate void AnimationCompleteHandler();
    }
}
