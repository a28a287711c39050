// Stand-in for UnityEngine.SphereCollider (Unity engine): a ball of the radius around its object's position; the
// data gives one to the prefabs of the world map's selectable models.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            Vector3 toOrigin = ray.origin - transform.position;
            float b = Vector3.Dot(toOrigin, ray.direction);
            float discriminant = b * b - (toOrigin.sqrMagnitude - radius * radius);
            distance = -b - Mathf.Sqrt(Mathf.Max(discriminant, 0f));
            return discriminant >= 0f && distance >= 0f && distance <= maxDistance;
        }
    }
}
