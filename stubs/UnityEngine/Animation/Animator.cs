// Stand-in for UnityEngine.Animator (Unity engine): animates nothing; keeps its parameters and the state played on each layer.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Created on first use, so that a copy of a prefab does not share them.
        private Dictionary<string, bool> _bools;
        private Dictionary<string, float> _floats;
        private HashSet<string> _triggers;
        private Dictionary<int, AnimatorStateInfo> _layers;

        public bool GetBool(string name)
        {
            return _bools != null && _bools.TryGetValue(name, out bool value) && value;
        }

        public void SetBool(string name, bool value)
        {
            _bools ??= new Dictionary<string, bool>();
            _bools[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            _floats ??= new Dictionary<string, float>();
            _floats[name] = value;
        }

        public void SetTrigger(string name)
        {
            _triggers ??= new HashSet<string>();
            _triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            _triggers?.Remove(name);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            _layers ??= new Dictionary<int, AnimatorStateInfo>();
            _layers[layer] = new AnimatorStateInfo(StringToHash(stateName), StringToHash(shortName), normalizedTime);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _layers ??= new Dictionary<int, AnimatorStateInfo>();
            _layers[layer] = new AnimatorStateInfo(stateNameHash, stateNameHash, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return _layers != null && _layers.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : default;
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }
    }
}
