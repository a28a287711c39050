// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine): per-draw shader properties, kept here by id or name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void SetTexture(int nameID, Texture value)
        {
            _values[nameID] = value;
        }

        public void SetBuffer(int nameID, ComputeBuffer value)
        {
            _values[nameID] = value;
        }

        public void SetBuffer(string name, ComputeBuffer value)
        {
            SetBuffer(Shader.PropertyToID(name), value);
        }
    }
}
