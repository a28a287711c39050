// Stand-in for UnityEngine.SystemInfo (Unity engine): facts about this machine; there is no graphics device.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;

        public static string processorType => RuntimeInformation.ProcessArchitecture + " (" + Environment.ProcessorCount + " cores)";

        // In megabytes.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        /// <summary>
        /// Fixed values: Unity reports the real graphics device here, but this stub always reports
        /// none.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;

        public static string graphicsDeviceName => "Null Device";

        public static int graphicsMemorySize => 0;

        public static string graphicsDeviceVendor => "";
    }
}
