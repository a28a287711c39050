// Stand-in for UnityEngine.ScriptableObject (Unity engine): data asset base.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject asset = (ScriptableObject)EngineLoop.CreateInstanceOf(type);
            SerializationDefaults.Fill(asset);
            return asset;
        }
    }
}
