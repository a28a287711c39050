// Stand-in for UnityEngine.CursorMode (Unity engine): how a cursor image is drawn.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
