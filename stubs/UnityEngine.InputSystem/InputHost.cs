// Host side of the Unity Input System stand-in (no Unity counterpart): what a text console or a test uses to feed input.
// Presses last one frame: pressed in the next frame, released in the frame after; SetKey holds a key (keyboard, mouse
// button or gamepad button) until released, MoveStick a stick. The frame loop calls EndFrame() once at the end of every frame.
// A mouse move ends the pointer's stay on the UI element it was on, unless that one is still under it (PointerHost).
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputHost
    {
        private static Gamepad _gamepad;

        // The device whose input came last; PlayerInput's control scheme follows it (its auto-switch).
        public static InputDevice LastUsedDevice { get; private set; }

        // Plugs in the gamepad (InputDeviceChange.Added the first time, Reconnected after a disconnect).
        public static Gamepad ConnectGamepad()
        {
            bool added = _gamepad == null;
            Gamepad.current = _gamepad ??= new Gamepad();
            InputSystem.NotifyDeviceChange(_gamepad, added ? InputDeviceChange.Added : InputDeviceChange.Reconnected);
            return _gamepad;
        }

        public static void DisconnectGamepad()
        {
            Gamepad.current = null;
            if (LastUsedDevice == _gamepad)
            {
                LastUsedDevice = null;
            }
            InputSystem.NotifyDeviceChange(_gamepad, InputDeviceChange.Disconnected);
        }

        // A fresh engine has only its keyboard and mouse, fresh: no key held, the mouse at its start position.
        public static void Reset()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            _gamepad = null;
            Gamepad.current = null;
            LastUsedDevice = null;
        }

        public static bool TriggerAction(string mapSlashAction)
        {
            return TriggerAction(mapSlashAction, new Vector2(1f, 0f));
        }

        public static bool TriggerAction(string mapSlashAction, Vector2 value)
        {
            InputAction action = InputActionAsset.FindLoadedAction(mapSlashAction);
            action?.Trigger(value);
            return action != null;
        }

        public static bool PressKey(string keyName)
        {
            ButtonControl control = FindKey(keyName);
            if (control == null)
            {
                return false;
            }
            control.Press(true);
            if (control.device == Keyboard.current)
            {
                Keyboard.current.anyKey.Press(true);
            }
            LastUsedDevice = control.device;
            return true;
        }

        public static bool SetKey(string keyName, bool pressed)
        {
            ButtonControl control = FindKey(keyName);
            if (control == null)
            {
                return false;
            }
            if (pressed)
            {
                control.Press(false);
                if (control.device == Keyboard.current)
                {
                    Keyboard.current.anyKey.Press(false);
                }
                LastUsedDevice = control.device;
            }
            else
            {
                control.Release();
                if (!Keyboard.current.allKeys.Any(k => k.isPressed))
                {
                    Keyboard.current.anyKey.Release();
                }
            }
            return true;
        }

        // A gamepad stick ("leftStick", "rightStick", "dpad") held at a value until moved again.
        public static bool MoveStick(string stickName, Vector2 value)
        {
            Vector2Control control = Gamepad.current?[stickName] as Vector2Control;
            control?.Set(value);
            LastUsedDevice = control != null ? Gamepad.current : LastUsedDevice;
            return control != null;
        }

        public static void MoveMouse(Vector2 screenPoint)
        {
            Mouse mouse = Mouse.current;
            mouse.delta.Set(screenPoint - mouse.position.ReadValue());
            mouse.position.Set(screenPoint);
            LastUsedDevice = mouse;
            if (PointerHost.Target(screenPoint) == null)
            {
                ExecuteEvents.SimulateEnter(null);
            }
        }

        public static void ClickMouse(Vector2 screenPoint, int button = 0)
        {
            MoveMouse(screenPoint);
            Mouse mouse = Mouse.current;
            ButtonControl control = button == 1 ? mouse.rightButton : button == 2 ? mouse.middleButton : mouse.leftButton;
            control.Press(true);
            if (button == 0)
            {
                mouse.press.Press(true);
            }
        }

        public static void EndFrame()
        {
            foreach (InputDevice device in InputSystem.devices)
            {
                device.EndFrame();
            }
            Mouse mouse = Mouse.current;
            mouse.delta.x.Value = mouse.delta.y.Value = 0f;
            mouse.scroll.x.Value = mouse.scroll.y.Value = 0f;
            foreach (InputActionAsset asset in InputActionAsset.Loaded)
            {
                foreach (InputActionMap map in asset.actionMaps)
                {
                    foreach (InputAction action in map.actions)
                    {
                        action.EndFrame();
                    }
                }
            }
        }

        private static ButtonControl FindKey(string keyName)
        {
            ButtonControl control = Keyboard.current[keyName];
            if (control == null && Enum.TryParse(keyName, true, out KeyCode keyCode))
            {
                control = Input.ControlFor(keyCode);
            }
            return control ?? Gamepad.current?[keyName] as ButtonControl;
        }
    }
}
