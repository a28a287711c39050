using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Savegame information.
/// </summary>
public class SaveFileInformation
{
    public string FilePath;
    public string Name;
    /// <summary>
    /// Version as read from the file. New infos get SaveSystem.VERSION.
    /// </summary>
    public uint Version;
    public DateTime LastPlayedDate;
    public bool AutoSave;
    public DifficultyModeSetting DifficultyMode;
    public DifficultySettings DifficultySettings;

    /// <summary>
    /// Save the savefile info.
    /// Only writes Info that is outisde world.
    /// </summary>
    /// <param name="info"></param>
    public void Save(BinaryWriter writer)
    {
        // Save the version.
        writer.Write(SaveSystem.VERSION);
        // Field order must match Load: version, name, autosave flag, difficulty settings, mode
        // GUID. The version written is always the current VERSION, not this object's Version
        // field.
        writer.Write(Name);
        writer.Write(AutoSave);
        DifficultySettings.Save(writer);
        // The mode is stored by GUID and resolved against Game.Settings on load. DifficultyMode
        // must not be null here.
        writer.Write(DifficultyMode.PersistentGUID);
    }

    /// <summary>
    /// Loads game information from a file info.
    /// Only loads information that is outside the world.
    /// </summary>
    /// <param name="fileInfo">The file to load the information.</param>
    /// <param name="reader">The reader to read from the file.</param>
    public static SaveFileInformation Load(FileInfo fileInfo, BinaryReader reader)
    {
        // Reads only the header. The reader is left at the start of the world data, which
        // TryLoadWorldFromFile continues reading from.
        var saveFile = new SaveFileInformation();

        // Load the version from the file (important for migration of old files).
        saveFile.Version = reader.ReadUInt32();

        saveFile.Name = reader.ReadString();
        saveFile.AutoSave = reader.ReadBoolean();

        DifficultyModeSetting mode = null;
        // Stays default for files older than version 97, which carry no settings block.
        DifficultySettings settings = default;
        // Versions 58–96 stored one bool: true picks the first tutorial mode, false the default
        // mode. Files before 58 store no mode at all.
        if(saveFile.Version >= 58 && saveFile.Version < 97)
        {
            mode = reader.ReadBoolean() ? Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.HasTutorial) : Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.IsDefault);
        }
        if (saveFile.Version >= 97)
        {
            settings = DifficultySettings.Load(reader, saveFile.Version);
            var difficultyModeGuid = reader.ReadString();
            // An unknown GUID yields null, which falls back to the default mode below.
            mode = Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.PersistentGUID == difficultyModeGuid);
        }

        if(mode == null)
        {
            // Can still be null if no mode is marked default.
            mode = Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.IsDefault);
        }

        saveFile.DifficultyMode = mode;
        saveFile.DifficultySettings = settings;
        saveFile.FilePath = fileInfo.FullName;
        // The last-played date comes from the file's write time, not from its contents.
        saveFile.LastPlayedDate = fileInfo.LastWriteTime;
        return saveFile;
    }

    /// <summary>
    /// Return the savefile name that is being displayed in the UI.
    /// </summary>
    /// <returns>The name to display.</returns>
    public string GetDisplayName()
    {
        if (!AutoSave)
        {
            return Name;
        }

        // Only the displayed name gets the localized suffix. Name itself stays unchanged.
        return Name + I2.Loc.LocalizationManager.GetTermTranslation("StartScene/LoadGame/Autosave");
    }

    /// <summary>
    /// Generates savefile information for an autosave based of an old save.
    /// </summary>
    /// <param name="save">The information the generated save is based on.</param>
    /// <returns>The new save info.</returns>
    public static SaveFileInformation GenerateAutoSave(SaveFileInformation save)
    {
        // Keeps the name and difficulty. The file name gets the autosave suffix.
        return GenerateNew(save.Name, true, save.DifficultyMode, save.DifficultySettings);
    }

    /// <summary>
    /// Generates a save information with the name and save type.
    /// </summary>
    /// <param name="name">Name of the savefile (valid as a file name).</param>
    /// <param name="autoSave"></param>
    /// <returns>The generated savefile info.</returns>
    public static SaveFileInformation GenerateNew(string name, bool autoSave, DifficultyModeSetting mode, DifficultySettings difficulty)
    {
        // A null basePath means the default save folder, with a uniqueness check.
        return GenerateNew(null, name, autoSave, mode, difficulty);
    }


    /// <summary>
    /// Generates a save information with the name and save type.
    /// </summary>
    /// <param name="name">Name of the savefile (valid as a file name).</param>
    /// <param name="autoSave"></param>
    /// <returns>The generated savefile info.</returns>
    public static SaveFileInformation GenerateNew(string basePath, string name, bool autoSave, DifficultyModeSetting mode, DifficultySettings difficulty)
    {
        // Only the file name is sanitized. Name keeps the raw text, for example "a/b" is stored as
        // a file named "a_b".
        var filename = name;
        // Prevent illegal characters (For usage in file names)
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            filename = filename.Replace(c, '_');
        }

        if (autoSave)
        {
            filename += SaveSystem.AutoSaveString;
        }

        // Make the file length unique.
        string path;
        // Uniqueness is enforced only in the default folder. With an explicit basePath, an
        // existing file at that path is overwritten on save.
        if (string.IsNullOrEmpty(basePath))
        {
            path = Path.Combine(SaveSystem.SaveFileFolderPath, filename + SaveSystem.SaveFileExtension);
            if (File.Exists(path))
            {
                path = MakeFilenameUnique(path);
            }
        }
        else
        {
            path = Path.Combine(basePath, filename + SaveSystem.SaveFileExtension);
        }

        return new SaveFileInformation()
        {
            FilePath = path,
            Name = name,
            Version = SaveSystem.VERSION,
            LastPlayedDate = DateTime.Now,
            AutoSave = autoSave,
            DifficultyMode = mode,
            DifficultySettings = difficulty,
        };
    }

    /// <summary>
    /// Appends an increasing number until no file exists: "Run.onbu" → "Run 1.onbu" → "Run 2.onbu".
    /// A free path is returned unchanged.
    /// </summary>
    public static string MakeFilenameUnique(string path)
    {

        string directory = Path.GetDirectoryName(path);
        string filename = Path.GetFileNameWithoutExtension(path);
        string extension = Path.GetExtension(path);

        int i = 1;
        while (true)
        {
            if (!File.Exists(path))
            {
                return path;
            }
            path = Path.Combine(directory, filename + " " + i + extension);
            i++;
        }
    }
}
