/*
 * Manages the list of line buttons. It creates and numbers buttons inside a ToggleGroupC and turns
 * create, clone, delete and select actions into events that carry the affected button, which
 * LineDesignerContentCreator uses as the key for each line. Create and clone raise their event
 * before highlighting the new button, so a listener can register the line before it is selected.
 * Labels follow sibling order, so deletion and Clear rearrange or detach children to keep the
 * numbering starting at 1.
 */
using LEGO.ModelSDK;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LEGO.DBIX.EditMode
{
    public class LinesManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Button createLine;
        [SerializeField] private Button deleteLine;
        [SerializeField] private Button cloneLine;
        [SerializeField] private GameObject linesButtonsContainer;
        [Header("Prefabs")]
        [SerializeField] private GameObject lineButtonPrefab;

        private ToggleGroupC _toggleGroup;
        
        public delegate void CreateLineHandler(GameObject button);
        public event CreateLineHandler CreateLineEvent;
        
        public delegate void DeleteLineHandler(GameObject button);
        public event DeleteLineHandler DeleteLineEvent;
        
        public delegate void CloneLineHandler(GameObject button);
        public event CloneLineHandler CloneLineEvent;
        
        public delegate void SelectLineHandler(GameObject button);
        public event SelectLineHandler SelectLineEvent;
        
        private void Awake()
        {
            _toggleGroup = GetComponent<ToggleGroupC>();
        }

        private void Start()
        {
            createLine.onClick.AddListener(CreateCallback);
            deleteLine.onClick.AddListener(DeleteCallback);
            cloneLine.onClick.AddListener(CloneCallback);
        }

        private void OnDestroy()
        {
            createLine.onClick.RemoveAllListeners();
            deleteLine.onClick.RemoveAllListeners();
            cloneLine.onClick.RemoveAllListeners();
        }

        private void CreateCallback()
        {
            var button = CreateButton();
            // Listeners receive the button before it is highlighted, so a model can be attached to
            // it first.
            CreateLineEvent?.Invoke(button);
            HighlightLineButton(button.GetComponent<ToggleC>());
        }

        public void HighlightLineButton(ToggleC lineButton)
        {
            _toggleGroup.Select(lineButton);
        }
        
        public GameObject CreateButton()
        {
            var button = Instantiate(lineButtonPrefab, linesButtonsContainer.transform);
            button.GetComponentInChildren<TextMeshProUGUI>().text = $"Line {button.transform.GetSiblingIndex() + 1}";
            
            _toggleGroup.RegisterToggle(button.GetComponent<ToggleC>());

            // Captures this button so the select event names it. The event fires only when the
            // toggle turns on, not when it turns off.
            void OnPointChanged(bool on)
            {
                if (on)
                {
                    SelectLineEvent?.Invoke(button);
                }
            }
            
            button.GetComponent<ToggleC>().onValueChanged.AddListener(OnPointChanged);

            return button;
        }

        private void CloneCallback()
        {
            var button = CreateButton();
            CloneLineEvent?.Invoke(button);
            HighlightLineButton(button.GetComponent<ToggleC>());
        }
        
        private void DeleteCallback()
        {
            var registeredButtons = _toggleGroup.RegisteredToggles();
            // At least one line is always kept: with one or no registered buttons, the delete is
            // refused.
            if (registeredButtons.Count <= 1)
            {
                LEGOLogger.LogWarning("Unable to delete line");
                return;
            }

            var selectedButtons = _toggleGroup.ActiveToggles();
            // Only the first active toggle is deleted.
            var toggle = selectedButtons.Count > 0 ? selectedButtons[0] : null;
                
            if (toggle != null)
            {
                _toggleGroup.UnregisterToggle(toggle);
                toggle.gameObject.SetActive(false);
                toggle.gameObject.transform.SetAsLastSibling();
                
                DeleteLineEvent?.Invoke(toggle.gameObject);
                // Destroy takes effect at the end of the frame, which is why the button was moved
                // to the last slot first.
                Destroy(toggle.gameObject);
                
                foreach (var t in _toggleGroup.RegisteredToggles())
                {
                    t.GetComponentInChildren<TextMeshProUGUI>().text = $"Line {t.transform.GetSiblingIndex() + 1}";
                }
            }
        }

        public void Clear()
        {
            _toggleGroup.Clear();
            foreach (Transform child in linesButtonsContainer.transform)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
            linesButtonsContainer.transform.DetachChildren();
        }
    }
}
