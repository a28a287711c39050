// Stand-in for TMPro.TMP_InputField (TextMeshPro): a selectable text field with keyboard focus; SimulateType is the host's typing.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        private static TMP_InputField s_Focused;

        [SerializeField] private string m_Text = "";

        // Unity's default (onFocusSelectAll): focusing the field selects its whole text, so typing replaces it.
        private bool m_AllSelected;

        /// <summary>Host entry: the input field that has keyboard focus, or null.</summary>
        public static TMP_InputField Focused
        {
            get { return s_Focused != null && s_Focused.isFocused ? s_Focused : null; }
        }

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public bool isFocused
        {
            get { return s_Focused == this && IsActive(); }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                m_AllSelected |= s_Focused != this;
                s_Focused = this;
            }
        }

        /// <summary>Host entry: types the characters into the field while it has focus; a backspace removes the last one.</summary>
        public void SimulateType(string input)
        {
            if (!isFocused || !IsInteractable())
            {
                return;
            }

            foreach (char c in input)
            {
                if (m_AllSelected)
                {
                    m_Text = "";
                    m_AllSelected = false;
                    if (c == '\b')
                    {
                        continue;
                    }
                }
                if (c == '\b')
                {
                    if (m_Text.Length > 0)
                    {
                        m_Text = m_Text.Substring(0, m_Text.Length - 1);
                    }
                }
                else
                {
                    m_Text += c;
                }
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (s_Focused == this)
            {
                s_Focused = null;
            }

            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            if (s_Focused == this)
            {
                s_Focused = null;
            }

            base.OnDisable();
        }
    }
}
