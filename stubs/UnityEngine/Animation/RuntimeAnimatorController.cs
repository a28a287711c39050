// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): an animator controller asset, loaded from
// src/Data/RuntimeAnimatorController/ — its parameter names and, per layer, its default state, states (length, loop, exit state) and trigger transitions.
using System;

namespace UnityEngine
{
    public class RuntimeAnimatorController : ScriptableObject
    {
        // The "from" of a transition that leaves any state.
        public const string AnyState = "Any State";

        // The names of its parameters (triggers and floats); an Animator warns when a float of another name is set.
        public string[] parameters;

        public Layer[] layers;

        [Serializable]
        public class Layer
        {
            public string name;
            public string defaultState;
            public State[] states;
            public Transition[] transitions;

            public State Find(Func<State, bool> match) => Array.Find(states, s => match(s));
        }

        [Serializable]
        public class State
        {
            public string name;
            public float length = 1f;
            public bool loop = true;
            // A non-looping state goes on to this state when it has played once (none: it stays).
            public string exitTo;
        }

        [Serializable]
        public class Transition
        {
            public string from;
            public string to;
            public string trigger;
            // Seconds during which IsInTransition is true and the current state is still "from".
            public float duration;
        }
    }
}
