/*
 * Exposes a settings-saved event and a call that initialises the modules.
 */
using System;

namespace Shared.Settings
{
    public interface ISettingsManager
    {
        event EventHandler<SettingsSavedEventArgs> OnSaveSettings;
        void InitModules();
    }
}
