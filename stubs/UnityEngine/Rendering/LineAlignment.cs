// Stand-in for UnityEngine.LineAlignment (Unity engine): which way a line faces.
namespace UnityEngine
{
    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1
    }
}
