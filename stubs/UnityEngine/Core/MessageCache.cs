// Stand-in's own helper for UnityEngine's message dispatch: finds Awake/Update/... by name via reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class MessageCache
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            lock (_cache)
            {
                if (!_cache.TryGetValue((type, name), out MethodInfo method))
                {
                    method = Search(type, name, Type.EmptyTypes);
                    _cache[(type, name)] = method;
                }
                return method;
            }
        }

        public static MethodInfo FindWithArgument(Type type, string name, object value)
        {
            if (value != null)
            {
                MethodInfo withArg = Search(type, name, new[] { value.GetType() });
                if (withArg != null)
                {
                    return withArg;
                }
            }
            return Find(type, name);
        }

        private static MethodInfo Search(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, Flags, null, parameters, null);
                if (method != null && !method.IsStatic)
                {
                    return method;
                }
            }
            return null;
        }
    }
}
