// Stand-in for UnityEngine.Shader (Unity engine): property ids and global shader values, kept here by id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        /// <summary>
        /// Globals are only stored here; Unity passes them on to the shaders.
        /// </summary>
        private static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids.Add(name, id);
            }
            return id;
        }

        public static void SetGlobalInt(string name, int value)
        {
            _globals[PropertyToID(name)] = value;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            _globals[PropertyToID(name)] = value;
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            _globals[nameID] = value;
        }

        public static void SetGlobalMatrix(string name, Matrix4x4 value)
        {
            _globals[PropertyToID(name)] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            _globals[PropertyToID(name)] = value;
        }
    }
}
