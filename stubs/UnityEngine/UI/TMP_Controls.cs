// Stand-in for TextMeshPro's controls (TMP_InputField, TMP_Dropdown), written for this project.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Text field: the text setter validates, limits and shows the text, then fires onValueChanged; a click focuses it, while focused it takes the typed text and Enter submits it; focus fires onSelect/onDeselect/onEndEdit.</summary>
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public OnValidateInput onValidateInput;
        public CharacterValidation characterValidation;
        public ContentType contentType;
        public int characterLimit;
        public bool readOnly;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public int caretPosition;
        [SerializeField] private string m_Text = "";
        private bool m_AllSelected;

        public bool isFocused { get; private set; }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        private void SetText(string value, bool notify)
        {
            var sb = new StringBuilder();
            foreach (char ch in value ?? "")
            {
                if (characterLimit > 0 && sb.Length >= characterLimit) break;
                char c = ch;
                if (onValidateInput != null) c = onValidateInput(sb.ToString(), sb.Length, c);
                else if (characterValidation != CharacterValidation.None) c = Validate(sb.ToString(), c);
                if (c != '\0') sb.Append(c);
            }
            string v = sb.ToString();
            if (v == m_Text) return;
            m_Text = v;
            caretPosition = Mathf.Min(caretPosition, v.Length);
            if (textComponent != null) textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', v.Length) : v;
            if (placeholder != null) placeholder.enabled = v.Length == 0;
            if (notify) onValueChanged.Invoke(v);
        }

        /// <summary>The character kept for the validation kind, or '\0' when refused.</summary>
        private char Validate(string current, char c)
        {
            switch (characterValidation)
            {
                case CharacterValidation.Digit: return char.IsDigit(c) ? c : '\0';
                case CharacterValidation.Integer: return char.IsDigit(c) || (c == '-' && current.Length == 0) ? c : '\0';
                case CharacterValidation.Decimal: return char.IsDigit(c) || (c == '-' && current.Length == 0) || ((c == '.' || c == ',') && current.IndexOfAny(new[] { '.', ',' }) < 0) ? c : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(c) ? c : '\0';
                case CharacterValidation.Name: return char.IsLetter(c) || c == ' ' || c == '\'' || c == '-' ? c : '\0';
                case CharacterValidation.EmailAddress: return char.IsLetterOrDigit(c) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(c) >= 0 ? c : '\0';
                default: return c;
            }
        }

        /// <summary>Focuses the field when it is active and interactable, selecting all its text (onFocusSelectAll), which the next typing replaces.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || isFocused) return;
            isFocused = true;
            m_AllSelected = true;
            caretPosition = m_Text.Length;
            Select();
            onSelect.Invoke(m_Text);
        }

        /// <summary>Ends editing: fires onEndEdit with the text.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            // The clearSelection argument is ignored in this stub, unlike TextMesh Pro, where
            // passing true also clears the text selection when editing ends.
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        /// <summary>The Enter key: fires onSubmit and ends editing.</summary>
        public void Submit()
        {
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

        protected virtual void Update()
        {
            if (!isFocused || readOnly) return;
            if (Input.inputString.Length > 0)
            {
                text = Input.Typed(m_AllSelected ? "" : m_Text);
                caretPosition = m_Text.Length;
                m_AllSelected = false;
            }
            if (Input.EnterPressed) Submit();
        }
    }

    /// <summary>Dropdown: options, the chosen value (clamped, firing onValueChanged) and the caption showing it.</summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public TMP_Text captionText;
        public Image captionImage;
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public bool IsExpanded { get; private set; }

        public int value { get { return m_Value; } set { SetValue(value, true); } }

        private void SetValue(int v, bool notify)
        {
            v = Mathf.Clamp(v, 0, Mathf.Max(0, m_Options.Count - 1));
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }

        /// <summary>Puts the chosen option's text and image into the caption.</summary>
        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null) { captionImage.sprite = data != null ? data.image : null; captionImage.enabled = captionImage.sprite != null; }
        }
        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>
        /// Only sets IsExpanded in this stub, while TextMesh Pro also builds the option list from
        /// the dropdown's template and shows it. Hide here only clears the flag instead of removing
        /// that list.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() { IsExpanded = false; }
    }
}
