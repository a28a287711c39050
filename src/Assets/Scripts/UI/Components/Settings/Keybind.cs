/*
 * Finds, among an input action's bindings, the first two that are not composite parts and are
 * keyboard, mouse or empty, and uses their indexes as the primary and secondary slot. Paths are
 * read back from each binding's effective path in "/Keyboard/f1" form and shown as the capitalized
 * last segment. They are written as binding overrides, which RevertBinding removes again.
 */
using UnityEngine.InputSystem;

// A remappable input action: its primary and secondary keyboard/mouse bindings, overridden by the player.
public class Keybind
{
    private const string TranslationPrefix = "StartScene/Settings/Controls/";

    private readonly InputAction _action;
    /// <summary>
    /// -1 means there is no such binding: ApplyBinding and RevertBinding skip it, and GetPath
    /// returns an empty string.
    /// </summary>
    private readonly int _primaryIndex = -1;
    private readonly int _secondaryIndex = -1;

    public Keybind(InputActionReference reference)
    {
        _action = reference.action;

        // Counts every binding, composite parts included, so the stored index matches the position
        // in the action's bindings array.
        var index = 0;
        foreach (var binding in _action.bindings)
        {
            if (!binding.isPartOfComposite && IsKeyboardOrMouse(binding.path))
            {
                if (_primaryIndex < 0)
                {
                    _primaryIndex = index;
                }
                else if (_secondaryIndex < 0)
                {
                    _secondaryIndex = index;
                }
            }
            index++;
        }
    }

    public string Name => _action.name;

    public string TranslationKey => TranslationPrefix + _action.name;

    public string PrimaryBindingPath => GetPath(_primaryIndex);

    public string SecondaryBindingPath => GetPath(_secondaryIndex);

    public string PrimaryDisplayName => ToDisplayName(PrimaryBindingPath);

    public string SecondaryDisplayName => ToDisplayName(SecondaryBindingPath);

    public void ApplyBinding(string path, bool primary)
    {
        var index = primary ? _primaryIndex : _secondaryIndex;
        if (index < 0)
        {
            return;
        }
        // Overrides only the path of the binding at that index; the original binding stays
        // underneath and returns once the override is removed.
        _action.ApplyBindingOverride(index, new InputBinding { overridePath = path });
    }

    public void RevertBinding()
    {
        if (_primaryIndex >= 0)
        {
            _action.RemoveBindingOverride(_primaryIndex);
        }
        if (_secondaryIndex >= 0)
        {
            _action.RemoveBindingOverride(_secondaryIndex);
        }
    }

    public void EnableAction()
    {
        _action.Enable();
    }

    public void DisableAction()
    {
        _action.Disable();
    }

    // In a pressed control's form (/Keyboard/f1), the form the binding prompt gives and ControlSettingsPanel compares.
    private string GetPath(int index)
    {
        // e.g. "<Keyboard>/f1" becomes "/Keyboard/f1". effectivePath includes a player override
        // when one is applied.
        return index < 0 ? string.Empty : _action.bindings[index].effectivePath.Replace("<", "/").Replace(">", "");
    }

    // An empty path is a free binding slot the player may fill.
    private static bool IsKeyboardOrMouse(string path)
    {
        return string.IsNullOrEmpty(path) || path.StartsWith("<Keyboard>") || path.StartsWith("<Mouse>");
    }

    private static string ToDisplayName(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }
        // e.g. "/Mouse/leftButton" gives "leftButton", returned as "LeftButton"; a path ending in
        // "/" gives an empty name, which is returned unchanged.
        var name = path.Substring(path.LastIndexOf('/') + 1);
        return name.Length > 0 ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
    }
}
