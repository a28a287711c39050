// Marks a settings field whose members are shown under a title line of their own in the inspector.
using System;

namespace Utilities
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InlineTitleAttribute : Attribute
    {
    }
}
