// Stand-in for UnityEngine.TextureFormat (Unity engine): pixel layout of a texture; all textures here hold RGBA32.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }
}
