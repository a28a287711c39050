// Stand-in for UnityEngine.LineTextureMode (Unity engine): how a texture is laid along a line.
namespace UnityEngine
{
    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1
    }
}
