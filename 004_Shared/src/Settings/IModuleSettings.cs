/*
 * Settings modules add a form to a StackPanel. IModuleSettings<T> also requires a static
 * GetInstance on the implementing type.
 */
namespace Shared.Settings
{

    public interface IModuleSettingsBase : IModule
    {
        void AddSettingsForm(Shared.Settings.ISettingsManager manager, System.Windows.Controls.StackPanel stackPanel);
    }


    public interface IModuleSettings<T> : IModuleSettingsBase  where T : IModuleSettings<T>
    {
        static abstract T GetInstance();
    }

    }
