// Stand-in for Unity's UI selectables (Selectable, Button): interactable state and click events, fired by a tap or by a test.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public virtual bool IsInteractable() => m_Interactable;
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // What a tap on an active, interactable button does.
        public virtual void OnPointerClick(PointerEventData eventData) => Press();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }
}
