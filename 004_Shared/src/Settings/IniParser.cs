/*
 * Keeps the whole ini file in memory as sections of key/value pairs, both matched without regard
 * to case, with every access to that copy behind one lock. SetValue changes the in-memory copy and
 * also queues the change. SaveIniFile then rereads the file, replays only the queued changes and
 * writes every section back. Init must run first, or reads and writes go to section General.
 */
using System.Text;

namespace Shared.Settings
{
    /// <summary>
    /// The one ini file beside the executables, shared by all programs of the suite. Init selects the
    /// program's section "General_&lt;ns&gt;"; a section argument of null or "" means that section, and a
    /// key missing there is read from the suite-wide section "General".
    /// </summary>
    public static class IniParser
    {
        public const string General = "General";
        private static readonly object _lock = new();
        private static Dictionary<string, Dictionary<string, string>> _sections;
        /// <summary>
        /// Unsaved changes in call order, so a later change to the same key wins when they are
        /// replayed. Init clears the queue, and changes not yet saved are dropped.
        /// </summary>
        private static readonly List<(string Section, string Key, string Value)> _changes = new();
        /// <summary>
        /// Stays General until Init runs.
        /// </summary>
        private static string _currentSection = General;

        public static string FilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini");

        public static void Init(string ns)
        {
            lock (_lock)
            {
                _currentSection = "General_" + ns;
                _changes.Clear();
                Load();
            }
        }

        private static void Load()
        {
            _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            // A missing file gives no sections, and GetSection then creates empty ones on demand.
            if (!File.Exists(FilePath)) return;
            Dictionary<string, string> section = null;
            foreach (var raw in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                var line = raw.Trim();
                // Blank lines and lines starting with ; or # are skipped. They are not kept, so a
                // save writes no comment lines back.
                if (line.Length == 0 || line.StartsWith(';') || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    // line[1..^1] strips the brackets. A header that appears again later adds to
                    // the same section, since names are matched without regard to case.
                    section = GetSection(line[1..^1]);
                    continue;
                }
                // For a line such as " Port = 4711 " the key is "Port" and the value "4711".
                // Because eq must be above 0, lines with no '=' or starting with '=' are skipped,
                // and so is any line before the first header. A repeated key keeps its last value.
                int eq = line.IndexOf('=');
                if (section != null && eq > 0)
                    section[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        private static Dictionary<string, string> GetSection(string name)
        {
            // Load assigns _sections before it reads any line, so the GetSection calls made from
            // Load never reload.
            if (_sections == null) Load();
            if (!_sections.TryGetValue(name, out var section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _sections[name] = section;
            }
            return section;
        }

        private static string SectionName(string section) => string.IsNullOrEmpty(section) ? _currentSection : section;

        public static string GetString(string key, string defaultValue = "", string logFile = null)
        {
            lock (_lock)
            {
                if (GetSection(SectionName(logFile)).TryGetValue(key, out var value)) return value;
                // Falls back to General only when no section was named. A section passed
                // explicitly gets no fallback.
                if (string.IsNullOrEmpty(logFile) && GetSection(General).TryGetValue(key, out value)) return value;
                return defaultValue;
            }
        }

        public static int GetInt(string key, int defaultValue = 0, string section = null)
        {
            // A missing key reads as "" and fails to parse, so missing and malformed values both
            // give the default.
            return int.TryParse(GetString(key, "", section), out int value) ? value : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false, string section = null)
        {
            // bool.TryParse accepts "true" or "false" in any case, but not 1 or yes.
            return bool.TryParse(GetString(key, "", section), out bool value) ? value : defaultValue;
        }

        public static void SetValue(string key, object value, string section = null)
        {
            lock (_lock)
            {
                // A null value is stored as "".
                GetSection(SectionName(section))[key] = value?.ToString() ?? "";
                _changes.Add((SectionName(section), key, value?.ToString() ?? ""));
            }
        }

        public static List<string> GetSections()
        {
            lock (_lock)
            {
                if (_sections == null) Load();
                // Returns a copy of the names, so callers can enumerate it outside the lock.
                return _sections.Keys.ToList();
            }
        }

        public static void SaveIniFile()
        {
            lock (_lock)
            {
                // Other programs save into the same file: it is read again and only this program's changes are applied.
                Load();
                foreach (var change in _changes)
                    GetSection(change.Section)[change.Key] = change.Value;
                _changes.Clear();
                var text = new StringBuilder();
                foreach (var section in _sections ?? new())
                {
                    text.AppendLine("[" + section.Key + "]");
                    foreach (var entry in section.Value)
                        text.AppendLine(entry.Key + "=" + entry.Value);
                    text.AppendLine();
                }
                File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
            }
        }
    }
}
