// Stand-in's own scene wiring (Unity's scene and prefab files set these references): before the objects of a newly
// built scene or a new clone wake, their components' null serialized references are filled (GUIDE.md "Scenes"):
// a component type gets the single live object of that type, else a new child named after the field carrying it
// (filled in turn); a GameObject a new child; an asset type the single data asset of that type (DataAssets), and an
// engine asset type (art, mixer, font; not an action reference) without one the asset named after the field or a blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class SceneFiller
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConditionalWeakTable<GameObject, object> _made = new ConditionalWeakTable<GameObject, object>();
        private static readonly Dictionary<Type, Type> _concrete = new Dictionary<Type, Type>();

        private static readonly ConditionalWeakTable<Component, HashSet<string>> _keepNull = new ConditionalWeakTable<Component, HashSet<string>>();

        // A reference the scene leaves unset on purpose (the filler skips it).
        public static void KeepNull(Component component, string field)
        {
            _keepNull.GetOrCreateValue(component).Add(field);
        }

        private static readonly HashSet<(Type, string)> _keepNullFields = new HashSet<(Type, string)>();

        // A field the scenes leave unset on every component that has it (type may be an open generic).
        public static void KeepNull(Type type, string field)
        {
            _keepNullFields.Add((type, field));
        }

        private static readonly Dictionary<(Type, string), string> _given = new Dictionary<(Type, string), string>();

        // A field the scenes set to the same asset on every component that has it (as the component's prefab does).
        public static void Give(Type type, string field, string asset)
        {
            _given[(type, field)] = asset;
        }

        private static readonly HashSet<Type> _startInactive = new HashSet<Type>();

        // Objects the scene keeps inactive until the game shows them (popups): new children carrying this type start inactive.
        public static void StartInactive(Type type)
        {
            _startInactive.Add(type);
        }

        private static readonly Dictionary<Type, Action<Component>> _prefabs = new Dictionary<Type, Action<Component>>();

        // What the component's prefab holds beyond its references (navigation, places, helper components): each one the filler
        // makes gets it once its references are filled.
        public static void Prefab(Type type, Action<Component> complete)
        {
            _prefabs[type] = complete;
        }

        public static void Fill(IEnumerable<GameObject> objects)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (Object.IsAlive(go) && !DataAssets.IsPrefab(go))
                {
                    FillObject(go);
                }
            }
        }

        private static void FillObject(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(Flags))
                    {
                        if (typeof(Object).IsAssignableFrom(field.FieldType) && SerializationDefaults.IsSerialized(field) && field.GetValue(c) == null
                            && !(_keepNull.TryGetValue(c, out HashSet<string> kept) && kept.Contains(field.Name))
                            && !_keepNullFields.Contains((t.IsGenericType ? t.GetGenericTypeDefinition() : t, field.Name)))
                        {
                            Object value = _given.TryGetValue((t, field.Name), out string asset) ? DataAssets.Get(field.FieldType, asset) : Resolve(c, field.Name, field.FieldType);
                            if (value != null)
                            {
                                field.SetValue(c, value);
                            }
                        }
                        else if (field.FieldType.IsArray && typeof(Component).IsAssignableFrom(field.FieldType.GetElementType())
                                 && field.GetValue(c) is Array { Length: 0 } && EnumArrayType(field) is Type enumType)
                        {
                            // An [EnumArray(typeof(E))] list of components: the scene holds one per member of E (not its Count/LASTENTRY end mark).
                            string[] names = Enum.GetNames(enumType).Where(n => n != "Count" && n != "LASTENTRY").ToArray();
                            Array elements = Array.CreateInstance(field.FieldType.GetElementType(), names.Length);
                            for (int i = 0; i < names.Length; i++)
                            {
                                elements.SetValue(NewChild(c, names[i], Concrete(field.FieldType.GetElementType()), c.transform is RectTransform), i);
                            }
                            field.SetValue(c, elements);
                        }
                    }
                }
            }
        }

        private static Type EnumArrayType(FieldInfo field) =>
            field.CustomAttributes.FirstOrDefault(a => a.AttributeType.Name == "EnumArrayAttribute")?.ConstructorArguments[0].Value as Type;

        private static Object Resolve(Component owner, string name, Type type)
        {
            bool prefab = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(GameObject))
            {
                return prefab ? DataAssets.Get(type, name) : NewChild(owner, name, null, false).gameObject;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return NewChild(owner, name, null, type == typeof(RectTransform)).transform;
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                Object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? DataAssets.Single(type) : null;
                bool art = type.Assembly == typeof(Object).Assembly && type != typeof(UnityEngine.InputSystem.InputActionReference);
                return asset ?? (art ? DataAssets.Get(type, name) : null);
            }
            if (prefab)
            {
                return DataAssets.Get(type, name);
            }
            Object single = SingleLive(type);
            if (single != null)
            {
                return single;
            }
            if (_made.TryGetValue(owner.gameObject, out _))
            {
                for (Transform p = owner.transform; p != null; p = p.parent)
                {
                    Component own = p.GetComponent(type);
                    if (own != null)
                    {
                        return own;
                    }
                }
            }
            Type concrete = Concrete(type);
            return concrete == null ? null : NewChild(owner, name, concrete, false);
        }

        // The single live object of the type among those the scene made (not the filler, not prefabs).
        private static Object SingleLive(Type type)
        {
            Object[] live = EngineLoop.FindLive(type, true)
                .Where(o => !DataAssets.IsPrefab(((Component)o).gameObject) && !_made.TryGetValue(((Component)o).gameObject, out _))
                .Take(2).ToArray();
            return live.Length == 1 ? live[0] : null;
        }

        private static Component NewChild(Component owner, string name, Type componentType, bool rect)
        {
            rect |= owner.transform is RectTransform || (componentType != null && typeof(UIBehaviour).IsAssignableFrom(componentType));
            GameObject child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            _made.AddOrUpdate(child, null);
            child.SetActive(componentType == null || !_startInactive.Any(t => t.IsAssignableFrom(componentType)));
            Component component = componentType == null ? child.transform : child.GetComponent(componentType) ?? child.AddComponent(componentType);
            FillObject(child);
            if (componentType != null && _prefabs.TryGetValue(componentType, out Action<Component> complete))
            {
                complete(component);
            }
            return component;
        }

        // The type itself, or for an abstract type its only concrete component subclass.
        private static Type Concrete(Type type)
        {
            if (!type.IsAbstract)
            {
                return type;
            }
            if (!_concrete.TryGetValue(type, out Type concrete))
            {
                Type[] found = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => !t.IsAbstract && type.IsAssignableFrom(t)).Take(2).ToArray();
                _concrete[type] = concrete = found.Length == 1 ? found[0] : null;
            }
            return concrete;
        }
    }
}
