// Stand-in for UnityEngine.RaycastHit (Unity engine): what a ray cast hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }
}
