// Stand-in for UnityEngine.ColorUtility (Unity engine): colours as HTML hex strings.
namespace UnityEngine
{
    public static class ColorUtility
    {
        // "RRGGBB", upper case.
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}
