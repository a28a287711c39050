// Marks an array whose elements stand for the values of an enum, one element per value.
using System;

namespace Utilities
{
    /// <summary>
    /// Fields only. EnumType is the enum whose values index the marked array.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumArrayAttribute : Attribute
    {
        public readonly Type EnumType;

        public EnumArrayAttribute(Type enumType)
        {
            EnumType = enumType;
        }
    }
}
