// Stand-in for UnityEngine.Physics (Unity engine): ray casts against the colliders of active objects.
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        // The colliders on the layer mask that the ray hits within maxDistance, nearest first, as many as results holds.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = Object.FindObjectsOfType<Collider>()
                .Where(c => (layerMask & (1 << c.gameObject.layer)) != 0)
                .Select(c => (collider: c, hit: c.Raycast(ray, maxDistance, out float distance), distance))
                .Where(h => h.hit)
                .OrderBy(h => h.distance)
                .Take(results.Length)
                .Select(h => new RaycastHit { collider = h.collider })
                .ToArray();
            hits.CopyTo(results, 0);
            return hits.Length;
        }
    }
}
