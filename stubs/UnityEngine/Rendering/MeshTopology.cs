// Stand-in for UnityEngine.MeshTopology (Unity engine): how indices form primitives.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0
    }
}
