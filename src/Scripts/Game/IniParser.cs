// Reads and writes an INI file such as Settings.ini: "[Section]" lines followed by "Key=Value" lines.
// Open loads the file (if it exists), ReadValue/WriteValue work on the loaded values, Close writes them back.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Holds one file's contents between Open and Close. Sections are keyed by name, and the
    /// unnamed section "" holds keys that come before the first header.
    /// </summary>
    public class IniParser
    {
        /// <summary>
        /// Maps section name to key to value. Both levels use the default string comparer, so names
        /// and keys are case-sensitive: "Audio" and "audio" are separate sections.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Records the order in which sections were first created, so Close writes loaded sections
        /// in file order and appends new ones after them.
        /// </summary>
        private readonly List<string> _sectionOrder = new List<string>();
        private string _path;
        /// <summary>
        /// Set by every WriteValue. Close writes only when it is set, so an Open and Close with
        /// reads alone leaves the file untouched.
        /// </summary>
        private bool _changed;

        /// <summary>
        /// Resets all state even when the file is missing, so values from a previously opened file
        /// never carry over. A missing file starts empty and is created by Close after the first
        /// write.
        /// </summary>
        public void Open(string path)
        {
            _path = path;
            _sections.Clear();
            _sectionOrder.Clear();
            _changed = false;
            if (!File.Exists(path))
            {
                return;
            }

            // Creating "" first puts it at the front of _sectionOrder and gives keys before any
            // header a home.
            Dictionary<string, string> section = GetSection("");
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                // Comment and blank lines are dropped rather than kept, so a Close that rewrites
                // the file loses them.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header seen twice reuses the same dictionary, so its keys merge. A key
                    // repeated later in the file overwrites the earlier value.
                    section = GetSection(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                int separator = line.IndexOf('=');
                // A line without '=' or starting with '=' (empty key) is ignored. The split is at
                // the first '=', so "A = b=c" gives key "A" and value "b=c".
                if (separator > 0)
                {
                    section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        public void Close()
        {
            if (_changed)
            {
                StringBuilder builder = new StringBuilder();
                foreach (string name in _sectionOrder)
                {
                    Dictionary<string, string> section = _sections[name];
                    // Empty sections are skipped, such as "" when the file began with a header.
                    if (section.Count == 0)
                    {
                        continue;
                    }
                    // The unnamed section is written without a header line.
                    if (name.Length > 0)
                    {
                        builder.Append('[').Append(name).Append(']').AppendLine();
                    }
                    foreach (KeyValuePair<string, string> entry in section)
                    {
                        builder.Append(entry.Key).Append('=').Append(entry.Value).AppendLine();
                    }
                    // A blank line follows each section.
                    builder.AppendLine();
                }
                // Creates the target folder first so writing to a new location works.
                string folder = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllText(_path, builder.ToString());
            }
            _changed = false;
        }

        public string ReadValue(string section, string key, string defaultValue)
        {
            // Returns the default when either the section or the key is missing. A key present
            // with an empty value returns "".
            return _sections.TryGetValue(section, out Dictionary<string, string> values) && values.TryGetValue(key, out string value)
                ? value
                : defaultValue;
        }

        public bool ReadValue(string section, string key, bool defaultValue)
        {
            // A missing key gives null, which fails TryParse and yields the default. TryParse
            // accepts "True" or "false" in any case, but "yes" falls back to the default.
            return bool.TryParse(ReadValue(section, key, null), out bool value) ? value : defaultValue;
        }

        public int ReadValue(string section, string key, int defaultValue)
        {
            // The invariant culture makes stored numbers independent of the player's locale.
            return int.TryParse(ReadValue(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        public float ReadValue(string section, string key, float defaultValue)
        {
            // The invariant culture reads "0.5" on every locale and matches the format WriteValue
            // uses.
            return float.TryParse(ReadValue(section, key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;
        }

        public void WriteValue(string section, string key, string value)
        {
            // Null is stored as an empty string, so a later read returns "" rather than the
            // default.
            GetSection(section)[key] = value ?? string.Empty;
            _changed = true;
        }

        public void WriteValue(string section, string key, bool value)
        {
            // bool.ToString gives "True" or "False", which the bool ReadValue parses back.
            WriteValue(section, key, value.ToString());
        }

        public void WriteValue(string section, string key, int value)
        {
            WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteValue(string section, string key, float value)
        {
            // "R" writes a string that parses back to the same float, so 0.1f survives a write and
            // read unchanged.
            WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Looks up a section, creating it and appending it to _sectionOrder if new. Both Open and
        /// WriteValue go through here.
        /// </summary>
        private Dictionary<string, string> GetSection(string name)
        {
            if (!_sections.TryGetValue(name, out Dictionary<string, string> section))
            {
                section = new Dictionary<string, string>();
                _sections.Add(name, section);
                _sectionOrder.Add(name);
            }
            return section;
        }
    }
}
