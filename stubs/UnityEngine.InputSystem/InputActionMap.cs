// Stand-in for UnityEngine.InputSystem.InputActionMap (Unity Input System): a named set of actions, enabled together.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        internal readonly List<InputAction> Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public string id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(Actions);
        public bool enabled => Actions.Exists(a => a.enabled);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.id == actionNameOrId);
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'", nameof(actionNameOrId));
            }
            return action;
        }

        public void Enable()
        {
            Actions.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            Actions.ForEach(a => a.Disable());
        }

        internal InputAction AddAction(InputAction action)
        {
            action.actionMap = this;
            Actions.Add(action);
            return action;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
