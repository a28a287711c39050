// Stand-in's own helper for Unity's serializer rules: which fields are serialized, and the defaults a
// freshly created component or asset gets ("" strings, empty arrays/lists, new [Serializable] objects).
using System;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // IsNotSerialized/Serializable flags are exactly what is needed here
namespace UnityEngine
{
    public static class SerializationDefaults
    {
        /// <summary>
        /// Nesting of [Serializable] objects stops at depth 7 here, while Unity's serializer goes
        /// down to a limit of 10 levels, so the deepest levels that Unity would fill are left null.
        /// </summary>
        private const int MaxDepth = 7;
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly Assembly StubAssembly = typeof(Object).Assembly;

        // Gives null serialized fields of obj (and of the [Serializable] objects it holds) Unity's defaults.
        public static void Fill(object obj)
        {
            FillObject(obj, 0);
        }

        // Public or [SerializeField]/[SerializeReference], not static/readonly/const/[NonSerialized], of a type Unity serializes.
        public static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            bool marked = field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(SerializeReference), true);
            if (!field.IsPublic && !marked)
            {
                return false;
            }
            return field.IsDefined(typeof(SerializeReference), true) || IsSerializableType(field.FieldType);
        }

        public static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            return IsSerializableCustom(t);
        }

        private static bool IsSerializableElement(Type t) =>
            !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        // A [Serializable] class or struct of the game or the stand-ins (not System's collections and the like).
        internal static bool IsSerializableCustom(Type t)
        {
            if ((t.Attributes & TypeAttributes.Serializable) == 0 || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters)
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t))
            {
                return false;
            }
            string ns = t.Namespace ?? "";
            return !(ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal) || ns.StartsWith("Microsoft", StringComparison.Ordinal));
        }

        private static void FillObject(object obj, int depth)
        {
            for (Type t = obj.GetType(); t != null && t.Assembly != StubAssembly; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Flags))
                {
                    if (!IsSerialized(field) || field.IsDefined(typeof(SerializeReference), true))
                    {
                        continue;
                    }
                    Type ft = field.FieldType;
                    object value = field.GetValue(obj);
                    if (value == null)
                    {
                        value = CreateDefault(ft, depth);
                        if (value != null)
                        {
                            field.SetValue(obj, value);
                        }
                    }
                    else if (depth < MaxDepth && IsSerializableCustom(ft) && !ft.IsPrimitive && !ft.IsEnum && ft.Assembly != StubAssembly)
                    {
                        FillObject(value, depth + 1);
                        if (ft.IsValueType)
                        {
                            field.SetValue(obj, value);
                        }
                    }
                }
            }
        }

        private static object CreateDefault(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(t);
            }
            if (depth < MaxDepth && t.IsClass && IsSerializableCustom(t))
            {
                object instance = EngineLoop.CreateInstanceOf(t);
                FillObject(instance, depth + 1);
                return instance;
            }
            return null;
        }
    }
}
