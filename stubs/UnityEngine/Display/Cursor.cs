// Stand-in for UnityEngine.Cursor (Unity engine): the mouse pointer's visibility and image, kept.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        // The image and hotspot last set (null: the system pointer).
        public static Texture2D Texture { get; private set; }

        public static Vector2 Hotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            Hotspot = hotspot;
        }
    }
}
