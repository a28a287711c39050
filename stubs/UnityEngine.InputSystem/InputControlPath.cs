// Stand-in for UnityEngine.InputSystem.InputControlPath (Unity Input System): matching binding paths such as
// "<Keyboard>/escape" or "/Mouse/leftButton" against the controls of the host's devices.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputControlPath
    {
        public static bool Matches(string expected, InputControl control)
        {
            if (string.IsNullOrEmpty(expected) || control == null)
            {
                return false;
            }
            List<InputControl> found = new List<InputControl>();
            Resolve(expected, control.device, found);
            return found.Contains(control);
        }

        internal static List<InputControl> Resolve(string path)
        {
            List<InputControl> found = new List<InputControl>();
            if (!string.IsNullOrEmpty(path))
            {
                foreach (InputDevice device in InputSystem.devices)
                {
                    Resolve(path, device, found);
                }
            }
            return found;
        }

        private static void Resolve(string path, InputDevice device, List<InputControl> found)
        {
            string[] parts = path.TrimStart('/').Split('/');
            string deviceSpec = parts[0];
            bool deviceMatches = deviceSpec == "*"
                || (deviceSpec.StartsWith("<") && device.HasLayout(deviceSpec.Trim('<', '>')))
                || string.Equals(deviceSpec, device.name, StringComparison.OrdinalIgnoreCase);
            if (deviceMatches)
            {
                Walk(device, parts, 1, found);
            }
        }

        private static void Walk(InputControl control, string[] parts, int index, List<InputControl> found)
        {
            if (index == parts.Length)
            {
                found.Add(control);
                return;
            }
            string part = parts[index];
            int displayName = part.IndexOf("#(", StringComparison.Ordinal);
            foreach (InputControl child in control.Children)
            {
                // Usage parts such as {Submit} match no child here, since only "*", a name or a
                // "#(display name)" part can match. Unity resolves usages.
                bool matches = part == "*"
                    || string.Equals(child.name, part, StringComparison.OrdinalIgnoreCase)
                    || (displayName >= 0 && string.Equals("#(" + child.displayName + ")", part.Substring(displayName), StringComparison.OrdinalIgnoreCase));
                if (matches)
                {
                    Walk(child, parts, index + 1, found);
                }
            }
        }
    }
}
