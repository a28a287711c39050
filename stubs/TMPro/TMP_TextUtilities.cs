// Stand-in for TMPro.TMP_TextUtilities (TextMeshPro): link hit-testing; no text is laid out on screen, so no link is hit.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
