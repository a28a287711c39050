// Stand-in for TMPro.TMP_Text and HorizontalAlignmentOptions (TextMeshPro): the text as set, alignment and text info (its characters and links); draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum HorizontalAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
        [SerializeField] private bool m_isRightToLeft;
        private readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? "";
                if (m_text == value)
                {
                    return;
                }

                m_text = value;
                m_TextInfo.Parse(value);
                TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
            }
        }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return m_HorizontalAlignment; }
            set { m_HorizontalAlignment = value; }
        }

        public bool isRightToLeftText
        {
            get { return m_isRightToLeft; }
            set { m_isRightToLeft = value; }
        }

        public float preferredWidth
        {
            // Always zero in this stub; TextMeshPro measures the laid-out text.
            get { return 0f; }
        }

        public float preferredHeight
        {
            get { return 0f; }
        }

        public TMP_TextInfo textInfo
        {
            get { return m_TextInfo; }
        }

        /// <summary>
        /// Does nothing in this stub; TextMeshPro pushes the changed vertex data to the mesh.
        /// </summary>
        public void UpdateVertexData()
        {
        }
    }
}
