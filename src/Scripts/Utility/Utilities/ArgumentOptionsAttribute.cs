// Names the static method that lists the values a dev console command's argument can take.
using System;

namespace Utilities
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ArgumentOptionsAttribute : Attribute
    {
        public readonly string MethodName;

        public ArgumentOptionsAttribute(string methodName)
        {
            MethodName = methodName;
        }
    }
}
