// Stand-in for UnityEngine.UI.ScrollRect, Scrollbar and CanvasUpdate (Unity UI): scroll view references and position; no layout.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout,
        Layout,
        PostLayout
    }

    public class Scrollbar : Selectable
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        private float m_VerticalNormalizedPosition = 1f;

        public RectTransform content
        {
            get { return m_Content; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            // Only stores the clamped value, whereas Unity's setter also moves the content to
            // match.
            set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
        }

        public virtual void Rebuild(CanvasUpdate executing)
        {
        }
    }
}
