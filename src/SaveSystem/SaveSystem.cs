using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;
using System.Collections;
using System.IO.Compression;

/// <summary>
/// The system that handles the game's saving and loading.
/// </summary>
public class SaveSystem
{
    /// <summary>
    /// The save file extension for Onbu Save files.
    /// </summary>
    public static readonly string SaveFileExtension = ".onbu";

    /// <summary>
    /// The suffix for Autosaves.
    /// </summary>
    public static readonly string AutoSaveString = " (Autosave)";

    /// <summary>
    /// The global save file version.
    /// </summary>
    public const uint VERSION = 109;
    /// <summary>
    /// The game's last compatible save file version.
    /// Save files with this version (or a higher version) but smaller than the current version are migrated.
    /// </summary>
    public const uint LASTCOMPATIBLEVERSION = 99;

    /// <summary>
    /// The path to the main save file folder.
    /// </summary>
    public static string SaveFileFolderPath
    {
        get
        {
            // Per-platform persistent folder from Unity.
            return Application.persistentDataPath + "/Saves";
        }
    }

    /// <summary>
    /// Initialize all systems.
    /// </summary>
    public static void Init()
    {
        // Create a save folder if none exists.
        if(!Directory.Exists(SaveFileFolderPath))
        {
            Directory.CreateDirectory(SaveFileFolderPath);
        }
    }

    /// <summary>
    /// Return if a file save is compatible with the current version for loading.
    /// </summary>
    /// <param name="save">The save file info.</param>
    /// <returns></returns>
    public static bool IsCompatible(SaveFileInformation save)
    {
        // Accepts versions 99 through 109 inclusive. Files from newer builds are rejected too.
        return save.Version >= LASTCOMPATIBLEVERSION && save.Version <= VERSION;
    }

