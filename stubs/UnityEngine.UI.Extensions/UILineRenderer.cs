// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): the points and thickness of a UI line; draws nothing.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Vector2[] m_Points = new Vector2[0];
        [SerializeField] private float m_LineThickness = 2f;

        public Vector2[] Points
        {
            get { return m_Points; }
            // Only stores the points; Unity UI Extensions also marks the line for redraw.
            set { m_Points = value; }
        }

        public float LineThickness
        {
            get { return m_LineThickness; }
            set { m_LineThickness = value; }
        }
    }
}
