// Stand-in for UnityEngine.Collider (Unity engine): base of the physics shapes; only referenced.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
