// Stand-in for Lean.Pool.LeanPool (Lean Pool): per-prefab pools that reuse despawned clones (deactivated on despawn,
// moved and reactivated on spawn; Instantiate when the pool is empty). Delayed despawns count down in
// LeanPool.Tick(deltaTime), which the frame loop calls each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    public static class LeanPool
    {
        private static readonly Dictionary<GameObject, Stack<GameObject>> Despawned = new Dictionary<GameObject, Stack<GameObject>>();
        private static readonly Dictionary<GameObject, GameObject> PrefabOfClone = new Dictionary<GameObject, GameObject>();
        private static readonly Dictionary<GameObject, float> Delayed = new Dictionary<GameObject, float>();

        public static T Spawn<T>(T prefab, Transform parent = null, bool worldPositionStays = false) where T : Component
        {
            return Spawn(prefab.gameObject, parent, worldPositionStays).GetComponent<T>();
        }

        public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component
        {
            return Spawn(prefab.gameObject, position, rotation, parent).GetComponent<T>();
        }

        public static GameObject Spawn(GameObject prefab, Transform parent = null, bool worldPositionStays = false)
        {
            GameObject clone = TakeDespawned(prefab);
            if (clone == null)
            {
                clone = parent != null ? Object.Instantiate(prefab, parent, worldPositionStays) : Object.Instantiate(prefab);
                PrefabOfClone[clone] = prefab;
                return clone;
            }
            clone.transform.SetParent(parent, worldPositionStays);
            if (!worldPositionStays)
            {
                clone.transform.localPosition = prefab.transform.localPosition;
                clone.transform.localRotation = prefab.transform.localRotation;
            }
            clone.SetActive(true);
            return clone;
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            GameObject clone = TakeDespawned(prefab);
            if (clone == null)
            {
                clone = Object.Instantiate(prefab, position, rotation, parent);
                PrefabOfClone[clone] = prefab;
                return clone;
            }
            clone.transform.SetParent(parent, false);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.SetActive(true);
            return clone;
        }

        public static void Despawn(Component clone, float delay = 0f)
        {
            if (clone != null)
            {
                Despawn(clone.gameObject, delay);
            }
        }

        public static void Despawn(GameObject clone, float delay = 0f)
        {
            if (clone == null)
            {
                return;
            }
            if (delay > 0f)
            {
                Delayed[clone] = delay;
                return;
            }
            Delayed.Remove(clone);
            if (!PrefabOfClone.TryGetValue(clone, out GameObject prefab))
            {
                // A clone that no pool spawned is destroyed silently here, whereas Lean Pool logs
                // a warning before destroying it.
                Object.Destroy(clone);
                return;
            }
            if (!Despawned.TryGetValue(prefab, out Stack<GameObject> pool))
            {
                pool = new Stack<GameObject>();
                Despawned[prefab] = pool;
            }
            if (!pool.Contains(clone))
            {
                // Despawned clones are only deactivated and keep their parent here, whereas Lean
                // Pool moves them under its pool object.
                clone.SetActive(false);
                pool.Push(clone);
            }
        }

        public static void Tick(float deltaTime)
        {
            if (Delayed.Count == 0)
            {
                return;
            }
            List<GameObject> due = new List<GameObject>();
            foreach (GameObject clone in new List<GameObject>(Delayed.Keys))
            {
                Delayed[clone] -= deltaTime;
                if (Delayed[clone] <= 0f)
                {
                    due.Add(clone);
                }
            }
            foreach (GameObject clone in due)
            {
                Delayed.Remove(clone);
                if (clone)
                {
                    Despawn(clone);
                }
            }
        }

        private static GameObject TakeDespawned(GameObject prefab)
        {
            if (Despawned.TryGetValue(prefab, out Stack<GameObject> pool))
            {
                while (pool.Count > 0)
                {
                    GameObject clone = pool.Pop();
                    if (clone)
                    {
                        return clone;
                    }
                    PrefabOfClone.Remove(clone);
                }
            }
            return null;
        }
    }
}
