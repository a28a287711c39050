// Stand-in for UnityEngine.Collider (Unity engine): base of the physics shapes that Physics' ray casts hit.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        // The distance along the ray to where it enters the shape, if it does within maxDistance.
        internal abstract bool Raycast(Ray ray, float maxDistance, out float distance);
    }
}
