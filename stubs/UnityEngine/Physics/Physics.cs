// Stand-in for UnityEngine.Physics (Unity engine): ray casts; no collider here has a shape, so a ray hits nothing.
namespace UnityEngine
{
    public static class Physics
    {
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return 0;
        }
    }
}
