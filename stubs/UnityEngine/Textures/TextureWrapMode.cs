// Stand-in for UnityEngine.TextureWrapMode (Unity engine): what reading outside a texture returns.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }
}
