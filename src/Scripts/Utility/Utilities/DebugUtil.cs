// Debug output helpers.
using UnityEngine;

namespace Utilities
{
    public static class DebugUtil
    {
        /// <summary>
        /// Logs through Unity's Debug.LogError with no context object attached.
        /// </summary>
        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
