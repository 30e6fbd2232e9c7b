/*
 * Pairs a highlight image on this object with a toggle button placed in a separate UI container.
 * Init hides the child named HighlightImage, builds the button from a prefab, registers it with
 * the container's ToggleGroupC and selects it. Toggling the button shows or hides the highlight
 * and raises FocusButtonClickedEvent, and the button's delete click is raised again with this
 * circle attached. Init must run before the other members, and destroying the circle also destroys
 * its button.
 */
using LEGO.DBIX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class PayAttentionFocusAreaCircle : MonoBehaviour
    {
        public delegate void FocusButtonUIClickedHandler(PayAttentionFocusAreaCircle focusObj, bool on);

        public event FocusButtonUIClickedHandler FocusButtonClickedEvent;

        public delegate void FocusCircleDeleteClickedHandler(PayAttentionCircleButton button, PayAttentionFocusAreaCircle circle);

        public event FocusCircleDeleteClickedHandler FocusCircleDeleteClickedEvent;

        private GameObject _highlightObject;

        private PayAttentionCircleButton _focusAreaButton;

        public void Init(GameObject focusAreaContainer, GameObject focusAreaCircleUIPrefab)
        {
            _highlightObject = transform.Find("HighlightImage").gameObject;
            _highlightObject.SetActive(false);

            var button = CreateFocusAreaButton(focusAreaContainer, focusAreaCircleUIPrefab);
            _focusAreaButton = button.GetComponent<PayAttentionCircleButton>();
            _focusAreaButton.FocusCircleDeleteClickedEvent += FocusDeleteButtonCallback;
        }

        private void FocusDeleteButtonCallback(PayAttentionCircleButton button)
        {
            FocusCircleDeleteClickedEvent?.Invoke(button, this);
        }

        private void FocusButtonCallback(bool on)
        {
            _highlightObject.SetActive(on);
            FocusButtonClickedEvent?.Invoke(this, on);
        }

        public void DeselectFocusArea()
        {
            _highlightObject.SetActive(false);
            _focusAreaButton.DeselectButton();
        }

        private GameObject CreateFocusAreaButton(GameObject container, GameObject uiButtonPrefab)
        {
            // The button is parented with its world position kept and then given unit scale, so
            // the container's scale neither shrinks nor enlarges it.
            var buttonUI = UnityEngine.Object.Instantiate(uiButtonPrefab);
            var toggle = buttonUI.GetComponent<ToggleC>();
            buttonUI.transform.SetParent(container.transform);
            buttonUI.transform.localScale = Vector3.one;
            toggle.onValueChanged.AddListener(FocusButtonCallback);

            var toggleGroup = container.GetComponent<ToggleGroupC>();
            toggleGroup.RegisterToggle(toggle);
            toggleGroup.Select(toggle);

            return buttonUI;
        }

        private void OnDestroy()
        {
            // The button lives in another container, so it is destroyed explicitly when the circle
            // goes.
            if (_focusAreaButton != null)
            {
                Destroy(_focusAreaButton.gameObject);
            }
        }
    }
}
