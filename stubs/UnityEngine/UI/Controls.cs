// Stand-in for Unity's UI value controls (Slider, ScrollRect, InputField, Dropdown): they hold and clamp their values and raise their change events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>
        /// Only the value and its event are kept here. No fill or handle moves, unlike Unity's
        /// Slider, which updates its visuals whenever the value or range changes.
        /// </summary>
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_PrevPosition;
        bool m_Dragging;
        Vector2 m_Velocity;
        static readonly Vector3[] s_Corners = new Vector3[4];

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Only Clamped is enforced, in MoveContent. Elastic, the default, moves freely here with
        /// no spring back, while Unity pulls overshooting content back in LateUpdate.
        /// </summary>
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // The view's and the content's rects, both in the view's local space.
        void Bounds(out Rect view, out Rect contentBounds)
        {
            view = viewRect.rect;
            contentBounds = view;
            if (m_Content == null) return;
            m_Content.GetWorldCorners(s_Corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < 4; i++)
            {
                Vector2 p = viewRect.InverseTransformPoint(s_Corners[i]);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            contentBounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        float GetNormalized(int axis)
        {
            Bounds(out var view, out var c);
            float hidden = c.size[axis] - view.size[axis];
            if (hidden <= 0) return view.min[axis] > c.min[axis] ? 1 : 0;
            return (view.min[axis] - c.min[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            Bounds(out var view, out var c);
            float hidden = c.size[axis] - view.size[axis];
            float delta = view.min[axis] - value * hidden - c.min[axis];
            var pos = m_Content.anchoredPosition;
            if (Mathf.Abs(delta) > 0.01f)
            {
                pos[axis] += delta;
                m_Content.anchoredPosition = pos;
                m_Velocity[axis] = 0;
            }
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        void MoveContent(Vector2 delta)
        {
            if (m_Content == null) return;
            if (!horizontal) delta.x = 0;
            if (!vertical) delta.y = 0;
            m_Content.anchoredPosition += delta;
            if (movementType == MovementType.Clamped) Clamp();
        }

        void Clamp()
        {
            Bounds(out var view, out var c);
            var pos = m_Content.anchoredPosition;
            for (int axis = 0; axis < 2; axis++)
            {
                float offset = 0;
                if (c.size[axis] <= view.size[axis]) continue;
                if (c.min[axis] > view.min[axis]) offset = view.min[axis] - c.min[axis];
                else if (c.max[axis] < view.max[axis]) offset = view.max[axis] - c.max[axis];
                pos[axis] += offset;
            }
            m_Content.anchoredPosition = pos;
        }

        /// <summary>
        /// Any mouse button drags here, whereas Unity drags only with the left button. The
        /// pointer's screen delta is added straight to the anchored position, and m_Velocity never
        /// moves the content, so there is none of the inertia after release that Unity gives.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { if (IsActive()) { m_Dragging = true; StopMovement(); } }
        public virtual void OnDrag(PointerEventData eventData) { if (m_Dragging && IsActive()) MoveContent(eventData.delta); }
        public virtual void OnEndDrag(PointerEventData eventData) => m_Dragging = false;

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            MoveContent(delta * scrollSensitivity);
        }

        // As in Unity, a change of the content's position is reported once per frame, after the updates.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            var pos = m_Content.anchoredPosition;
            if (pos == m_PrevPosition) return;
            m_PrevPosition = pos;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Content != null) m_PrevPosition = m_Content.anchoredPosition; }
    }

    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_Focused;
        int m_Caret;

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isFocused => m_Focused;
        public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text, true); }
        }

        public string text { get => m_Text; set => SetText(value, true); }

        // Each character goes through onValidateInput ('\0' drops it); the result is cut to characterLimit.
        void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (onValidateInput != null)
            {
                var sb = new StringBuilder(value.Length);
                foreach (var c in value)
                {
                    char v = onValidateInput(sb.ToString(), sb.Length, c);
                    if (v != '\0') sb.Append(v);
                }
                value = sb.ToString();
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) { UpdateLabel(); return; }
            m_Text = value;
            m_Caret = Mathf.Min(m_Caret, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        /// <summary>
        /// Focus is taken at once here, with the caret at the end. Unity only marks the field and
        /// activates it on its next LateUpdate, selecting all the text by default.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            m_Focused = true;
            m_Caret = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }

        // Kept within the options; a change shows the new caption and raises onValueChanged.
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            var data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
        }

        protected override void Start() { base.Start(); RefreshShownValue(); }
    }
}
