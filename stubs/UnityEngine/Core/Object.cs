// Stand-in for UnityEngine.Object (Unity engine): base of engine objects; liveness, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId = 1;

        private string _name = "";
        private int _instanceId = _nextInstanceId++;
        internal bool _destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value)
        {
            _name = value;
        }

        public int GetInstanceID() => _instanceId;

        internal Object CloneShallow()
        {
            Object clone = (Object)MemberwiseClone();
            clone._instanceId = _nextInstanceId++;
            clone._destroyed = false;
            return clone;
        }

        internal static bool IsAlive(Object o) => !(o is null) && !o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null && b is null)
            {
                return true;
            }
            if (b is null)
            {
                return !IsAlive(a);
            }
            if (a is null)
            {
                return !IsAlive(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && !IsAlive(this);
        }

        public override int GetHashCode() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go))
            {
                // A target below a parent silently marks its root here, unlike Unity, which logs a
                // warning that DontDestroyOnLoad only works for root GameObjects or components on
                // them.
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object =>
            (T)ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, worldPositionStays, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)ObjectCloner.Clone(original, null, false, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, false, true, position, rotation);

        public static Object Instantiate(Object original) =>
            ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);

        public static Object Instantiate(Object original, Transform parent) =>
            ObjectCloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            ObjectCloner.Clone(original, null, false, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in EngineLoop.FindLive(typeof(T), includeInactive))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in EngineLoop.FindLive(typeof(T), includeInactive))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindLive(type, false))
            {
                return o;
            }
            return null;
        }

        public static Object[] FindObjectsOfType(Type type) => new List<Object>(EngineLoop.FindLive(type, false)).ToArray();
    }
}
