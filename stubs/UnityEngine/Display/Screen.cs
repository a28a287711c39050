// Stand-in for UnityEngine.Screen (Unity engine): the window, 1920x1080 full-screen window unless the game or the host sets it.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;

        public static float dpi => 96f;

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        // For the host (not Unity API): the window size, as a resized window would report it.
        public static void SetSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
