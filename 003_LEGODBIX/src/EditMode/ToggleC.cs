using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    /// <summary>
    /// Edit-mode toggle: a click flips it, a ToggleGroupC decides which toggles stay on, and the
    /// look follows the state as a sprite, a colour or an animator trigger.
    /// </summary>
    public class ToggleC : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ToggleTypeC toggleType = ToggleTypeC.Color;
        [SerializeField] private Image targetImage;
        [SerializeField] private Animator targetAnimator;
        /// <summary>
        /// Indexed by ToggleStateC - 1.
        /// </summary>
        [SerializeField] private Sprite[] stateSprites;
        [SerializeField] private Color[] stateColors;
        [SerializeField] private bool isOn;
        [SerializeField] private bool _interactable = true;

        public ToggleGroupC group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool IsOn => isOn;

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                _interactable = value;
                ApplyState();
            }
        }

        private void OnEnable()
        {
            ApplyState();
        }

        /// <summary>
        /// Goes through the group when there is one, so switching one on switches the others off.
        /// </summary>
        public void ToggleOn(bool on)
        {
            if (group == null)
            {
                internalToggleOn(on);
            }
            else if (on)
            {
                group.Select(this);
            }
            else
            {
                group.Deselect(this);
            }
        }

        /// <summary>
        /// Sets the state without asking the group and raises onValueChanged when the state changes.
        /// </summary>
        public void internalToggleOn(bool on)
        {
            if (isOn == on)
            {
                return;
            }
            isOn = on;
            ApplyState();
            onValueChanged.Invoke(on);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_interactable)
            {
                return;
            }

            // A group without toggle-off keeps its selected toggle on.
            if (isOn && group != null && !group.AllowToggleOff)
            {
                return;
            }

            ToggleOn(!isOn);
        }

        private void ApplyState()
        {
            var state = !_interactable ? ToggleStateC.Disabled : isOn ? ToggleStateC.Selected : ToggleStateC.Normal;
            var index = (int)state - 1;
            switch (toggleType)
            {
                case ToggleTypeC.Sprite:
                    if (targetImage != null && stateSprites != null && index < stateSprites.Length)
                    {
                        targetImage.sprite = stateSprites[index];
                    }
                    break;
                case ToggleTypeC.Color:
                    if (targetImage != null && stateColors != null && index < stateColors.Length)
                    {
                        targetImage.color = stateColors[index];
                    }
                    break;
                case ToggleTypeC.Animation:
                    if (targetAnimator != null && targetAnimator.isActiveAndEnabled)
                    {
                        targetAnimator.SetTrigger(state.ToString());
                    }
                    break;
            }
        }
    }
}
