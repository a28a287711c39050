// Stand-in for I2.Loc.LocalizationManager (I2 Localization): terms read from the plain CSV src/Data/Localization.csv
// (header "Term,English[,Other language...]", a language column may be written "Name [code]"), language switching,
// {[Param]} parameters and right-to-left handling. The CSV is found through ONBU_DATA_DIR (pointing at src/Data) or by
// walking up from the program folder or the current folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static readonly Dictionary<string, string> KnownCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", "en" }, { "German", "de" }, { "French", "fr" }, { "Spanish", "es" }, { "Italian", "it" },
            { "Portuguese", "pt" }, { "Russian", "ru" }, { "Polish", "pl" }, { "Turkish", "tr" }, { "Dutch", "nl" },
            { "Chinese", "zh" }, { "Chinese (Simplified)", "zh-CN" }, { "Chinese (Traditional)", "zh-TW" },
            { "Japanese", "ja" }, { "Korean", "ko" }, { "Arabic", "ar" }, { "Hebrew", "he" }, { "Persian", "fa" },
            { "Czech", "cs" }, { "Swedish", "sv" }, { "Ukrainian", "uk" }, { "Hungarian", "hu" }
        };

        private static readonly string[] RtlCodes = { "ar", "he", "fa", "ur" };

        private static List<string> _languages;
        private static List<string> _codes;
        private static Dictionary<string, string[]> _terms;
        private static List<string> _termOrder;
        private static int _current;

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return _languages.Count > 0 ? _languages[_current] : "English";
            }
            set => SetLanguageAndCode(value, GetLanguageCode(value));
        }

        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return _codes.Count > 0 ? _codes[_current] : "en";
            }
            set => SetLanguageAndCode(GetLanguageFromCode(value), value);
        }

        public static bool IsRight2Left => IsRTL(CurrentLanguageCode);

        /// <summary>
        /// applyParameters, localParametersRoot and allowLocalizedParameters are ignored here, so
        /// no {[Param]} values are filled in, whereas I2 applies parameters when applyParameters is
        /// true.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRtl = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            Load();
            int column = _current;
            if (overrideLanguage != null)
            {
                int index = _languages.FindIndex(l => string.Equals(l, overrideLanguage, StringComparison.OrdinalIgnoreCase));
                column = index >= 0 ? index : _codes.FindIndex(c => string.Equals(c, overrideLanguage, StringComparison.OrdinalIgnoreCase));
            }
            if (Term == null || column < 0 || !_terms.TryGetValue(Term, out string[] row))
            {
                // A null term, an unknown term or an unknown override language gives an empty
                // string here, while I2's GetTranslation gives null for a term it cannot find.
                return "";
            }
            string text = column < row.Length && !string.IsNullOrEmpty(row[column]) ? row[column] : row.Length > 0 ? row[0] : "";
            if (FixForRtl && IsRTL(column < _codes.Count ? _codes[column] : null))
            {
                text = ApplyRTLfix(text, maxLineLengthForRTL, ignoreRTLnumbers);
            }
            return text;
        }

        public static string GetTermTranslation(string Term, bool FixForRtl = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            return GetTranslation(Term, FixForRtl, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
        }

        public static void ApplyLocalizationParams(ref string translation, string paramName, string paramValue)
        {
            if (translation != null)
            {
                translation = translation.Replace("{[" + paramName + "]}", paramValue);
            }
        }

        public static void ApplyLocalizationParams(ref string translation, Dictionary<string, string> parameters)
        {
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                ApplyLocalizationParams(ref translation, parameter.Key, parameter.Value);
            }
        }

        public static string FixRTL_IfNeeded(string text, int maxCharacters = 0, bool ignoreNumber = false)
        {
            return IsRight2Left ? ApplyRTLfix(text, maxCharacters, ignoreNumber) : text;
        }

        /// <summary>
        /// This stub only reverses the characters and ignores maxCharacters and ignoreNumbers, so
        /// "abc 12" becomes "21 cba". I2 also shapes Arabic letters and breaks long lines.
        /// </summary>
        public static string ApplyRTLfix(string line, int maxCharacters = 0, bool ignoreNumbers = false)
        {
            if (string.IsNullOrEmpty(line))
            {
                return line;
            }
            char[] characters = line.ToCharArray();
            Array.Reverse(characters);
            return new string(characters);
        }

        public static bool IsRTL(string Code)
        {
            if (string.IsNullOrEmpty(Code))
            {
                return false;
            }
            string language = Code.Split('-')[0];
            return RtlCodes.Any(c => string.Equals(c, language, StringComparison.OrdinalIgnoreCase));
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Load();
            return new List<string>(_languages);
        }

        public static List<string> GetTermsList(string Category = null)
        {
            Load();
            if (string.IsNullOrEmpty(Category))
            {
                return new List<string>(_termOrder);
            }
            return _termOrder.Where(t => t.LastIndexOf('/') >= 0 && t.Substring(0, t.LastIndexOf('/')) == Category).ToList();
        }

        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            Load();
            int index = _codes.FindIndex(c => string.Equals(c, Code, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && !exactMatch && Code != null)
            {
                index = _codes.FindIndex(c => string.Equals(c.Split('-')[0], Code.Split('-')[0], StringComparison.OrdinalIgnoreCase));
            }
            return index >= 0 ? _languages[index] : null;
        }

        public static string GetLanguageCode(string language)
        {
            Load();
            int index = _languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? _codes[index] : (language != null && KnownCodes.TryGetValue(language, out string code) ? code : null);
        }

        public static string GetSupportedLanguage(string Language, bool ignoreDisabled = false)
        {
            Load();
            if (string.IsNullOrEmpty(Language))
            {
                return null;
            }
            string exact = _languages.Find(l => string.Equals(l, Language, StringComparison.OrdinalIgnoreCase));
            return exact ?? _languages.Find(l => l.StartsWith(Language, StringComparison.OrdinalIgnoreCase) || Language.StartsWith(l, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetCurrentDeviceLanguage(bool force = false)
        {
            string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            string name = KnownCodes.FirstOrDefault(pair => pair.Value == code).Key;
            return name ?? "English";
        }

        /// <summary>
        /// RememberLanguage and Force are ignored, and a name and code that match no column leave
        /// the language unchanged. I2 also stores a remembered choice and relocalizes the loaded
        /// objects.
        /// </summary>
        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
        {
            Load();
            int index = _languages.FindIndex(l => string.Equals(l, LanguageName, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                index = _codes.FindIndex(c => string.Equals(c, LanguageCode, StringComparison.OrdinalIgnoreCase));
            }
            if (index >= 0)
            {
                _current = index;
            }
        }

        private static void Load()
        {
            if (_terms != null)
            {
                return;
            }
            _languages = new List<string>();
            _codes = new List<string>();
            _terms = new Dictionary<string, string[]>();
            _termOrder = new List<string>();
            string path = FindCsv();
            if (path == null)
            {
                Debug.LogWarning("[I2 Localization] src/Data/Localization.csv not found; no terms loaded.");
                return;
            }
            List<List<string>> rows = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
            if (rows.Count == 0)
            {
                return;
            }
            List<int> columns = new List<int>();
            for (int i = 1; i < rows[0].Count; i++)
            {
                string header = rows[0][i].Trim();
                if (header == "Type" || header == "Desc" || header.Length == 0)
                {
                    continue;
                }
                int bracket = header.IndexOf('[');
                string language = bracket > 0 ? header.Substring(0, bracket).Trim() : header;
                string code = bracket > 0 ? header.Substring(bracket + 1).TrimEnd(']').Trim() : (KnownCodes.TryGetValue(language, out string known) ? known : language.ToLowerInvariant());
                columns.Add(i);
                _languages.Add(language);
                _codes.Add(code);
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                {
                    continue;
                }
                string[] texts = columns.Select(c => c < row.Count ? row[c] : "").ToArray();
                if (!_terms.ContainsKey(row[0]))
                {
                    _termOrder.Add(row[0]);
                }
                _terms[row[0]] = texts;
            }
        }

        private static string FindCsv()
        {
            string dataDir = Environment.GetEnvironmentVariable("ONBU_DATA_DIR");
            if (!string.IsNullOrEmpty(dataDir) && File.Exists(Path.Combine(dataDir, "Localization.csv")))
            {
                return Path.Combine(dataDir, "Localization.csv");
            }
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "src", "Data", "Localization.csv");
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\uFEFF')
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
