// Stand-in for UnityEngine.Animator (Unity engine): keeps its parameters and, each frame after Update, runs the states and
// trigger transitions of its RuntimeAnimatorController (normalized time, exit states, transition time); plays no clips.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly List<Animator> _all = new List<Animator>();

        public RuntimeAnimatorController runtimeAnimatorController;

        // Created on first use, so that a copy of a prefab does not share them.
        [NonSerialized] private Dictionary<string, bool> _bools;
        [NonSerialized] private Dictionary<string, float> _floats;
        [NonSerialized] private HashSet<string> _triggers;
        [NonSerialized] private LayerState[] _layers;

        public Animator()
        {
            _all.Add(this);
        }

        private class LayerState
        {
            public RuntimeAnimatorController.Layer Layer;
            public RuntimeAnimatorController.State State;
            public float Time;
            public RuntimeAnimatorController.State Next;
            public float NextTime;
            public float TransitionLeft;

            public void Enter(RuntimeAnimatorController.State state, float normalizedTime)
            {
                State = state;
                Time = normalizedTime;
                Next = null;
            }
        }

        public bool GetBool(string name)
        {
            return _bools != null && _bools.TryGetValue(name, out bool value) && value;
        }

        public void SetBool(string name, bool value)
        {
            // Gives no warning when the controller lacks the parameter, unlike SetFloat here and
            // unlike Unity.
            _bools ??= new Dictionary<string, bool>();
            _bools[name] = value;
        }

        // As Unity does, warns when the controller lacks the parameter.
        public void SetFloat(string name, float value)
        {
            if (runtimeAnimatorController != null && Array.IndexOf(runtimeAnimatorController.parameters, name) < 0)
            {
                Debug.LogWarning($"Parameter '{name}' does not exist.");
            }
            _floats ??= new Dictionary<string, float>();
            _floats[name] = value;
        }

        // A trigger stays set until a transition uses it or it is reset.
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
            Play(s => s.name == stateName || Layers()[layer].Layer.name + "." + s.name == stateName, stateName, layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Play(s => StringToHash(s.name) == stateNameHash || StringToHash(Layers()[layer].Layer.name + "." + s.name) == stateNameHash,
                stateNameHash.ToString(), layer, normalizedTime);
        }

        private void Play(Func<RuntimeAnimatorController.State, bool> match, string stateName, int layer, float normalizedTime)
        {
            RuntimeAnimatorController.State state = layer < Layers().Length ? _layers[layer].Layer.Find(match) : null;
            if (state == null)
            {
                Debug.LogWarning($"Animator.Play: state '{stateName}' could not be found on layer {layer}.");
                return;
            }
            // Takes effect at once, so GetCurrentAnimatorStateInfo reports the new state right
            // away, whereas Unity applies Play at the animator's next update.
            _layers[layer].Enter(state, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex >= Layers().Length || _layers[layerIndex].State == null)
            {
                return default;
            }
            LayerState layer = _layers[layerIndex];
            return new AnimatorStateInfo(StringToHash(layer.Layer.name + "." + layer.State.name), StringToHash(layer.State.name), layer.Time);
        }

        public bool IsInTransition(int layerIndex)
        {
            return layerIndex < Layers().Length && _layers[layerIndex].Next != null;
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

        // The layers in their default states, made when first needed.
        private LayerState[] Layers()
        {
            // Built once a controller gives layers; assigning another controller afterwards keeps
            // the old layers, whereas Unity rebinds to the new one.
            if (_layers == null || _layers.Length == 0)
            {
                RuntimeAnimatorController.Layer[] layers = runtimeAnimatorController != null ? runtimeAnimatorController.layers : new RuntimeAnimatorController.Layer[0];
                _layers = Array.ConvertAll(layers, l => new LayerState { Layer = l, State = l.Find(s => s.name == l.defaultState) });
            }
            return _layers;
        }

        // Called by the frame loop after the Update messages: advances every enabled animator of an active object.
        internal static void Tick(float deltaTime)
        {
            _all.RemoveAll(a => a._destroyed);
            foreach (Animator animator in _all.ToArray())
            {
                if (animator.isActiveAndEnabled)
                {
                    animator.Advance(deltaTime);
                }
            }
        }

        private void Advance(float deltaTime)
        {
            foreach (LayerState layer in Layers())
            {
                if (layer.State == null)
                {
                    continue;
                }
                // Advances by the state's length alone, whereas Unity also multiplies by the
                // state's speed and the animator's speed.
                layer.Time += deltaTime / layer.State.length;
                if (layer.Next != null)
                {
                    layer.NextTime += deltaTime / layer.Next.length;
                    layer.TransitionLeft -= deltaTime;
                    if (layer.TransitionLeft > 0f)
                    {
                        continue;
                    }
                    layer.Enter(layer.Next, layer.NextTime);
                }
                if (!layer.State.loop && layer.Time >= 1f && !string.IsNullOrEmpty(layer.State.exitTo))
                {
                    layer.Enter(layer.Layer.Find(s => s.name == layer.State.exitTo), 0f);
                }
                RuntimeAnimatorController.Transition transition = Fire(layer);
                if (transition != null)
                {
                    layer.Next = layer.Layer.Find(s => s.name == transition.to);
                    layer.NextTime = 0f;
                    layer.TransitionLeft = transition.duration;
                    if (transition.duration <= 0f)
                    {
                        layer.Enter(layer.Next, 0f);
                    }
                }
            }
        }

        // The first transition whose trigger is set (those from any state first), which uses up the trigger.
        private RuntimeAnimatorController.Transition Fire(LayerState layer)
        {
            if (_triggers == null)
            {
                return null;
            }
            foreach (bool fromAny in new[] { true, false })
            {
                foreach (RuntimeAnimatorController.Transition t in layer.Layer.transitions)
                {
                    // Skips any-state transitions into the current state, as if Unity's Can
                    // Transition To Self were off for all of them.
                    bool from = fromAny ? t.from == RuntimeAnimatorController.AnyState && t.to != layer.State.name : t.from == layer.State.name;
                    if (from && _triggers.Remove(t.trigger))
                    {
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
