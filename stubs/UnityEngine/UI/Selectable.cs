// Stand-in for Unity's UI selectables (Selectable, Button, Toggle, ToggleGroup): interactable state, selection state and click/toggle events, fired by ExecuteEvents, a tap or a test.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Automatic = 3 }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        bool m_PointerInside, m_PointerDown, m_HasSelection;

        public bool interactable
        {
            get => m_Interactable;
            set { if (m_Interactable == value) return; m_Interactable = value; if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null); OnSetProperty(); }
        }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_PointerDown && m_PointerInside) return SelectionState.Pressed;
                if (m_HasSelection) return SelectionState.Selected;
                if (m_PointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }

        protected override void OnEnable() { base.OnEnable(); OnSetProperty(); }
        protected override void OnDisable() { m_PointerInside = m_PointerDown = m_HasSelection = false; base.OnDisable(); }

        void OnSetProperty() => DoStateTransition(currentSelectionState, false);

        // Nothing is drawn: the state is only kept.
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // A null eventData counts as a left-button press here. Unity reads eventData.button,
            // so null throws there; the same holds for OnPointerUp and both OnPointerClick
            // methods.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_PointerDown = true;
            OnSetProperty();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
            OnSetProperty();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; OnSetProperty(); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; OnSetProperty(); }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; OnSetProperty(); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; OnSetProperty(); }
    }

    /// <summary>
    /// Only pointer clicks press this button. Unity's Button also presses on submit events through
    /// ISubmitHandler, which this stub does not implement.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // What a tap on an active, interactable button does.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    /// <summary>
    /// As with Button, only a pointer click flips the toggle here. Unity's Toggle also flips on
    /// submit events.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set { SetToggleGroup(value, true); }
        }

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn) newGroup.NotifyToggleOn(this);
            }
        }

        // In an active group a toggle can be switched off only if the group allows none on; turning one on turns the others off.
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A null toggle, or one not registered here, is ignored silently. Unity's ToggleGroup
            // throws an ArgumentException instead.
            if (toggle == null || !m_Toggles.Contains(toggle)) return;
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        // With switching off not allowed, exactly one toggle stays on.
        void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var on = m_Toggles.Where(t => t.isOn).ToList();
            for (int i = 1; i < on.Count; i++) on[i].isOn = false;
        }

        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
    }
}
