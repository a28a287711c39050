// Stand-in for UnityEngine.Input (Unity legacy input manager): static polling of the same host-fed keyboard and mouse as
// the Input System stand-in (see UnityEngine.InputSystem.InputHost).
using System;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Mouse.current.position.ReadValue();

        public static Vector2 mouseScrollDelta => Mouse.current.scroll.ReadValue();

        public static bool anyKey => Keyboard.current.anyKey.isPressed || MouseButtons().Any(b => b.isPressed);

        public static bool anyKeyDown => Keyboard.current.anyKey.wasPressedThisFrame || MouseButtons().Any(b => b.wasPressedThisFrame);

        public static bool GetKey(KeyCode key)
        {
            ButtonControl control = ControlFor(key);
            return control != null && control.isPressed;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            ButtonControl control = ControlFor(key);
            return control != null && control.wasPressedThisFrame;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            ButtonControl control = ControlFor(key);
            return control != null && control.wasReleasedThisFrame;
        }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X":
                    // Scales by a fixed 0.1, whereas Unity takes this factor from the axis
                    // sensitivity in the Input Manager settings, whose default is 0.1.
                    return Mouse.current.delta.x.ReadValue() * 0.1f;
                case "Mouse Y":
                    return Mouse.current.delta.y.ReadValue() * 0.1f;
                case "Mouse ScrollWheel":
                    return Mouse.current.scroll.y.ReadValue() * 0.1f;
                case "Horizontal":
                    // Gives -1, 0 or 1 at once; for example, right arrow and A held together give
                    // 1 - 1 = 0. Unity instead ramps keyboard axes toward such values by the Input
                    // Manager's gravity and sensitivity.
                    return Key("rightArrow", "d") - Key("leftArrow", "a");
                case "Vertical":
                    return Key("upArrow", "w") - Key("downArrow", "s");
                default:
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        internal static ButtonControl ControlFor(KeyCode key)
        {
            Mouse mouse = Mouse.current;
            switch (key)
            {
                case KeyCode.Mouse0: return mouse.leftButton;
                case KeyCode.Mouse1: return mouse.rightButton;
                case KeyCode.Mouse2: return mouse.middleButton;
                case KeyCode.Mouse3: return mouse.backButton;
                case KeyCode.Mouse4: return mouse.forwardButton;
                case KeyCode.Return: return Keyboard.current["enter"];
                case KeyCode.LeftControl: return Keyboard.current["leftCtrl"];
                case KeyCode.RightControl: return Keyboard.current["rightCtrl"];
                case KeyCode.LeftMeta: return Keyboard.current["leftMeta"];
                case KeyCode.RightMeta: return Keyboard.current["rightMeta"];
                case KeyCode.LeftWindows: return Keyboard.current["leftMeta"];
                case KeyCode.RightWindows: return Keyboard.current["rightMeta"];
                case KeyCode.Print: return Keyboard.current["printScreen"];
                case KeyCode.Menu: return Keyboard.current["contextMenu"];
                case KeyCode.Numlock: return Keyboard.current["numLock"];
                case KeyCode.KeypadPeriod: return Keyboard.current["numpadPeriod"];
                case KeyCode.KeypadDivide: return Keyboard.current["numpadDivide"];
                case KeyCode.KeypadMultiply: return Keyboard.current["numpadMultiply"];
                case KeyCode.KeypadMinus: return Keyboard.current["numpadMinus"];
                case KeyCode.KeypadPlus: return Keyboard.current["numpadPlus"];
                case KeyCode.KeypadEnter: return Keyboard.current["numpadEnter"];
                case KeyCode.KeypadEquals: return Keyboard.current["numpadEquals"];
            }
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
            {
                return Keyboard.current["digit" + (key - KeyCode.Alpha0)];
            }
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
            {
                return Keyboard.current["numpad" + (key - KeyCode.Keypad0)];
            }
            return Keyboard.current[key.ToString()];
        }

        private static ButtonControl[] MouseButtons()
        {
            Mouse mouse = Mouse.current;
            return new[] { mouse.leftButton, mouse.rightButton, mouse.middleButton, mouse.backButton, mouse.forwardButton };
        }

        private static float Key(string first, string second)
        {
            return Keyboard.current[first].isPressed || Keyboard.current[second].isPressed ? 1f : 0f;
        }
    }
}
