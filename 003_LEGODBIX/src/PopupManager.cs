/*
 * Owns the popup instances and a display queue in which only the first entry is visible.
 * ShowErrorPopup reuses or creates a popup for a type and wires it to PopupClosed and
 * DiscardPopup. It shows the popup at once only when the queue is empty. When the visible popup
 * closes, PopupClosed removes it and shows the next one, or clears everything if the user ticked
 * the clear-queue toggle. _loadedPopups holds every instantiated popup, while _popupQueue holds
 * those waiting or visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    public class PopupManager : MonoBehaviour
    {

        public enum ErrorPopup
        {
            PathNoInternet = 0,
            PathLoadFailed = 1,
            SkuNoInternet = 2,
            SkuLoadFailed = 3,
            UpdateApp = 4,
            Debug = 5,
        }

        #region Public Fields

        public const string PrefabName = "Prefabs/PopupManager";

        public static bool ShowDebugPopups = false;

        /// <summary>
        /// Returns null unless debug popups are enabled, so a null-conditional call through this
        /// property does nothing when they are off.
        /// </summary>
        public PopupManager Debug
        {
            get
            {
                if (!ShowDebugPopups)
                    return null;

                return this;
            }
        }

        #endregion

        #region Private Fields

        [SerializeField] private RectTransform canvas = null;
        [SerializeField] private PopupLinker linker = null;
        /// <summary>
        /// Passed to each popup, but it takes effect only when its PopupData uses cooldown and the
        /// caller asks for cooldown.
        /// </summary>
        [SerializeField] private float popupCooldown = 10.0f;

        List<Popup> _popupQueue = new List<Popup>();
        List<Popup> _loadedPopups = new List<Popup>();

        /// <summary>
        /// When true, discarded popups are destroyed and forgotten. When false, they are only
        /// hidden and stay in _loadedPopups for reuse.
        /// </summary>
        bool _discardOnPopupDismiss = true;

        Action _exitAppAction;

        #endregion

        #region Unity Methods

        void OnDestroy()
        {
            _popupQueue?.Clear();
            _popupQueue = null;

            _loadedPopups?.Clear();
            _loadedPopups = null;

            _exitAppAction = null;
        }

        #endregion

        #region Initialize Popups

        public void Initialize(string culture, bool preload, bool discardOnDismiss, Action exitAppAction)
        {
            _discardOnPopupDismiss = discardOnDismiss;

            _exitAppAction = exitAppAction;

            // Codes are compared in lower case on both sides. Initialize must run before popups
            // are shown so the language is set first.
            SetupI2Loc(culture.ToLowerInvariant());

            if (preload)
            {
                // Preloading creates one popup per enum value, Debug included, so the linker needs
                // an entry for each one.
                ErrorPopup[] allErrorPopup = (ErrorPopup[])Enum.GetValues(typeof(ErrorPopup));
                foreach (ErrorPopup errorPopup in allErrorPopup)
                {
                    CreatePopup(errorPopup);
                }
            }
        }

        void SetupI2Loc(string culture)
        {
            string[] splitLocale = culture.Split('-');
            List<string> cultures = I2.Loc.LocalizationManager.GetAllLanguagesCode();
            for (int i = 0; i < cultures.Count; ++i)
            {
                cultures[i] = cultures[i].ToLowerInvariant();
            }

            // An exact match wins. Otherwise the first code with the same language prefix is used;
            // for example, "en-gb" with only "en-US" available selects "en-us". With no match, the
            // current language stays as it is.
            if (cultures.Contains(culture))
            {
                I2.Loc.LocalizationManager.CurrentLanguageCode = culture;
            }
            else
            {
                foreach (var item in cultures)
                {
                    string[] split = item.Split('-');
                    if (split[0].Equals(splitLocale[0]))
                    {
                        I2.Loc.LocalizationManager.CurrentLanguageCode = item;
                        break;
                    }
                }
            }
        }

        public void ClearQueue()
        {
            // Iterates backwards because DiscardPopup can remove entries from _loadedPopups during
            // the loop.
            for (int i = _loadedPopups.Count - 1; i >= 0; --i)
            {
                DiscardPopup(_loadedPopups[i]);
            }

            _popupQueue.Clear();
        }

        public void ShowErrorPopup(ErrorPopup type, Action callback, bool cooldown)
        {
            // A type already in the queue is ignored, and the new callback is dropped.
            Popup popup = _popupQueue.FirstOrDefault(x => x.Type == type);
            if (popup == null)
            {
                popup = _loadedPopups.FirstOrDefault(x => x.Type == type);
                if (popup == null)
                {
                    popup = CreatePopup(type);
                }

                // A popup still active, for example during its exit animation or cooldown, is not
                // queued again.
                if (!popup.gameObject.activeInHierarchy)
                {
                    popup.Setup(PopupClosed, DiscardPopup, callback, cooldown);
                    // Only an empty queue shows the popup at once. Otherwise PopupClosed shows it
                    // when it reaches the front.
                    if (_popupQueue.Count == 0)
                        popup.Show();

                    _popupQueue.Add(popup);
                }
            }
        }

        public void ShowErrorPopup(ErrorPopup type, bool exitApp, bool cooldown = false)
        {
            // With exitApp set, the stored exit action runs as the popup's callback when it
            // closes.
            Action action = exitApp ? _exitAppAction : null;
            ShowErrorPopup(type, action, cooldown);
        }

        public void ShowDebugPopup(string message = "")
        {
            // Debug popups are never reused: each call creates a new instance, so several can be
            // queued.
            PopupData popupData = linker.GetPopupData(ErrorPopup.Debug);
            Popup popup = Instantiate(popupData.PopupPrefab, transform, false);
            popup.CreateCustom(popupData, ErrorPopup.Debug, message, "Ok", canvas.sizeDelta.y);
            _loadedPopups.Add(popup);
            popup.Setup(PopupClosed, DiscardPopup, null, false);
            if (_popupQueue.Count == 0)
                popup.Show();

            _popupQueue.Add(popup);
        }

        // Navigate Back
        public bool DismissActivePopup()
        {
            // Closes the visible popup at the front of the queue. It returns false when there is
            // nothing to dismiss.
            if (_popupQueue.Count > 0)
            {
                _popupQueue[0].Close();
                return true;
            }

            return false;
        }

        #endregion

        #region Popup Management

        Popup CreatePopup(ErrorPopup type)
        {
            PopupData popupData = linker.GetPopupData(type);
            Popup popup = Instantiate(popupData.PopupPrefab, transform, false);

            popup.Create(popupData, type, popupCooldown, canvas.sizeDelta.y);
            _loadedPopups.Add(popup);

            return popup;
        }

        private void PopupClosed(Popup popup)
        {
            // Runs from the popup's exit animation after the popup's own callback has already been
            // invoked.
            _popupQueue.Remove(popup);
            if (popup.ClearMessagesQueue)
            {
                // Takes the first remaining callback before clearing, so an action such as exiting
                // the app from a queued popup still runs once.
                Action callback = null;
                for (int i = 0; i < _popupQueue.Count; ++i)
                {
                    if (_popupQueue[i].Callback != null)
                    {
                        callback = _popupQueue[i].Callback;
                        break;
                    }
                }
                ClearQueue();
                callback?.Invoke();
            }
            else if (_popupQueue.Count > 0)
            {
                _popupQueue[0].Show();
            }
        }

        private void DiscardPopup(Popup popup)
        {
            // Set by Initialize and true by default.
            if (_discardOnPopupDismiss)
            {
                _loadedPopups.Remove(popup);
                Destroy(popup.gameObject);
            }
            else
            {
                popup.gameObject.SetActive(false);
            }
        }
        #endregion

    }
}
