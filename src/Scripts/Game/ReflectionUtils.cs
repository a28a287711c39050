// Reflection helpers for the settings file.
using System;
using System.Reflection;

namespace Utilities
{
    public static class ReflectionUtils
    {
        // The member's attribute of type T, or null if it has none
        public static T GetAttribute<T>(MemberInfo member) where T : Attribute
        {
            return member.GetCustomAttribute<T>(false);
        }
    }
}
