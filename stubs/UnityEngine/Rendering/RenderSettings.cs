// Stand-in for UnityEngine.RenderSettings (Unity engine): scene fog and ambient light settings, kept.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color fogColor { get; set; }
        public static Color ambientLight { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
