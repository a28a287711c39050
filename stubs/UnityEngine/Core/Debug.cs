// Stand-in for UnityEngine.Debug (Unity engine): logging to standard output and Player.log; drawing helpers do nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("", message);

        /// <summary>
        /// The context is ignored here; Unity's editor uses it to point at the object the message
        /// concerns.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogWarning(object message, Object context) => Write("Warning: ", message);

        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));

        public static void LogError(object message) => Write("Error: ", message);

        public static void LogError(object message, Object context) => Write("Error: ", message);

        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));

        public static void LogException(Exception exception) => Write("Exception: ", exception);

        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);

        public static void Break()
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static readonly object LogLock = new object();
        private static string _logPath;

        // As the player does, each line also goes to Player.log in the persistent data folder, begun anew at each start.
        private static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            Console.Out.WriteLine(line);
            lock (LogLock)
            {
                string path = Path.Combine(Application.persistentDataPath, "Player.log");
                if (path != _logPath)
                {
                    File.WriteAllText(path, "");
                    _logPath = path;
                }
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }
    }
}
