/*
 * Gives a module a name and a title. IModuleSetup adds a setup form built into a StackPanel.
 */
namespace Shared
{

    public interface IModule
    {

        string GetModuleName();

        string GetModuleTitle();
    }

    public interface IModuleSetup : IModule
    {
        void AddSetupForm(Shared.Settings.ISettingsManager manager, System.Windows.Controls.StackPanel stackPanel);
    }

}
