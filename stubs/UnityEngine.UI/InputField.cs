// UI stand-in: InputField, and InputFieldBase, the editing it shares with TMPro's TMP_InputField. Selecting the field
// (a click on it, Select) focuses it from the next LateUpdate with all its text selected; while focused it takes typed
// characters (Input.inputString, Tab) through onValidateInput and characterLimit, Backspace, Enter (ends the edit) and
// Escape (restores the text, ends the edit). Leaving the field raises onEndEdit. HostType is the host's typing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class InputFieldBase : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private Color m_SelectionColor = new Color(0.66f, 0.81f, 1f, 0.75f);
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private bool m_AllowInput;
        private bool m_ShouldActivate;
        private int m_Caret;
        private int m_Anchor;
        private string m_OriginalText = "";

        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public OnValidateInput onValidateInput { get; set; }

        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }

        public bool isFocused => m_AllowInput;

        /// <summary>Setting it puts the caret there with nothing selected.</summary>
        public int caretPosition
        {
            get => m_Caret;
            set => m_Caret = m_Anchor = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public void ForceLabelUpdate() { }

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_Caret = Math.Min(m_Caret, value.Length);
            m_Anchor = Math.Min(m_Anchor, value.Length);
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>Focuses the field at the next LateUpdate, as Unity does.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_ShouldActivate = true;
        }

        private void Activate()
        {
            m_ShouldActivate = false;
            if (m_AllowInput || !IsActive() || !IsInteractable()) return;
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_Anchor = 0;
            m_Caret = m_Text.Length;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }

        /// <summary>Ends the edit: the field loses the focus and onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            m_ShouldActivate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_Caret = m_Anchor = 0;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Types one character at the caret (replacing the selection), unless onValidateInput drops it ('\0')
        /// or the field is full; onValueChanged follows each character added.</summary>
        private void Append(char c)
        {
            if (onValidateInput != null) c = onValidateInput(m_Text, m_Caret, c);
            int from = Math.Min(m_Caret, m_Anchor), length = Math.Abs(m_Caret - m_Anchor);
            if (c == '\0' || (m_CharacterLimit > 0 && m_Text.Length - length >= m_CharacterLimit)) return;
            m_Text = m_Text.Remove(from, length).Insert(from, c.ToString());
            m_Caret = m_Anchor = from + 1;
            m_OnValueChanged.Invoke(m_Text);
        }

        private void Backspace()
        {
            int from = Math.Min(m_Caret, m_Anchor), length = Math.Abs(m_Caret - m_Anchor);
            if (length == 0)
            {
                if (from == 0) return;
                from--;
                length = 1;
            }
            m_Text = m_Text.Remove(from, length);
            m_Caret = m_Anchor = from;
            m_OnValueChanged.Invoke(m_Text);
        }

        protected virtual void Update()
        {
            if (!m_AllowInput) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SetText(m_OriginalText, true);
                DeactivateInputField();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                DeactivateInputField();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Backspace)) Backspace();
            if (Input.GetKeyDown(KeyCode.Tab)) Append('\t');
            foreach (char c in Input.inputString)
            {
                if (!char.IsControl(c)) Append(c);
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivate) Activate();
        }

        /// <summary>Host: a user typing into the field: it is selected and focused, its content replaced by the text (each
        /// character through onValidateInput and characterLimit, onValueChanged each time), then left (onEndEdit, deselect).</summary>
        public void HostType(string input)
        {
            if (!IsActive() || !IsInteractable())
            {
                Debug.LogWarning($"HostType: {name} is not active and interactable.");
                return;
            }
            Select();
            Activate();
            m_Anchor = 0;
            m_Caret = m_Text.Length;
            if (m_Text.Length > 0) Backspace();
            foreach (char c in input ?? "") Append(c);
            DeactivateInputField();
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting) es.SetSelectedGameObject(null);
        }
    }

    public class InputField : InputFieldBase { }
}
