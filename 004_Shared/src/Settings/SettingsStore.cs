namespace Shared.Settings
{
    /// <summary>
    /// Typed view on the current ini section. Settings forms bind to its indexer
    /// (path "Settings[key]"), so a field reads and writes the ini value of that key.
    /// </summary>
    public class SettingsStore : ISettingsStore
    {
        public string this[string key]
        {
            get => IniParser.GetString(key);
            set => IniParser.SetValue(key, value);
        }

        public string GetString(string key) => IniParser.GetString(key);

        public void SetValue(string key, string value) => IniParser.SetValue(key, value);

        public static string GetStringValue(string key, string defaultValue = "") => IniParser.GetString(key, defaultValue);

        public static bool GetBoolValue(string key, bool defaultValue = false) => IniParser.GetBool(key, defaultValue);

        public static int GetIntValue(string key, int defaultValue = 0) => IniParser.GetInt(key, defaultValue);
    }
}
