// Stand-in for the UnityEngine.UI layout groups and LayoutRebuilder (Unity UI): keep their settings; no sizes are computed, a
// horizontal group only sets its shown children one unit apart in a row (where the stick's navigation finds them).
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected virtual void LateUpdate()
        {
            int column = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.localPosition = new Vector3(column++, 0f, 0f);
                }
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private int m_ConstraintCount = 2;

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = value; }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
