// Stand-in's own helper for UnityEngine.Object.Instantiate: clones an object tree, copying serialized
// fields and pointing references into the original tree at the cloned parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // IsNotSerialized/Serializable flags are exactly what is needed here
namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const int MaxDepth = 10;
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot is null)
            {
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            EngineLoop.Suspend();
            GameObject root;
            try
            {
                root = CreateShell(sourceRoot, null, map, sources);
                root.name = sourceRoot.name + "(Clone)";
                foreach (Component source in sources)
                {
                    CopyFields(source, map[source], map);
                }
                Transform rootTransform = root._transform;
                if (setPose)
                {
                    rootTransform._localPosition = position;
                    rootTransform._localRotation = rotation;
                }
                if (!(parent is null))
                {
                    if (setPose)
                    {
                        rootTransform.SetParent(parent, true);
                    }
                    else
                    {
                        rootTransform.SetParent(parent, worldPositionStays);
                    }
                }
            }
            finally
            {
                EngineLoop.Resume();
            }
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CreateShell(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> sources)
        {
            GameObject clone = new GameObject(source.name, true);
            clone._activeSelf = source._activeSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            foreach (Component c in source._components)
            {
                if (c._destroyed)
                {
                    continue;
                }
                Component copy = EngineLoop.CreateComponentInstance(c.GetType());
                copy._gameObject = clone;
                clone._components.Add(copy);
                map[c] = copy;
                if (c is Transform t)
                {
                    Transform tc = (Transform)copy;
                    clone._transform = tc;
                    tc._localPosition = t._localPosition;
                    tc._localRotation = t._localRotation;
                    tc._localScale = t._localScale;
                    if (!(parent is null))
                    {
                        tc._parent = parent;
                        parent._children.Add(tc);
                    }
                }
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
                sources.Add(c);
                EngineLoop.ComponentAdded(copy);
            }
            foreach (Transform child in source._transform._children)
            {
                if (!child._destroyed)
                {
                    CreateShell(child._gameObject, clone._transform, map, sources);
                }
            }
            return clone;
        }

        private static bool IsCoreType(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(object);

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            CopyFields(source, target, map, 0);
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                bool stub = t.Assembly == SerializationDefaults.StubAssembly;
                foreach (FieldInfo field in t.GetFields(Flags))
                {
                    if (field.IsStatic || field.IsLiteral || field.IsNotSerialized)
                    {
                        continue;
                    }
                    if (stub ? !SerializationDefaults.IsSerializableType(field.FieldType) : !SerializationDefaults.IsSerialized(field))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            // From this depth on, a nested value is returned as it is, so the clone shares it with
            // the original; Unity's serializer stops at a depth of ten and does not carry the
            // deeper values over.
            if (t.IsPrimitive || t.IsEnum || value is string || depth >= MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth + 1));
                }
                return list;
            }
            if (SerializationDefaults.IsSerializableCustom(t))
            {
                object copy = t.IsValueType ? value : EngineLoop.CreateInstanceOf(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
