/*
 * Represents one scene brick in a list. Init stores the brick and a menu position, then shows the
 * brick's Id and current visibility. The toggle and the restore button are passed on as events
 * that carry this button, so listeners can read SceneBrick and ContextualMenuPos back from it.
 */
using LEGO.ModelSDK.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace LEGO.DBIX.EditMode
{
    public class BrickVisibilityButton : MonoBehaviour
    {
        public delegate void VisibilityButtonUIClickedHandler(BrickVisibilityButton focusObj, bool on);
        public delegate void VisibilityRestoreButtonClickedHandler(BrickVisibilityButton button);
        public event VisibilityButtonUIClickedHandler VisibilityButtonUIClickedEvent;
        public event VisibilityRestoreButtonClickedHandler VisibilityRestoreButtonEvent;
        [FormerlySerializedAs("textMesh"), SerializeField] private TextMeshProUGUI brickIdText;
        [SerializeField] private TextMeshProUGUI brickStateText;
        [SerializeField] private ToggleC toggler;
        [SerializeField] private Button restoreVisibilityButton;
        
        public SceneBrick SceneBrick { get; private set; }
        public Vector3 ContextualMenuPos { get; private set; }

        private void Awake()
        {
            // The restore listener is attached in Awake, so it works even before Init runs.
            restoreVisibilityButton.onClick.AddListener(DeleteButtonClicked);
        }

        private void DeleteButtonClicked()
        {
            VisibilityRestoreButtonEvent?.Invoke(this);
        }

        public void Init(SceneBrick brick, Vector3 contextualMenuPos)
        {
            SceneBrick = brick;
            ContextualMenuPos = contextualMenuPos;
            toggler.onValueChanged.AddListener(ButtonCallback);
            brickIdText.text = SceneBrick.Id;
            UpdateState();
        }

        /// <summary>
        /// Needs Init to have set SceneBrick first. The label does not follow the brick by itself,
        /// so call this again after the brick's visibility changes.
        /// </summary>
        public void UpdateState() => brickStateText.text = SceneBrick.Visibility.ToString();

        private void ButtonCallback(bool on) => VisibilityButtonUIClickedEvent?.Invoke(this, on);
    }
}
