// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): nothing is laid out, so a raycast hits the element the host
// points at (PointerHost) when it lies under this raycaster's canvas: the element, then the parents that draw a graphic.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            GameObject target = PointerHost.Target(eventData.position);
            if (target == null || !target.transform.IsChildOf(transform))
            {
                return;
            }
            resultAppendList.Add(new RaycastResult { gameObject = target });
            for (Transform parent = target.transform.parent; parent != null && parent.IsChildOf(transform); parent = parent.parent)
            {
                if (parent.GetComponent<Graphic>() != null)
                {
                    resultAppendList.Add(new RaycastResult { gameObject = parent.gameObject });
                }
            }
        }
    }
}
