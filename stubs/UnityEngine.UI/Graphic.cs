// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and VertexHelper (Unity UI): colour and rect of a drawn UI element; draws nothing.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        private Color m_CrossFadeColor = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            // Takes the target at once and ignores duration; Unity tweens the CanvasRenderer
            // colour over time.
            m_CrossFadeColor = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, m_CrossFadeColor.a);
        }

        // The mesh a graphic would draw; nothing is drawn here.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }
    }

    // The vertices of a UI mesh being built; nothing is drawn here, so it holds none.
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
