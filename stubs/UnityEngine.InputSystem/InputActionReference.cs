// Stand-in for UnityEngine.InputSystem.InputActionReference (Unity Input System): an asset pointing at one action.
// A reference made by Create keeps its action; one loaded from data by name ("Map/Action") finds it among the loaded
// InputActionAssets on first use.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action ??= InputActionAsset.FindLoadedAction(name);

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference._action = action;
            reference.name = action.ToString();
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;

        public override string ToString()
        {
            return name;
        }
    }
}
