namespace Shared.Settings
{
    /// <summary>
    /// Typed view on the current ini section. Settings forms bind to its indexer
    /// (path "Settings[key]"), so a field reads and writes the ini value of that key. The suite-wide
    /// keys (GeneralKeys) are read and written in section General instead.
    /// </summary>
    public class SettingsStore : ISettingsStore
    {
        /// <summary>
        /// Held in section General for all programs, where callers also read them with
        /// IniParser.GetX(key, default, "General").
        /// </summary>
        public static readonly string[] GeneralKeys = { "Dev", "LaengenMassstab" };

        private static string Section(string key) => GeneralKeys.Contains(key) ? IniParser.General : null;

        public string this[string key]
        {
            get => IniParser.GetString(key, "", Section(key));
            set => IniParser.SetValue(key, value, Section(key));
        }

        public string GetString(string key) => this[key];

        public void SetValue(string key, string value) => this[key] = value;

        public static string GetStringValue(string key, string defaultValue = "") => IniParser.GetString(key, defaultValue, Section(key));

        public static bool GetBoolValue(string key, bool defaultValue = false) => IniParser.GetBool(key, defaultValue, Section(key));

        public static int GetIntValue(string key, int defaultValue = 0) => IniParser.GetInt(key, defaultValue, Section(key));
    }
}
