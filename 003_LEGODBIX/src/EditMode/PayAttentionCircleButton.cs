/*
 * A delete control for one attention circle. It raises an event that passes itself, so one handler
 * can serve many buttons and tell which one was clicked. It also sets its label and switches off
 * the ToggleC on its own GameObject.
 */
using LEGO.DBIX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class PayAttentionCircleButton : MonoBehaviour
    {
        public delegate void FocusCircleDeleteClickedHandler(PayAttentionCircleButton button);
        public event FocusCircleDeleteClickedHandler FocusCircleDeleteClickedEvent;
        
        [SerializeField] private TextMeshProUGUI textMesh;
        [SerializeField] private Button deleteButton;

        private void Awake()
        {
            deleteButton.onClick.AddListener(DeleteButtonClicked);
        }

        public void DeleteButtonClicked()
        {
            FocusCircleDeleteClickedEvent?.Invoke(this);
        }
        
        public void SetButtonText(string txt)
        {
            textMesh.text = txt;
        }

        /// <summary>
        /// Expects a ToggleC component on the same GameObject as this button.
        /// </summary>
        public void DeselectButton()
        {
            GetComponent<ToggleC>().ToggleOn(false);
        }
    }
}
