using Shared.Settings;
using System.Windows;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// The settings window of the Betriebswerk: Shared's SettingsWindow with one tab per settings
    /// module under the namespace "Betriebswerk" (BetriebswerkModule, LoksModule, ...). tab is the
    /// module's class name, e.g. "LoksModule". WPF loads SettingsWindow.xaml only for a class of the
    /// Shared assembly, so the window is used as it is rather than derived from.
    /// </summary>
    public static class Main
    {
        public static SettingsWindow GetInstance(Window owner, string? tab)
        {
            return SettingsWindow.GetInstance(owner, "Betriebswerk", tab);
        }
    }
}
