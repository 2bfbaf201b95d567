/*
 * Implements an on/off control whose state is m_On and whose group membership follows its enabled
 * state. OnEnable registers with the serialized group, OnDisable unregisters, and the Group setter
 * moves the switch between groups. Every path that joins a group while the switch is on notifies
 * that group. Set applies the group rule before it raises onValueChanged, so listeners see the
 * final value.
 */
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// An on/off button: a tap flips On. In a SwitchGroup turning one on turns the others off, and
    /// the last one on can only go off when the group allows all off.
    /// </summary>
    [AddComponentMenu("UI/Switch", 33)]
    public class Switch : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// Serializable so listeners can be bound in the inspector.
        /// </summary>
        [Serializable]
        public class SwitchEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private SwitchGroup m_Group;
        [SerializeField]
        private bool m_On;

        public SwitchEvent onValueChanged = new SwitchEvent();

        public SwitchGroup Group
        {
            get
            {
                return this.m_Group;
            }
            set
            {
                this.SetSwitchGroup(value, true);
            }
        }

        public bool On
        {
            get
            {
                return this.m_On;
            }
            set
            {
                this.Set(value, true);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Passes false because m_Group already holds the serialized group; only the
            // registration is redone.
            this.SetSwitchGroup(this.m_Group, false);
        }

        protected override void OnDisable()
        {
            if (this.m_Group != null)
            {
                this.m_Group.UnregisterSwitch(this);
            }
            base.OnDisable();
        }

        private void SetSwitchGroup(SwitchGroup newGroup, bool setMemberValue)
        {
            if (this.m_Group != null)
            {
                this.m_Group.UnregisterSwitch(this);
            }
            if (setMemberValue)
            {
                this.m_Group = newGroup;
            }
            // An inactive switch keeps the group reference but does not register until OnEnable
            // runs.
            if (newGroup != null && this.IsActive())
            {
                newGroup.RegisterSwitch(this);
                if (this.m_On)
                {
                    newGroup.NotifySwitchOn(this);
                }
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            // Setting the current value does nothing and raises no callback.
            if (this.m_On == value)
            {
                return;
            }
            this.m_On = value;
            // The group rule applies only while the group and the switch are both active.
            if (this.m_Group != null && this.m_Group.isActiveAndEnabled && this.IsActive())
            {
                // Turning on always notifies the group. Turning off is undone when AnySwitchesOn
                // reports false and the group disallows all off: the only switch that is on stays
                // on, and onValueChanged reports true.
                if (this.m_On || (!this.m_Group.AnySwitchesOn() && !this.m_Group.AllowSwitchOff))
                {
                    this.m_On = true;
                    this.m_Group.NotifySwitchOn(this);
                }
            }
            if (sendCallback)
            {
                this.onValueChanged.Invoke(this.m_On);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button toggles; a null eventData passes this check.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (!this.IsActive() || !this.IsInteractable())
            {
                return;
            }
            // Goes through the property so the group rule and the callback both apply.
            this.On = !this.On;
        }
    }
}