    /// <summary>
    /// Returns the count of save files in the save folder.
    /// </summary>
    /// <returns>The save file count.</returns>
    public static int GetSaveFileCount()
    {
        // Create a save folder if none exists -> no save file.
        if (!Directory.Exists(SaveFileFolderPath))
        {
            Directory.CreateDirectory(SaveFileFolderPath);
            return 0;
        }

        int count = 0;

        // Count all files in the save folder.
        foreach (var file in Directory.GetFiles(SaveFileFolderPath, "*" + SaveFileExtension, SearchOption.AllDirectories))
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Gets a list of all save files. If a file is corrupt, it is not returned.
    /// First: the newest file.
    /// Last: the oldest file.
    /// </summary>
    /// <returns>The list of save files.</returns>
    public static List<SaveFileInformation> GetAllSaveFiles()
    {
        // Reads every save header on each call. Callers such as AutoSave pay that cost each time.
        var returnList = new List<SaveFileInformation>();

        // Create a save folder if none exists -> no save file.
        if (!Directory.Exists(SaveFileFolderPath))
        {
            Directory.CreateDirectory(SaveFileFolderPath);
            return returnList;
        }

        // Iterate files sorted by the date, newest first.
        foreach (var saveFile in new DirectoryInfo(SaveFileFolderPath).GetFiles("*" + SaveFileExtension, SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime))
        {
            // There may be corrupt files, therefore take the failable approach
            // (assign null on fail instead of throwing an exception and returning nothing).
            var info = ReadSaveFileInformation(saveFile);
            if (info != null)
            {
                returnList.Add(info);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Returns the file of the newest save.
    /// </summary>
    /// <returns>The newest save file.</returns>
    public static SaveFileInformation GetNewestSaveFile()
    {
        // Null when no save can be read.
        return GetAllSaveFiles().FirstOrDefault();
    }


    /// <summary>
    /// Returns info of a save file; returns null if file does not exist or does not load correctly.
    /// </summary>
    /// <param name="fileInfo">The file to load.</param>
    /// <returns>Savegame information.</returns>
    static SaveFileInformation ReadSaveFileInformation(FileInfo fileInfo)
    {
        // File does not exist -> exit loading.
        if (!File.Exists(fileInfo.FullName))
        {
            return null;
        }

        try
        {
            // File name must not contain .old at the end.
            if (!fileInfo.FullName.EndsWith("old"))
            {
                // Open the file.
                using (FileStream fileStream = File.OpenRead(fileInfo.FullName))
                {
                    // Saves are raw deflate data with no file header of their own, matching
                    // SaveWorldToFile.
                    using (DeflateStream deflateStream = new DeflateStream(fileStream, CompressionMode.Decompress))
                    {
                        BinaryReader reader = new BinaryReader(deflateStream);

                        // Load the information from the file.
                        SaveFileInformation returnInfo = SaveFileInformation.Load(fileInfo, reader);

                        return returnInfo;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Logs and returns null so a single bad file does not hide the rest of the list.
            Debug.LogException(e);
            return null;
        }

        return null;
    }

    /// <summary>
    /// Loads the world from a file. 
    /// </summary>
    /// <param name="savefileInfo">The save file to load.</param>
    /// <returns>An enumerator that can be used with a coroutine.</returns>
    public static IEnumerator Load(SaveFileInformation saveFile)
    {
        // A new world is generated only when the file path is empty or the file does not exist
        // yet, as for a fresh GenerateNew info. A failed load does not fall back to generation.
        var generateNewWorld = true;
        // Load the world if the file path is not empty.
        if (!string.IsNullOrEmpty(saveFile.FilePath) && File.Exists(saveFile.FilePath))
        {
            // If there already is a world, delete it.
            if (Game.Data.World != null)
            {
                // The old world is destroyed first. After a failed load, Game.Data.World stays
                // null and the popup returns to the start screen.
                Game.Data.World.Destroy();
                Game.Data.World = null;
            }

            // Load the world.
            if (!TryLoadWorldFromFile(saveFile.FilePath, out Game.Data.World, out Exception exception))
            {
                Debug.LogError("Could not load Savefile " + saveFile.GetDisplayName());
                Debug.LogException(exception);
                UISystem.ShowErrorPopup(I2.Loc.LocalizationManager.GetTermTranslation("StartScene/LoadGame/CouldNotLoad"), exception.Message, () =>
                {
                    SceneManager.LoadScene("Scenes/Startscreen", LoadSceneMode.Single);
                });
            }

            generateNewWorld = false;
        }

        // Create a new world.
        if (generateNewWorld)
        {
            // Uses the difficulty stored in the info for the new world.
            yield return Game.SceneReferences.StartCoroutine(World.GenerateWorld(saveFile.DifficultyMode, saveFile.DifficultySettings));
        }
    }

    /// <summary>
    /// Loads the current world into a save file.
    /// </summary>
    /// <param name="savefileInfo">The savefile to overwrite.</param>
    public static void Save(SaveFileInformation saveFile)
    {
        if (saveFile == null)
        {
            return;
        }

        var world = Game.Data.World;

        if (world != null)
        {
            // Try to save.
            SaveWorldToFile(world, saveFile);
        }
    }

    /// <summary>
    /// Autosaves a game if autosaving is enabled.
    /// </summary>
    public static void AutoSave(SaveFileInformation saveFile)
    {
        // An autosave info is simply overwritten. For a manual save, the newest autosave with the
        // same Name is reused, or a new one is created.
        if (saveFile == null)
        {
            return;
        }

        // Normal save.
        if (saveFile.AutoSave)
        {
            Save(saveFile);
        }

        // Overwrite autosave.
        else
        {
            if (Game.Data.World != null)
            {
                // Matched by Name, not by path. With duplicates, the newest wins because of
                // GetAllSaveFiles' ordering.
                SaveFileInformation autoSaveFile = GetAllSaveFiles().FirstOrDefault(s => s.AutoSave && s.Name == saveFile.Name);
                // Overwrite autosave.
                if (autoSaveFile != null)
                {
                    Save(autoSaveFile);
                }
                // Generate a new autosave.
                else
                {
                    Save(SaveFileInformation.GenerateAutoSave(saveFile));
                }
            }
        }
    }

    /// <summary>
    /// Replacement order: write .tmp, delete the old .bak, rename the save to .bak, rename .tmp to
    /// the save. The old .bak is removed only after .tmp is fully written. Returns false with the
    /// exception instead of throwing.
    /// </summary>
    public static bool SecureSave(string filePath, byte[] data, out Exception exception)
    {
        exception = null;
        try
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                // Thrown into this method's own catch, so callers get it through the out
                // parameter.
                exception = new Exception("Secure Save: Game not saved - String empty or null");
                throw exception;
            }
            // If a save file with the same name already exists, write to a temporary file first.
            // Then delete the .bak file (if exists) and move the current .onbu to a .bak
            // finally, move the temporary .onbu.tmp to the .onbu
            if (File.Exists(filePath))
            {
                // Write to temporary file.
                if (!WriteFile(data, filePath + ".tmp"))
                {
                    exception = new Exception("Could not write temporary file.");
                    throw exception;
                }

                // Delete old backup.
                if (File.Exists(filePath + ".bak"))
                {
                    // File.Move fails when the target exists, so the old backup is removed first.
                    File.Delete(filePath + ".bak");
                }

                // Move old save to backup.
                if (File.Exists(filePath))
                {
                    File.Move(filePath, filePath + ".bak");
                }

                // Overwrite old save.
                File.Move(filePath + ".tmp", filePath);
            }
            else
            {
                // Just write the information.
                if (!WriteFile(data, filePath))
                {
                    exception = new Exception("Could not write temporary file.");
                    throw exception;
                }
            }
        }
        catch (Exception e)
        {
            // If the process failed between the two renames, the save path is empty. The newer
            // .tmp is preferred over the .bak for restoring it.
            if (!File.Exists(filePath) && File.Exists(filePath + ".tmp"))
            {
                File.Move(filePath + ".tmp", filePath);
            }
            else if (!File.Exists(filePath) && File.Exists(filePath + ".bak"))
            {
                File.Move(filePath + ".bak", filePath);
            }


            exception = e;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Attempts loading the world from a file. If an exception occured, the exception is returned.
    /// </summary>
    /// <param name="path">The path of the savefile.</param>
    /// <param name="world">The world variable.</param>
    /// <param name="exception">The exception that occured.</param>
    /// <returns>Whether the world was loaded.</returns>
    static bool TryLoadWorldFromFile(string path, out World world, out Exception exception)
    {
        // Reads the main file directly. The .tmp/.bak recovery of SecureLoad is not used here.
        try
        {
            var fileInfo = new FileInfo(path);
            // Open the file.
            using (FileStream fileStream = File.OpenRead(path))
            {
                using (DeflateStream deflateStream = new DeflateStream(fileStream, CompressionMode.Decompress))
                {
                    BinaryReader reader = new BinaryReader(deflateStream);

                    // Load general save file info.
                    var saveFile = SaveFileInformation.Load(fileInfo, reader);
                    // Load the world.
                    world = World.LoadWorld(reader, saveFile.Version, saveFile.Name);

                    exception = null;
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            world = null;
            exception = e;
            return false;
        }
    }

    /// <summary>
    /// Save the game into a save file.
    /// </summary>
    /// <param name="world">World to save.</param>
    /// <param name="info">Savefile info.</param>
    static void SaveWorldToFile(World world, SaveFileInformation savefile)
    {
        // An empty path skips saving with a warning rather than throwing.
        if (string.IsNullOrWhiteSpace(savefile.FilePath))
        {
            Debug.LogWarning("Game not saved - Probably Editor Savegame");
            return;
        }

        byte[] data;
        // Write into memory first.
        using (MemoryStream memoryStream = new MemoryStream())
        {
            // ToArray runs only after the deflate stream is disposed, which flushes its last
            // block. MemoryStream.ToArray still works after the stream is closed.
            using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
            {
                BinaryWriter writer = new BinaryWriter(deflateStream);

                // Header first, then the world. TryLoadWorldFromFile reads them in the same order.
                savefile.Save(writer);
                world.Save(writer);
            }
            data = memoryStream.ToArray();
        }

        if (!SecureSave(savefile.FilePath, data, out Exception exception))
        {
            // Save errors are rethrown. Save and AutoSave do not catch them.
            throw exception;
        }
    }

    /// <summary>
    /// Delete a save file.
    /// </summary>
    /// <param name="save"></param>
    public static void DeleteSave(SaveFileInformation save)
    {
        // The .bak and .tmp copies are removed as well, so recovery code cannot bring the save
        // back.
        if (File.Exists(save.FilePath))
        {
            File.Delete(save.FilePath);
        }
        if (File.Exists(save.FilePath + ".bak"))
        {
            File.Delete(save.FilePath + ".bak");
        }
        if (File.Exists(save.FilePath + ".tmp"))
        {
            File.Delete(save.FilePath + ".tmp");
        }
    }

    /// <summary>
    /// Loads a savefile.
    /// </summary>
    /// <param name="save"></param>
    public static void LoadSave(SaveFileInformation save)
    {
        // The save must be set before the scene load.
        Game.CurrentSaveFile = save;

        SceneManager.LoadScene("Scenes/Main", LoadSceneMode.Single);
    }

    /// <summary>
    /// Loads the last used savefile.
    /// </summary>
    public static void LoadLastSave()
    {
        // Null when no readable save exists.
        Game.CurrentSaveFile = GetNewestSaveFile();
        SceneManager.LoadScene("Scenes/Main", LoadSceneMode.Single);
    }

    /// <summary>
    /// Tries .tmp only when the save itself is missing, then the save, then .bak if reading the
    /// save throws. success is false whenever no data came back.
    /// </summary>
    public static byte[] SecureLoad(string filePath, out bool success, out Exception exception)
    {
        byte[] outData = null;
        try
        {
            exception = null;
            // If only a .tmp file exists, the program crashed during the atomic switch,
            // so load the .tmp file.
            if (File.Exists(filePath + ".tmp") && !File.Exists(filePath))
            {
                exception = null;
                outData = ReadFile(filePath + ".tmp");
            }
            // If the .regular file exists, just load it.
            else if (File.Exists(filePath))
            {
                try
                {
                    exception = null;
                    outData = ReadFile(filePath);
                }
                // If the loading fails, something corrupted the .regular file, so load the .bak file (i.e state before last save).
                catch
                {
                    // A failure reading .bak goes to the outer catch. A missing .bak leaves the
                    // data null with no exception.
                    Debug.LogError("Could not load save file... Trying to load backup.");
                    // Successful atomic swap process.
                    if (File.Exists(filePath + ".bak"))
                    {
                        exception = null;
                        outData = ReadFile(filePath + ".bak");
                    }
                    // Should not happen, always write .bak file before removing.
                    // But in case the .bak file is somehow lost, nothing can be done.
                    else
                    {
                        Debug.LogError("No backup found.");
                    }
                }
            }
            // No files could be found.
            else
            {
                // Neither the save nor a lone .tmp exists.
                throw new FileNotFoundException("Could not find save file.");
            }
        }
        catch (Exception e)
        {
            exception = e;
            success = false;
            return outData;
        }

        // If the data is null, opened file was empty or only contained null data.
        if (outData != null)
        {
            success = true;
        }
        else
        {
            success = false;
        }

        return outData;
    }

    private static byte[] ReadFile(string filePath)
    {
        using (FileStream fileStream = File.OpenRead(filePath))
        {
            BinaryReader reader = new BinaryReader(fileStream);
            byte[] data = new byte[fileStream.Length];
            data = reader.ReadBytes(data.Length);
            return data;
        }
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. On failure the partial file is deleted and
    /// false is returned instead of throwing.
    /// </summary>
    private static bool WriteFile(byte[] data, string filePath)
    {
        try
        {
            using (FileStream fileStream = File.Open(filePath, FileMode.Create))
            {
                BinaryWriter writer = new BinaryWriter(fileStream);

                writer.Write(data);
            }

            return true;
        }
        catch
        {
            // Delete file if written incompletely
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            return false;
        }
    }
}
