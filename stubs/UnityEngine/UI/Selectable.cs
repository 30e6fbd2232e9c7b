// Stand-in for UnityEngine.UI selectables (Selectable, Button, Toggle, Slider, Scrollbar): interactable state gated by
// canvas groups, click and drag handling, values clamped and reported through their events as the engine does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        private bool isPointerInside;
        private bool isPointerDown;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                // Unity also clears the EventSystem selection when a selected object becomes
                // non-interactable; this stub leaves it selected.
                m_Interactable = value;
                if (isActiveAndEnabled)
                    DoStateTransition(currentSelectionState, false);
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                if (isPointerDown)
                    return SelectionState.Pressed;
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    return SelectionState.Selected;
                return isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        /// <summary>
        /// Interactable, and no enabled canvas group above it turns interaction off.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.Allows(gameObject, true);
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            isPointerDown = false;
            isPointerInside = false;
            base.OnDisable();
        }

        /// <summary>
        /// Shows the state; this stand-in draws nothing.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }
    }

    /// <summary>
    /// Unity's Button also presses on a Submit event from keyboard or gamepad; in this stub only a
    /// left click invokes onClick.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private ToggleGroup m_Group;

        /// <summary>The group of which at most one toggle is on; turning this one on turns the others off.</summary>
        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                // When this toggle is on and active, Unity has the new group turn the other
                // toggles off; this setter only moves the toggle between the groups' lists.
                m_Group?.m_Toggles.Remove(this);
                m_Group = value;
                m_Group?.m_Toggles.Add(this);
            }
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            // Unity keeps a grouped toggle on if turning it off would leave no toggle on while
            // allowSwitchOff is false; this stub lets isOn = false turn off the last one.
            if (m_IsOn && group != null)
                group.NotifyToggleOn(this, sendCallback);
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
                return;
            // A click on a grouped toggle that is on is always ignored here, as in Unity with
            // allowSwitchOff false; with allowSwitchOff true, Unity lets the click turn it off.
            if (isOn && group != null)
                return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            InternalToggle();
        }
    }

    /// <summary>
    /// A value between minValue and maxValue, left to right; the fill and handle rects follow it by their anchors, and
    /// a press or drag sets it from the pointer's place along the handle's (or fill's) parent rect.
    /// </summary>
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        private Vector2 m_Offset;

        public RectTransform fillRect { get { return m_FillRect; } }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

        public float minValue
        {
            get { return m_MinValue; }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); UpdateVisuals(); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        private float ClampValue(float input)
        {
            var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            var newValue = ClampValue(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback)
                m_OnValueChanged.Invoke(newValue);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            var nv = normalizedValue;
            // When the fill is an Image of type Filled, Unity sets its fillAmount instead; this
            // stub always moves the x anchors.
            if (m_FillRect != null)
            {
                var anchorMin = m_FillRect.anchorMin;
                var anchorMax = m_FillRect.anchorMax;
                anchorMin.x = 0f;
                anchorMax.x = nv;
                m_FillRect.anchorMin = anchorMin;
                m_FillRect.anchorMax = anchorMax;
            }
            if (m_HandleRect != null)
            {
                var anchorMin = m_HandleRect.anchorMin;
                var anchorMax = m_HandleRect.anchorMax;
                anchorMin.x = anchorMax.x = nv;
                m_HandleRect.anchorMin = anchorMin;
                m_HandleRect.anchorMax = anchorMax;
            }
        }

        private void UpdateDrag(PointerEventData eventData)
        {
            var clickRect = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform;
            if (clickRect == null || clickRect.rect.width <= 0f)
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, out var local))
                return;
            local -= clickRect.rect.position;
            normalizedValue = Mathf.Clamp01((local - m_Offset).x / clickRect.rect.width);
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
                return;
            base.OnPointerDown(eventData);
            // A press on the handle keeps the grab point, so the value does not jump to the pointer.
            m_Offset = Vector2.zero;
            if (m_HandleRect != null && RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position))
            {
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, out var localMousePos))
                    m_Offset = localMousePos;
            }
            else
            {
                UpdateDrag(eventData);
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (MayDrag(eventData))
                UpdateDrag(eventData);
        }
    }

    /// <summary>
    /// A value in 0..1, left to right, with a handle of relative size; dragging moves the value by the pointer's travel
    /// along the handle's parent rect.
    /// </summary>
    public class Scrollbar : Selectable, IDragHandler
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } }

        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); }
        }

        private void Set(float input, bool sendCallback = true)
        {
            var newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback)
                m_OnValueChanged.Invoke(newValue);
        }

        private void UpdateVisuals()
        {
            if (m_HandleRect == null)
                return;
            var movement = m_Value * (1f - m_Size);
            var anchorMin = m_HandleRect.anchorMin;
            var anchorMax = m_HandleRect.anchorMax;
            anchorMin.x = movement;
            anchorMax.x = movement + m_Size;
            m_HandleRect.anchorMin = anchorMin;
            m_HandleRect.anchorMax = anchorMax;
        }

        /// <summary>
        /// Unity places the handle from the pointer's position less the grab point, and it steps
        /// the value toward a press held beside the handle. This stub adds each drag's scaled
        /// delta, and a press beside the handle does nothing.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
                return;
            var container = (m_HandleRect != null ? m_HandleRect.parent : transform) as RectTransform;
            var track = container.rect.width * (1f - m_Size);
            if (track <= 0f)
                return;
            value = m_Value + eventData.delta.x / container.lossyScale.x / track;
        }
    }
}
