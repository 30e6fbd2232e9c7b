/*
 * Abstract MonoBehaviour base that shows one popup panel at a time, sliding it between two
 * recorded positions over a fading screen dim. Positions for every panel are recorded once, on the
 * first ShowPopUpPanel call. Showing starts the dim and slide coroutines and enables raycasts on
 * the canvas group only after the slide ends. Button handlers call the callbacks stored in the
 * active SpawnedPopup. Hiding reverses the animation, clears the active popup and then runs the
 * chosen callback. A per-panel timestamp refuses to reopen the same panel within PopupSleepTime
 * unless the caller overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.ModelSDK
{
    public abstract class PopupGUIBase : MonoBehaviour
    {
        /// <summary>
        /// Each panel needs a child named PanelTopBounds with a RectTransform, and its GameObject
        /// name is the key passed to ShowPopUpPanel.
        /// </summary>
        [SerializeField] public GameObject[] AllPopupPanels;

        [SerializeField] private CanvasGroup PopupsCanvasGroup;

        [SerializeField] private AnimationCurve TweenCurve;
        [SerializeField] private float PanelTweenDuration;

        [SerializeField] private float TargetDimAlpha;
        [SerializeField] private float DimDuration;

        [SerializeField] private float PopupSleepTime;

        /// <summary>
        /// While true, DiscardPopup and FirstActionHandler do nothing.
        /// </summary>
        protected bool inputLocked;

        /// <summary>
        /// Keyed by panel name. Each entry holds the panel transform, its position when registered
        /// (Item1) and its slid-in position (Item2).
        /// </summary>
        private Dictionary<string, Tuple<Transform, Tuple<Vector3, Vector3>>> _popupPanels;
        /// <summary>
        /// Time.time at which each panel was last shown, used for the reopen cooldown.
        /// </summary>
        private Dictionary<string, float> _panelSleepTimers;

        // ReSharper disable once InconsistentNaming
        private SpawnedPopup _activePopup;

        private bool _setupDone;

        /// <summary>
        /// Records which panel is shown and the callbacks bound to its first, second and third
        /// actions.
        /// </summary>
        public class SpawnedPopup
        {
            public string panelName;
            public Action firstCallback;
            public Action secondCallback;
            public Action<UnityEngine.Object> thirdCallback;
        }

        public abstract void LocalizePanels(string rootLanguagePath);

        protected virtual void Awake()
        {
            // Both dictionaries are created here, so a subclass overriding Awake must call the
            // base before any popup is shown.
            _popupPanels = new Dictionary<string, Tuple<Transform, Tuple<Vector3, Vector3>>>();
            _panelSleepTimers = new Dictionary<string, float>();
        }

        public void SetupPanels()
        {
            foreach (GameObject popup in AllPopupPanels)
            {
                RectTransform rt = popup.transform.Find("PanelTopBounds").GetComponent<RectTransform>();
                // diff is the panel's offset from its PanelTopBounds child. The slid-in y is
                // -diff.y, with x kept and z forced to 0. For example, a panel at y 400 with
                // bounds at y 900 slides to y 500.
                Vector3 diff = popup.transform.position - rt.position;

                // The indexer overwrites, so two panels with the same name leave only the last one
                // registered.
                _popupPanels[popup.gameObject.name] = new Tuple<Transform, Tuple<Vector3, Vector3>>(popup.transform,
                    new Tuple<Vector3, Vector3>(popup.transform.position,
                        new Vector3(popup.transform.position.x, -diff.y, 0)));
            }
        }

        public Transform ShowPopUpPanel(string panelName, bool ignoreSleepTimer, Action interfaceLockHandler,
            Action first = null, Action second = null, Action<UnityEngine.Object> third = null)
        {
            // Setup runs once, on the first request; panels added to AllPopupPanels afterwards are
            // not registered.
            if (!_setupDone)
            {
                SetupPanels();
                _setupDone = true;
            }

            // With no first callback, closing through the first action runs interfaceLockHandler
            // instead.
            if (first == null)
            {
                first = interfaceLockHandler;
            }

            if (_popupPanels.ContainsKey(panelName))
            {
                if (_activePopup == null)
                {
                    Tuple<Transform, Tuple<Vector3, Vector3>> panelTransform = _popupPanels[panelName];

                    // Example: with PopupSleepTime 2, a panel shown at time 10 can reopen only
                    // after time 12, unless ignoreSleepTimer is set.
                    if (ignoreSleepTimer || !_panelSleepTimers.ContainsKey(panelName) ||
                        Time.time - _panelSleepTimers[panelName] > PopupSleepTime)
                    {
                        _activePopup = new SpawnedPopup()
                        {
                            panelName = panelName,
                            firstCallback = first,
                            secondCallback = second,
                            thirdCallback = third
                        };

                        // The cooldown counts from when the panel was shown, not from when it
                        // closed.
                        _panelSleepTimers[panelName] = Time.time;
                        StartCoroutine(ShowPopUpPanelRoutine());
                    }
                    else
                    {
                        // A refused show, whether from the cooldown or because a popup is already
                        // open, still invokes interfaceLockHandler.
                        interfaceLockHandler?.Invoke();
                    }
                }
                else
                {
                    interfaceLockHandler?.Invoke();
                }

                // The transform is returned even when the show was refused.
                return _popupPanels[panelName].Item1;
            }

            // An unknown name logs an error and returns null.
            LEGOLogger.LogError<MissingMemberException>("Couldn't find popup panel with name -> '{0}'",
                new string[] {panelName});

            return null;
        }

        protected virtual IEnumerator ShowPopUpPanelRoutine()
        {
            // The dim runs alongside the slide, but only the slide is awaited, so raycasts on the
            // popups stay blocked until the panel has arrived.
            StartCoroutine(ScreenDim(true));
            yield return StartCoroutine(SlidePanel(true));

            PopupsCanvasGroup.blocksRaycasts = true;
        }

        private IEnumerator ScreenDim(bool state)
        {
            float elapsed = 0f, elapsedRange = 0f;

            // Requires a ScreenDim child with a RawImage under the popups canvas group.
            RawImage dimImage = PopupsCanvasGroup.transform.Find("ScreenDim").GetComponent<RawImage>();

            float startAlpha = state ? 0 : TargetDimAlpha, targetAlpha = state ? TargetDimAlpha : 0;

            // The dim image catches clicks only while dimming in, blocking input to whatever is
            // behind the popup.
            dimImage.raycastTarget = state;

            // The loop draws one last frame at exactly elapsedRange 1 before it exits, so the
            // alpha ends on its target value.
            while (elapsedRange < 1f)
            {
                elapsedRange = Mathf.Clamp01(elapsed / DimDuration);

                Color tempCol = dimImage.color;
                tempCol.a = Mathf.Lerp(startAlpha, targetAlpha, elapsedRange);
                dimImage.color = tempCol;

                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        public bool DiscardPopup()
        {
            // Discarding closes through FirstActionHandler, so the first callback, or
            // interfaceLockHandler, runs once the hide finishes.
            if (_activePopup != null && !inputLocked)
            {
                FirstActionHandler(true);

                return true;
            }

            return false;
        }

        protected virtual IEnumerator SlidePanel(bool slideIn)
        {
            // Reads the active popup's name, so this must run while _activePopup is set;
            // HidePopUpPanelRoutine clears it only after the slide returns.
            Transform panel = _popupPanels[_activePopup.panelName].Item1;
            Tuple<Vector3, Vector3> bounds = _popupPanels[_activePopup.panelName].Item2;

            float elapsed = 0f, elapsedRange = 0f;

            Vector3 startPos = slideIn ? bounds.Item1 : bounds.Item2, targetPos = slideIn ? bounds.Item2 : bounds.Item1;

            while (elapsedRange < 1f)
            {
                elapsedRange = Mathf.Clamp01(elapsed / PanelTweenDuration);

                // TweenCurve reshapes the linear 0..1 time before the lerp, so the curve alone
                // sets the easing.
                float t = TweenCurve.Evaluate(elapsedRange);
                panel.transform.position = Vector3.Lerp(startPos, targetPos, t);

                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        public virtual void FirstActionHandler(bool closesPopup)
        {
            if (inputLocked)
            {
                return;
            }

            // With closesPopup false, the callback runs and the popup stays open.
            if (closesPopup)
            {
                StartCoroutine(HidePopUpPanelRoutine(_activePopup.firstCallback));
            }
            else
            {
                _activePopup.firstCallback?.Invoke();
            }
        }

        public virtual void SecondActionHandler(bool closesPopup)
        {
            // Unlike FirstActionHandler, this does not check inputLocked.
            if (closesPopup)
            {
                StartCoroutine(HidePopUpPanelRoutine(_activePopup.secondCallback));
            }
            else
            {
                _activePopup.secondCallback?.Invoke();
            }
        }

        public virtual void ThirdActionHandler(UnityEngine.Object someObj)
        {
            // The third action passes an object to its callback and never closes the popup.
            _activePopup.thirdCallback?.Invoke(someObj);
        }

        public IEnumerator HidePopUpPanelRoutine(Action callback)
        {
            StartCoroutine(ScreenDim(false));
            yield return StartCoroutine(SlidePanel(false));

            PopupsCanvasGroup.blocksRaycasts = false;

            // The active popup is cleared before the callback runs, so the callback can open
            // another popup straight away.
            _activePopup = null;

            callback?.Invoke();
        }
    }
}
