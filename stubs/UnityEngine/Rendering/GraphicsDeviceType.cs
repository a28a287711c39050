// Stand-in for UnityEngine.Rendering.GraphicsDeviceType (Unity engine): the graphics API; here there is none.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
