namespace Shared.Settings
{
    /// <summary>
    /// Raised by ISettingsManager.OnSaveSettings once the ini file is written.
    /// </summary>
    public class SettingsSavedEventArgs : EventArgs
    {
    }
}
