/*
 * Manages the ordered list of point buttons for the current line. A button's sibling order in the
 * container is the point's order in the line, and its toggle state is its selection. Button clicks
 * become create, delete, select and reorder events, which LineDesignerContentCreator handles by
 * updating the 3D markers and redrawing. Deleted or cleared buttons are deactivated before they
 * are destroyed, and GetButtonsInOrder skips inactive children, so callers don't see a button that
 * is being removed.
 */
using LEGO.ModelSDK;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class PointsManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Button createPoint;
        [SerializeField] private Button deletePoint;
        [SerializeField] private Button moveUpButton;
        [SerializeField] private Button moveDownButton;
        [SerializeField] private GameObject pointsButtonsContainer;
        [Header("Prefabs")]
        [SerializeField] private GameObject pointButtonPrefab;
        
        private ToggleGroupC _toggleGroup;
        
        public delegate void AddPointHandler(GameObject button);
        public event AddPointHandler CreatePointEvent;
        
        public delegate void DeletePointHandler(GameObject button);
        public event DeletePointHandler DeletePointEvent;
        
        public delegate void SelectPointHandler(GameObject button, bool on);
        public event SelectPointHandler SelectPointEvent;
        
        public delegate void OrderChangedHandler();
        public event OrderChangedHandler OrderChangedEvent;

        private void Awake()
        {
            _toggleGroup = GetComponent<ToggleGroupC>();
        }

        private void Start()
        {
            createPoint.onClick.AddListener(CreateCallback);
            deletePoint.onClick.AddListener(DeleteCallback);
            moveUpButton.onClick.AddListener(MoveUpCallback);
            moveDownButton.onClick.AddListener(MoveDownCallback);
        }

        private void OnDestroy()
        {
            createPoint.onClick.RemoveAllListeners();
            deletePoint.onClick.RemoveAllListeners();
            moveUpButton.onClick.RemoveAllListeners();
            moveDownButton.onClick.RemoveAllListeners();
        }

        private void CreateCallback()
        {
            var button = CreateButton();
            // The event runs before selection, so the marker exists and is positioned before the
            // new point is selected.
            CreatePointEvent?.Invoke(button);
            _toggleGroup.Select(button.GetComponent<ToggleC>());
        }

        public GameObject CreateButton()
        {
            var pointButton = Instantiate(pointButtonPrefab, pointsButtonsContainer.transform);
                
            // All points are deselected before registering, so once CreateCallback selects it, the
            // new point is the only selection.
            _toggleGroup.DeselectAll();
            _toggleGroup.RegisterToggle(pointButton.GetComponent<ToggleC>());
            
            void OnPointChanged(bool on)
            {
                // Fires on both select and deselect, passing the new state.
                SelectPointEvent?.Invoke(pointButton, on);
            }
            pointButton.GetComponent<ToggleC>().onValueChanged.AddListener(OnPointChanged);

            return pointButton;
        }

        private void DeleteCallback()
        {
            var selectedButtons = _toggleGroup.ActiveToggles();
            
            if (selectedButtons != null && selectedButtons.Count > 0)
            {
                foreach (var toggle in selectedButtons)
                {
                    _toggleGroup.UnregisterToggle(toggle);
                    // The button is hidden and moved last before the event, so GetButtonsInOrder
                    // already leaves it out when listeners redraw; Destroy itself waits until the
                    // end of the frame.
                    toggle.gameObject.SetActive(false);
                    toggle.gameObject.transform.SetAsLastSibling();
                    DeletePointEvent?.Invoke(toggle.gameObject);
                    
                    Destroy(toggle.gameObject);
                }
            }
        }

        private void MoveUpCallback()
        {
            var selectedButtons = _toggleGroup.ActiveToggles();
            // Reordering needs exactly one selected point.
            if (selectedButtons.Count != 1)
            {
                LEGOLogger.LogWarning("Only one point can be moved at a certain time");
                return;
            }
            var button = selectedButtons[0];
            if (button.transform.GetSiblingIndex() > 0)
            {
                // Swapping with the previous sibling moves the point one place earlier in the
                // line, for example from index 2 to index 1.
                button.transform.SetSiblingIndex(button.transform.GetSiblingIndex() - 1);
                OrderChangedEvent?.Invoke();
            }
        }

        private void MoveDownCallback()
        {
            var selectedButtons = _toggleGroup.ActiveToggles();
            if (selectedButtons.Count != 1)
            {
                LEGOLogger.LogWarning("Only one point can be moved at a certain time");
                return;
            }
            var button = selectedButtons[0];
            if (button.transform.GetSiblingIndex() < pointsButtonsContainer.transform.childCount - 1)
            {
                button.transform.SetSiblingIndex(button.transform.GetSiblingIndex() + 1);
                OrderChangedEvent?.Invoke();
            }
        }

        public void Clear()
        {
            _toggleGroup.Clear();
            foreach (Transform child in pointsButtonsContainer.transform)
            {
                // Deactivated so that GetButtonsInOrder ignores these buttons until the deferred
                // Destroy completes.
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }
        
        /// <summary>
        /// Returns the active children in sibling order, which is the point order of the line.
        /// </summary>
        public List<GameObject> GetButtonsInOrder()
        {
            var buttons = new List<GameObject>();
            foreach (Transform child in pointsButtonsContainer.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    buttons.Add(child.gameObject);
                }
            }
            
            return buttons;
        }
        
        /// <summary>
        /// Returns the selected buttons as GameObjects, the same keys the content creator uses for
        /// its markers.
        /// </summary>
        public List<GameObject> GetSelectedButtons()
        {
            return _toggleGroup.ActiveToggles().Select(toggle => toggle.gameObject).ToList();
        }
    }
}
