// Stand-in for UnityEngine.InputSystem.InputActionRebindingExtensions (Unity Input System): binding lookup, overrides
// applied by hand, their display strings, and the overrides JSON ({"bindings":[{"action","id","path"}]}).
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            return action.Bindings.FindIndex(b => b.Matches(bindingMask));
        }

        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
        {
            return action.GetBindingIndex(new InputBinding { groups = group, path = path });
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            InputBinding binding = action.Bindings[bindingIndex];
            // Only the override path is copied. Unity also applies the override's interactions and
            // processors.
            binding.overridePath = bindingOverride.overridePath;
            action.Bindings[bindingIndex] = binding;
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.ApplyBindingOverride(bindingIndex, new InputBinding { overridePath = path });
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            action.ApplyBindingOverride(bindingIndex, new InputBinding());
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.Bindings.Count; i++)
            {
                action.RemoveBindingOverride(i);
            }
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            string path = action.Bindings[bindingIndex].effectivePath;
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            List<InputControl> controls = InputControlPath.Resolve(path);
            return controls.Count > 0 ? controls[0].displayName : path.Substring(path.LastIndexOf('/') + 1);
        }

        public static string GetBindingDisplayString(this InputAction action)
        {
            // Only the first binding that is not a composite is shown here, and it may be a
            // composite part. Unity joins the display strings of all bindings with " | " and
            // renders composites as a whole.
            int index = action.Bindings.FindIndex(b => !b.isComposite);
            return index < 0 ? "" : action.GetBindingDisplayString(index);
        }

        public static string SaveBindingOverridesAsJson(this InputAction action)
        {
            return SaveOverrides(new[] { action });
        }

        public static void LoadBindingOverridesFromJson(this InputAction action, string json, bool removeExisting = true)
        {
            LoadOverrides(new[] { action }, json, removeExisting);
        }

        internal static string SaveOverrides(IEnumerable<InputAction> actions)
        {
            List<Dictionary<string, string>> overrides = new List<Dictionary<string, string>>();
            foreach (InputAction action in actions)
            {
                foreach (InputBinding binding in action.Bindings)
                {
                    if (binding.overridePath != null)
                    {
                        overrides.Add(new Dictionary<string, string>
                        {
                            { "action", action.ToString() },
                            { "id", binding.id },
                            { "path", binding.overridePath },
                            { "interactions", "" },
                            { "processors", "" }
                        });
                    }
                }
            }
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "bindings", overrides } },
                new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        internal static void LoadOverrides(IEnumerable<InputAction> actions, string json, bool removeExisting)
        {
            Dictionary<string, string> paths = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(json))
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    if (document.RootElement.TryGetProperty("bindings", out JsonElement bindings))
                    {
                        foreach (JsonElement entry in bindings.EnumerateArray())
                        {
                            paths[entry.GetProperty("id").GetString() ?? ""] = entry.GetProperty("path").GetString();
                        }
                    }
                }
            }
            foreach (InputAction action in actions)
            {
                for (int i = 0; i < action.Bindings.Count; i++)
                {
                    if (action.Bindings[i].id != null && paths.TryGetValue(action.Bindings[i].id, out string path))
                    {
                        action.ApplyBindingOverride(i, path);
                    }
                    else if (removeExisting)
                    {
                        action.RemoveBindingOverride(i);
                    }
                }
            }
        }
    }
}
