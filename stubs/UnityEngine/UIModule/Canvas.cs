// Stand-in for UnityEngine.Canvas (Unity engine): the root of UI drawing; layout here is never deferred, so forcing an update does nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}
