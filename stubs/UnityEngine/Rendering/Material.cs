// Stand-in for UnityEngine.Material (Unity engine): shades nothing; keeps the properties set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            _textures[name] = value;
        }
    }
}
