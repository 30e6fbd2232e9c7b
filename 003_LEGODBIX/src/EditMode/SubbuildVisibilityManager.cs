/*
 * Maps three toggles onto the SceneBrickVisibility values Ghosted, Hidden and Visible. Whichever
 * toggle turns on raises SubbuildVisibilityChangedEvent with its value, and Init turns on the
 * toggle that matches a stored value.
 */
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class SubbuildVisibilityManager : MonoBehaviour
    {
        public event SubbuildVisibilityChangedHandler SubbuildVisibilityChangedEvent;

        public delegate void SubbuildVisibilityChangedHandler(SceneBrickVisibility visibility);
        
        [SerializeField] private ToggleC visibleToggle;
        [SerializeField] private ToggleC hiddenToggle;
        [SerializeField] private ToggleC ghostedToggle;
        
        private void Start()
        {
            // Listeners are attached in Start, so ToggleOn calls made before this object's Start
            // reach none of the callbacks below.
            visibleToggle.onValueChanged.AddListener(VisibleToggleCallback);
            hiddenToggle.onValueChanged.AddListener(HiddenToggleCallback);
            ghostedToggle.onValueChanged.AddListener(GhostedToggleCallback);
        }

        private void OnDestroy()
        {
            visibleToggle.onValueChanged.RemoveAllListeners();
            hiddenToggle.onValueChanged.RemoveAllListeners();
            ghostedToggle.onValueChanged.RemoveAllListeners();
        }

        public void Init(SceneBrickVisibility visibility)
        {
            // A value other than these three turns no toggle on.
            switch (visibility)
            {
                case SceneBrickVisibility.Ghosted:
                    ghostedToggle.ToggleOn(true);
                    break;
                case SceneBrickVisibility.Hidden:
                    hiddenToggle.ToggleOn(true);
                    break;
                case SceneBrickVisibility.Visible:
                    visibleToggle.ToggleOn(true);
                    break;
            }
        }
        
        private void GhostedToggleCallback(bool on)
        {
            // Off transitions are ignored, so a toggle turning off never raises the event; only
            // the value being turned on is sent.
            if (on)
                SubbuildVisibilityChangedEvent?.Invoke(SceneBrickVisibility.Ghosted);
        }

        private void HiddenToggleCallback(bool on)
        {
            if(on)
                SubbuildVisibilityChangedEvent?.Invoke(SceneBrickVisibility.Hidden);
        }

        private void VisibleToggleCallback(bool on)
        {
            if(on)
                SubbuildVisibilityChangedEvent?.Invoke(SceneBrickVisibility.Visible);
        }
    }
}
