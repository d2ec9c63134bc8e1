// Stand-in for TMPro (TextMeshPro): TMP_InputField holding its text and focus, with its events; the host types and submits through it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        static TMP_InputField focused;

        string m_Text = "";
        int m_CaretPosition;
        TMP_Text m_TextComponent;
        Graphic m_Placeholder;
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        SubmitEvent m_OnSubmit = new SubmitEvent();
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        SelectionEvent m_OnSelect = new SelectionEvent();
        SelectionEvent m_OnDeselect = new SelectionEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }
        internal override void OnCloned(Component source)
        {
            m_OnValueChanged = new OnChangeEvent(); m_OnSubmit = new SubmitEvent(); m_OnEndEdit = new SubmitEvent();
            m_OnSelect = new SelectionEvent(); m_OnDeselect = new SelectionEvent();
        }

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        /// <summary>
        /// Setting this does not redraw the label here, so Password or Pin masking shows only once
        /// the text, text component or placeholder next changes; TMP applies a new content type at
        /// once.
        /// </summary>
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public int caretPosition { get { return m_CaretPosition; } set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); } }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        // What TMP shows: the text (masked for passwords and pins) in the text component, the placeholder while it is empty.
        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void Start() { UpdateLabel(); }

        /// <summary>
        /// Focus is taken at once here, so isFocused is true on return; TMP only requests
        /// activation, which takes effect on its next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable()) return;
            if (focused != null && focused != this) focused.DeactivateInputField();
            focused = this;
            isFocused = true;
            m_CaretPosition = m_Text.Length;
            m_AllSelected = true; // as TMP's default onFocusSelectAll: the first key typed replaces the text
        }
        bool m_AllSelected;

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            if (focused == this) focused = null;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void Select() { base.Select(); ActivateInputField(); }
        public virtual void OnSelect(BaseEventData eventData) { m_OnSelect.Invoke(m_Text); ActivateInputField(); }
        public virtual void OnDeselect(BaseEventData eventData) { DeactivateInputField(); m_OnDeselect.Invoke(m_Text); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        // Host keyboard: types the characters the content type accepts at the caret, then Enter submits and ends editing.
        public void HostType(string input)
        {
            if (readOnly || string.IsNullOrEmpty(input)) return;
            string s = m_AllSelected ? "" : m_Text;
            int caret = m_AllSelected ? 0 : m_CaretPosition;
            m_AllSelected = false;
            foreach (char ch in input)
            {
                if (characterLimit > 0 && s.Length >= characterLimit) break;
                if (!Accepts(s, caret, ch)) continue;
                s = s.Insert(caret, ch.ToString());
                caret++;
            }
            SetText(s, true);
            m_CaretPosition = Mathf.Clamp(caret, 0, m_Text.Length);
        }

        public void HostSubmit()
        {
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        bool Accepts(string s, int pos, char ch)
        {
            switch (contentType)
            {
                case ContentType.IntegerNumber: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !s.Contains("-"));
                case ContentType.DecimalNumber: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !s.Contains("-")) || (ch == '.' && !s.Contains("."));
                case ContentType.Pin: return char.IsDigit(ch);
                case ContentType.Alphanumeric: return char.IsLetterOrDigit(ch);
                default: return !char.IsControl(ch);
            }
        }
    }
}
