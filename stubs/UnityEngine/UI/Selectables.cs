// Stand-in for Unity's UI controls (Selectable, Button, Toggle, ToggleGroup, InputField, ScrollRect), written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
                };
            }
        }
    }

    /// <summary>Base of the controls: interactable state (also switched off by CanvasGroups above), tint of the target graphic, selection.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;
        [SerializeField] private bool m_Interactable = true;
        protected bool isPointerInside, isPointerDown, hasSelection;

        public bool interactable
        {
            get { return m_Interactable; }
            set { if (m_Interactable == value) return; m_Interactable = value; if (!value && hasSelection && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null); ApplyTint(); }
        }

        /// <summary>The target graphic when it is an Image.</summary>
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.GroupsAllowInteraction(transform); }

        protected override void Awake() { if (targetGraphic == null) targetGraphic = Existing<Graphic>(); }
        protected override void OnEnable() { ApplyTint(); }

        /// <summary>Tints the target graphic for the current state, as the ColorTint transition does.</summary>
        protected void ApplyTint()
        {
            // Only ColorTint acts, and the tint is applied at once: fadeDuration is not read,
            // while Unity's Selectable fades over it unless the change is instant.
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            Color c = !IsInteractable() ? colors.disabledColor : isPointerDown ? colors.pressedColor
                : hasSelection ? colors.selectedColor : isPointerInside ? colors.highlightedColor : colors.normalColor;
            targetGraphic.CrossFadeColor(c * colors.colorMultiplier, 0f, true, true);
        }

        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Any mouse button presses here; Unity's Selectable ignores all but the left button in its
        /// pointer down and up handlers.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) { isPointerDown = true; Select(); ApplyTint(); } }
        public virtual void OnPointerUp(PointerEventData eventData) { isPointerDown = false; ApplyTint(); }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; ApplyTint(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; ApplyTint(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; ApplyTint(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; ApplyTint(); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click: invokes onClick when the button is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Null event data counts as a left click here; Unity's Button reads the button from it
            // and so needs it.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        /// <summary>Joining a group registers the toggle; an 'on' toggle turns the others in the group off.</summary>
        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            // A group that does not allow all off keeps its last active toggle on.
            if (!value && m_Group != null && m_Group.isActiveAndEnabled && !m_Group.allowSwitchOff && m_Group.ActiveToggles().All(t => t == this)) return;
            m_IsOn = value;
            if (value && m_Group != null && m_Group.isActiveAndEnabled) m_Group.NotifyToggleOn(this, notify);
            // The graphic switches at once; Unity's Toggle fades it over a short time unless
            // toggleTransition is None.
            if (graphic != null) graphic.CrossFadeAlpha(value ? 1f : 0f, 0f, true);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); } }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

        /// <summary>A click flips the toggle when it is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    /// <summary>Keeps at most one of its toggles on.</summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A toggle outside the group is accepted here; Unity's ToggleGroup throws an
            // ArgumentException for it.
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle || !t.isOn) continue;
                bool keep = allowSwitchOff;
                allowSwitchOff = true;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
                allowSwitchOff = keep;
            }
        }

        public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool keep = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            allowSwitchOff = keep;
        }
    }

    /// <summary>Legacy text field: keeps its text (shown in textComponent), fires onValueChanged and onEndEdit; a click focuses it, and while focused it takes the typed text and Enter ends the edit.</summary>
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public int caretPosition;
        [SerializeField] private string m_Text = "";
        private bool m_Focused, m_AllSelected;

        /// <summary>True while the field takes the typing; taking the focus selects all its text (onFocusSelectAll), which the next typing replaces.</summary>
        public bool isFocused { get { return m_Focused; } private set { m_AllSelected |= value && !m_Focused; m_Focused = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == m_Text) return;
                m_Text = v;
                if (textComponent != null) textComponent.text = v;
                if (placeholder != null) placeholder.enabled = v.Length == 0;
                onValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) { isFocused = true; Select(); } }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; m_AllSelected &= shift; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); isFocused = IsInteractable(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Any button focuses the field here; Unity's InputField reacts only to a left click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

        protected virtual void Update()
        {
            if (!isFocused) return;
            if (Input.inputString.Length > 0)
            {
                text = Input.Typed(m_AllSelected ? "" : m_Text);
                MoveTextEnd(false);
            }
            if (Input.EnterPressed) DeactivateInputField();
        }
    }

    /// <summary>Scroll view: the normalized positions move the content against the viewport.</summary>
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        [SerializeField] private RectTransform m_Viewport;

        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        private RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        private float Hidden(int axis)
        {
            if (content == null || viewRect == null) return 0f;
            return axis == 0 ? content.rect.width - viewRect.rect.width : content.rect.height - viewRect.rect.height;
        }

        // Layout is not computed here: a content that hides nothing keeps the position it is given.
        private Vector2 m_Normalized = new Vector2(0f, 1f);

        /// <summary>0 = left edge shown, 1 = right edge shown.</summary>
        public float horizontalNormalizedPosition
        {
            // When the content hides nothing this returns the last value set; Unity gives 0 or 1
            // from where the content sits against the viewport.
            get { float h = Hidden(0); return h <= 0f || content == null ? m_Normalized.x : -content.anchoredPosition.x / h; }
            set { SetAxis(0, value); }
        }

        /// <summary>1 = top shown, 0 = bottom shown.</summary>
        public float verticalNormalizedPosition
        {
            get { float h = Hidden(1); return h <= 0f || content == null ? m_Normalized.y : 1f - content.anchoredPosition.y / h; }
            set { SetAxis(1, value); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }

        private void SetAxis(int axis, float value)
        {
            if (content == null) return;
            value = Mathf.Clamp01(value);
            float hidden = Mathf.Max(0f, Hidden(axis));
            Vector2 p = content.anchoredPosition, was = normalizedPosition;
            if (axis == 0) { p.x = -value * hidden; m_Normalized.x = value; }
            else { p.y = (1f - value) * hidden; m_Normalized.y = value; }
            content.anchoredPosition = p;
            // The event fires inside the setter here; Unity's ScrollRect reports position changes
            // from its LateUpdate.
            if (normalizedPosition != was) onValueChanged.Invoke(normalizedPosition);
        }

        public void StopMovement() { velocity = Vector2.zero; }
    }
}
