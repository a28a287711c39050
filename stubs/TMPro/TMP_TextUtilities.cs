// Stand-in for TMPro.TMP_TextUtilities (TextMeshPro): link hit-testing; no text is laid out on screen, so the link hit
// is the one the host points at on this text (PointerHost).
using UnityEngine;
using UnityEngine.EventSystems;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return PointerHost.Target(position) == text.gameObject ? PointerHost.Link : -1;
        }
    }
}
