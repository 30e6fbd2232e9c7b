/*
 * Turns clicks on four serialized buttons into four parameterless events (visible, ghosted, hidden
 * and close), and the menu itself acts on nothing else. Button listeners are wired in Start and
 * cleared in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class BrickContextualMenu : MonoBehaviour
    {
        /// <summary>
        /// All four buttons must be assigned in the Inspector, because Start and OnDestroy use each
        /// one without a null check.
        /// </summary>
        [SerializeField] private Button    visibleButton;
        [SerializeField] private Button    ghostButton;
        [SerializeField] private Button    hideButton;
        [SerializeField] private Button    closeButton;

        public delegate void SetVisibleHandler();
        public event         SetVisibleHandler SetVisibleEvent;

        public delegate void SetGhostedHandler();
        public event         SetGhostedHandler SetGhostedEvent;

        public delegate void SetHiddenHandler();
        public event         SetHiddenHandler SetHiddenEvent;

        public delegate void CloseHandler();
        public event         CloseHandler CloseEvent;

        /// <summary>
        /// Because wiring happens in Start, a click before this object's first frame raises no
        /// event.
        /// </summary>
        private void Start()
        {
            visibleButton.onClick.AddListener(OnSetVisibleButton);
            ghostButton.onClick.AddListener(OnSetGhostedButton);
            hideButton.onClick.AddListener(OnSetHiddenButton);
            closeButton.onClick.AddListener(OnCloseButton);
        }

        private void OnDestroy()
        {
            // RemoveAllListeners also drops listeners that other code added to these buttons, not
            // just the ones added in Start.
            visibleButton.onClick.RemoveAllListeners();
            ghostButton.onClick.RemoveAllListeners();
            hideButton.onClick.RemoveAllListeners();
            closeButton.onClick.RemoveAllListeners();
        }

        private void OnSetVisibleButton()
        {
            // The null-conditional call turns a click with no subscriber into a no-op.
            SetVisibleEvent?.Invoke();
        }

        private void OnSetGhostedButton()
        {
            SetGhostedEvent?.Invoke();
        }

        private void OnSetHiddenButton()
        {
            SetHiddenEvent?.Invoke();
        }

        private void OnCloseButton()
        {
            CloseEvent?.Invoke();
        }
    }
}
