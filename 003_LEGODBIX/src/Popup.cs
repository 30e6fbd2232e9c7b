/*
 * Handles one animated modal popup. The manager instantiates it and calls Create, which uses
 * localized terms from PopupData, or CreateCustom, which uses raw text; both leave the object
 * hidden. The manager then calls Setup to attach the close action, discard action and callback,
 * and finally Show. Show enables input and plays Animate forward. Close, wired to the confirm
 * button, plays it in reverse. After the reverse animation the callback, the close action, an
 * optional cooldown wait and then the discard action run in that order. ClearMessagesQueue mirrors
 * the optional toggle and is read by the manager when the popup closes.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    public class Popup : MonoBehaviour
    {

        #region Properties

        public bool ClearMessagesQueue { get; private set; } = false;
        public PopupManager.ErrorPopup Type { get; private set; }
        public Action Callback { get { return _callback; } }

        #endregion

        #region Private Fields

        // Bools
        private bool _cooldown;

        // Floats
        private float _screenHeight;
        /// <summary>
        /// Zero when the data disables cooldown, and always zero for custom popups, so the wait
        /// after closing is then a zero-second WaitForSeconds.
        /// </summary>
        private float _cooldownTime;

        // Objects
        private PopupData _popupData;
        private Action<Popup> _closeAction;
        private Action<Popup> _discardAction;
        private Action _callback;
        private CanvasGroup _canvasGroup;

        [SerializeField] private Button confirmButton = null;
        [SerializeField] private Localize confirmLocalize = null;
        [SerializeField] private Localize title = null;
        [SerializeField] private Localize description = null;
        [SerializeField] private Image image = null;

        // Background
        [Header("Background")]
        [SerializeField] private Image backgroundImage = null;
        [SerializeField] private Color startColor;
        [SerializeField] private Color endColor;

        // Timing
        [Header("Timings")]
        [SerializeField] private float enterTime;
        [SerializeField] private float exitTime;

        // Animation
        [Header("Animation")]
        [SerializeField] private RectTransform popupPanel = null;
        /// <summary>
        /// Both curves are evaluated with t in 0..1. Movement scales the screen height, and scale
        /// is applied uniformly.
        /// </summary>
        [SerializeField] private AnimationCurve movementCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private AnimationCurve scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField] private Toggle clearMessageQueueToggle = null;

        /// <summary>
        /// Sentinel ConfirmTerm values: NONE hides the confirm button, and CUSTOM shows it without
        /// changing its localize term.
        /// </summary>
        const string NONE = "NONE";
        const string CUSTOM = "CUSTOM";
        #endregion

        #region Popup Setup

        public void Create(PopupData popupData, PopupManager.ErrorPopup type, float cooldownTime, float screenHeight)
        {
            _popupData = popupData;
            _cooldownTime = popupData.UsesCooldown ? cooldownTime : 0.0f;
            _screenHeight = screenHeight;

            Type = type;

            // Show or hide the confirmation button
            bool showConfirmButton = _popupData.ConfirmTerm != NONE;
            bool isCustomConfirmText = _popupData.ConfirmTerm == CUSTOM;

            confirmButton.gameObject.SetActive(showConfirmButton);
            if (showConfirmButton && !isCustomConfirmText)
            {
                confirmLocalize.SetTerm(_popupData.ConfirmTerm);
            }

            image.gameObject.SetActive(_popupData.Image != null);
            if (_popupData.Image != null)
            {
                image.sprite = _popupData.Image;
                image.preserveAspect = true;
            }

            title.SetTerm(_popupData.Title);
            description.SetTerm(_popupData.Description);

            // Clearing first keeps a reused popup from stacking several Close handlers, each of
            // which would start its own exit animation.
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(Close);

            if (clearMessageQueueToggle)
            {
                clearMessageQueueToggle.onValueChanged.RemoveAllListeners();
                // The flag follows the toggle live, so its value at the moment the popup closes
                // decides whether the manager clears its queue.
                clearMessageQueueToggle.onValueChanged.AddListener(x => ClearMessagesQueue = x);
            }

            // Objects are created hidden
            gameObject.SetActive(false);
        }

        public void CreateCustom(PopupData popupData, PopupManager.ErrorPopup type, string descriptionText, string buttonText, float screenHeight)
        {
            _popupData = popupData;
            _cooldownTime = 0.0f;
            _screenHeight = screenHeight;

            Type = type;

            image.gameObject.SetActive(_popupData.Image != null);
            if (_popupData.Image != null)
            {
                image.sprite = _popupData.Image;
                image.preserveAspect = true;
            }

            // Writes text directly into the TextMeshPro components instead of setting terms. The
            // title and the confirm button's active state are left as the prefab has them.
            confirmLocalize.GetComponent<TMPro.TextMeshProUGUI>().text = buttonText;
            description.GetComponent<TMPro.TextMeshProUGUI>().text = descriptionText;

            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(Close);

            if (clearMessageQueueToggle)
            {
                clearMessageQueueToggle.onValueChanged.RemoveAllListeners();
                clearMessageQueueToggle.onValueChanged.AddListener(x => ClearMessagesQueue = x);
            }

            // Objects are created hidden
            gameObject.SetActive(false);
        }

        /// <summary>
        /// These values are read only when the exit animation ends, so calling Setup again before
        /// Close replaces what runs then.
        /// </summary>
        public void Setup(Action<Popup> closeAction, Action<Popup> discardAction, Action callback, bool cooldown)
        {
            _closeAction = closeAction;
            _discardAction = discardAction;
            _callback = callback;
            _cooldown = cooldown;
        }

        public void Show()
        {
            gameObject.SetActive(true);

            // The CanvasGroup is fetched on the first Show and cached; the exit path later uses it
            // to stop blocking input.
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }

            _canvasGroup.blocksRaycasts = true;

            StartCoroutine(Animate(enterTime, true));
        }

        public void Close()
        {
            StartCoroutine(Animate(exitTime, false));
        }

        #endregion

        #region Animation

        IEnumerator Animate(float duration, bool enter)
        {
            // Uses Time.time, so the animation follows scaled game time.
            float start = Time.time;
            float elapsed = 0.0f;

            // Exit swaps the colours so the background fades back to startColor.
            Color startC = enter ? startColor : endColor;
            Color endC = enter ? endColor : startColor;

            // The loop runs at least once, so with a duration of zero the final colour, position
            // and scale are still applied.
            do
            {
                elapsed = Time.time - start;
                // A zero duration jumps straight to t = 1 instead of dividing by zero.
                float t = duration > 0.0f ? Mathf.Clamp01(elapsed / duration) : 1.0f;

                // Color interpolation
                backgroundImage.color = Color.Lerp(startC, endC, t);

                // Movement interpolation
                t = enter ? t : 1.0f - t;

                // Equals screenHeight × (1 - curve(t)). With a linear curve and a height of 1080,
                // t = 0.25 gives 810, and t = 1 gives 0, the resting position.
                float yPos = _screenHeight - (_screenHeight * movementCurve.Evaluate(t));
                popupPanel.anchoredPosition = new Vector2(popupPanel.anchoredPosition.x, yPos);

                // Scale interpolation
                float scale = scaleCurve.Evaluate(t);
                popupPanel.localScale = new Vector3(scale, scale, scale);

                // Waits one frame per step, so the final state is applied on the frame when
                // elapsed reaches the duration.
                yield return null;
            } while (elapsed < duration);

            // When closing the panel
            if (!enter)
            {
                // Each action is cleared after use so a popup that is shown again does not repeat
                // a callback from an earlier Setup.
                Callback?.Invoke();
                _callback = null;

                // The manager passes PopupClosed here, which removes this popup from its queue and
                // shows the next one before this popup is hidden or discarded.
                _closeAction?.Invoke(this);
                _closeAction = null;

                _canvasGroup.blocksRaycasts = false;

                if (_cooldown)
                {
                    // Only popups set up with cooldown wait here, for _cooldownTime seconds,
                    // before being discarded.
                    yield return new WaitForSeconds(_cooldownTime);
                }

                // Without a discard action the popup just deactivates itself.
                if (_discardAction != null)
                {
                    _discardAction.Invoke(this);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }

        #endregion
    }
}
