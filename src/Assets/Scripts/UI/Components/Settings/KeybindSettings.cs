/*
 * Builds a Keybind for each remappable keyboard action in GameSettings and stores their paths in
 * the persistent data folder, one tab-separated line per action (name, primary path, secondary
 * path). On load, all actions are first put back to their defaults, then the lines found are
 * applied. InitDefaults must run first, since loading and saving only touch the Keybinds already
 * in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// The player's key bindings: one Keybind per remappable action, saved beside Settings.ini.
[Serializable]
public class KeybindSettings
{
    private const string Filename = "controls.json";

    public List<Keybind> KeyBinds = new List<Keybind>();

    private static string FilePath => Path.Combine(Application.persistentDataPath, Filename);

    public void InitDefaults()
    {
        KeyBinds = GameSettings.Instance.KeyActionSettings.RemappableKeyboardActions
            .Select(remap => new Keybind(remap.Action))
            .ToList();
    }

    public void LoadSettings()
    {
        foreach (var keyBind in KeyBinds)
        {
            // Reverting first means an action with no line in the file, or a missing file, keeps
            // its default bindings.
            keyBind.RevertBinding();
        }

        if (!File.Exists(FilePath))
        {
            return;
        }

        try
        {
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var parts = line.Split('\t');
                var keyBind = KeyBinds.FirstOrDefault(k => k.Name == parts[0]);
                // Lines with another field count or an unknown action name are skipped, so an
                // entry for an action that no longer exists does nothing.
                if (parts.Length != 3 || keyBind == null)
                {
                    continue;
                }
                keyBind.ApplyBinding(parts[1], true);
                keyBind.ApplyBinding(parts[2], false);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void SaveSettings()
    {
        try
        {
            File.WriteAllLines(FilePath, KeyBinds.Select(k => k.Name + "\t" + k.PrimaryBindingPath + "\t" + k.SecondaryBindingPath));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
