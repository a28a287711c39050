// Stand-in for UnityEngine.FullScreenMode (Unity engine): window modes; the numbers are persisted in Settings.ini.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }
}
