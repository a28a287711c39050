// Stand-in for UnityEngine.InputSystem.PlayerInput (Unity Input System): the component holding the game's action asset,
// its current action map and control scheme (the host has a keyboard and mouse: "KeyboardMouse" unless the asset names
// no such scheme; "Gamepad" while the host's gamepad gave the last input).
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;

        public InputActionMap currentActionMap { get; private set; }

        public string currentControlScheme
        {
            get
            {
                if (InputHost.LastUsedDevice is Gamepad && actions != null && actions.ControlSchemeNames.Contains("Gamepad"))
                {
                    return "Gamepad";
                }
                if (actions == null || actions.ControlSchemeNames.Count == 0 || actions.ControlSchemeNames.Contains("KeyboardMouse"))
                {
                    return "KeyboardMouse";
                }
                return actions.ControlSchemeNames[0];
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            currentActionMap?.Disable();
            currentActionMap = actions.FindActionMap(mapNameOrId, true);
            currentActionMap.Enable();
        }
    }
}
