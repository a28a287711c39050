// Stand-in for QFSW.QC.CommandAttribute and CommandDescriptionAttribute (Quantum Console): mark console commands. On a
// method it registers that static method (under the alias if one is given); on a class it registers every public static
// method the class declares.
using System;

namespace QFSW.QC
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public string Alias { get; }
        public string Description { get; }

        public CommandAttribute()
        {
        }

        public CommandAttribute(string alias, string description = null)
        {
            Alias = alias;
            Description = description;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public CommandDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
