// Stand-in for UnityEngine.InputSystem.InputActionAsset (Unity Input System): action maps read from Unity's
// .inputactions JSON (maps -> actions -> bindings, control schemes), and binding overrides saved/loaded as JSON.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        internal static readonly List<InputActionAsset> Loaded = new List<InputActionAsset>();

        private readonly List<InputActionMap> _maps = new List<InputActionMap>();
        private readonly List<string> _controlSchemes = new List<string>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(_maps);
        internal List<string> ControlSchemeNames => _controlSchemes;

        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                asset.name = Text(root, "name");
                foreach (JsonElement mapJson in Items(root, "maps"))
                {
                    InputActionMap map = new InputActionMap(Text(mapJson, "name")) { id = Text(mapJson, "id"), asset = asset };
                    foreach (JsonElement actionJson in Items(mapJson, "actions"))
                    {
                        Enum.TryParse(Text(actionJson, "type") ?? "Value", true, out InputActionType type);
                        map.AddAction(new InputAction(Text(actionJson, "name"), type, Text(actionJson, "expectedControlType"))
                        {
                            id = Text(actionJson, "id")
                        });
                    }
                    foreach (JsonElement bindingJson in Items(mapJson, "bindings"))
                    {
                        InputBinding binding = new InputBinding
                        {
                            name = Text(bindingJson, "name"),
                            id = Text(bindingJson, "id") ?? Guid.NewGuid().ToString(),
                            path = Text(bindingJson, "path"),
                            interactions = Text(bindingJson, "interactions"),
                            processors = Text(bindingJson, "processors"),
                            groups = Text(bindingJson, "groups"),
                            action = Text(bindingJson, "action"),
                            isComposite = Flag(bindingJson, "isComposite"),
                            isPartOfComposite = Flag(bindingJson, "isPartOfComposite")
                        };
                        // A binding whose action is missing, or names no action in this map, is
                        // dropped here. Unity keeps it in the map's binding list without an
                        // action.
                        map.FindAction(binding.action)?.Bindings.Add(binding);
                    }
                    asset._maps.Add(map);
                }
                foreach (JsonElement scheme in Items(root, "controlSchemes"))
                {
                    // Only the scheme names are kept. Unity also keeps each scheme's binding group
                    // and device requirements.
                    asset._controlSchemes.Add(Text(scheme, "name"));
                }
            }
            Loaded.Add(asset);
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap map = _maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || m.id == nameOrId);
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'", nameof(nameOrId));
            }
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // A null name fails here with a NullReferenceException. Unity throws
            // ArgumentNullException.
            int slash = actionNameOrId.LastIndexOf('/');
            InputAction action = null;
            if (slash >= 0)
            {
                string mapName = actionNameOrId.Substring(0, slash);
                int mapSlash = mapName.LastIndexOf('/');
                action = FindActionMap(mapName.Substring(mapSlash + 1))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in _maps)
                {
                    action ??= map.FindAction(actionNameOrId);
                }
            }
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'", nameof(actionNameOrId));
            }
            return action;
        }

        public void Enable()
        {
            _maps.ForEach(m => m.Enable());
        }

        public void Disable()
        {
            _maps.ForEach(m => m.Disable());
        }

        public string SaveBindingOverridesAsJson()
        {
            List<InputAction> actions = new List<InputAction>();
            _maps.ForEach(m => actions.AddRange(m.Actions));
            return InputActionRebindingExtensions.SaveOverrides(actions);
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            List<InputAction> actions = new List<InputAction>();
            _maps.ForEach(m => actions.AddRange(m.Actions));
            InputActionRebindingExtensions.LoadOverrides(actions, json, removeExisting);
        }

        internal static InputAction FindLoadedAction(string actionPath)
        {
            for (int i = Loaded.Count - 1; i >= 0; i--)
            {
                InputAction action = Loaded[i].FindAction(actionPath);
                if (action != null)
                {
                    return action;
                }
            }
            return null;
        }

        private static IEnumerable<JsonElement> Items(JsonElement parent, string property)
        {
            if (parent.TryGetProperty(property, out JsonElement array) && array.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in array.EnumerateArray())
                {
                    yield return item;
                }
            }
        }

        private static string Text(JsonElement parent, string property)
        {
            return parent.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static bool Flag(JsonElement parent, string property)
        {
            return parent.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.True;
        }
    }
}
