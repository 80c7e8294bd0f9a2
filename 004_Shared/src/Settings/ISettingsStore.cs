/*
 * Gets and sets settings as string values under string keys.
 */
namespace Shared.Settings
{
    public interface ISettingsStore
    {
        string GetString(string key);
        void SetValue(string key, string value);
    }
}
