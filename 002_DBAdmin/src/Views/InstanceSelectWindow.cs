/*
 * Lets the user choose a database instance before the application starts. On load it gets the
 * configured driver, initializes it with this window as its logger and lists the driver's
 * instances, selecting the saved one or else the first. Start saves the choice to the INI file,
 * shuts the driver down and closes with DialogResult true. When no driver is configured, or setup
 * throws, the window shows an error and closes without setting a result, which App reads as false.
 */
using Shared.Database.Driver;
using Shared.Settings;
using Shared.Views.ApplicationLoader;

namespace DBAdmin.Views;

using System;
using System.Windows;

public partial class InstanceSelectWindow : Window, IApplicationLogger
{
    private IDatabaseDriver? _databaseDriver;

    public InstanceSelectWindow()
    {
        InitializeComponent();
        Loaded += OnLoadedLocal;
    }

    private async void OnLoadedLocal(object sender, RoutedEventArgs e)
    {
        _databaseDriver = Helper.GetDriverInstance();
        if (_databaseDriver == null)
        {
            MessageBox.Show("Kein Datenbank-Treiber konfiguriert.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
            return;
        }

        try
        {
            await _databaseDriver.Init(this);
            var instances = await _databaseDriver.GetInstances();
            foreach (var instance in instances)
            {
                Instanz.Items.Add(instance);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Datenbank konnte nicht initialisiert werden:\n\n{ex.Message}", "Fehler",
                MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
            return;
        }

        // If the saved instance is not in the list, nothing is selected, so the first entry is
        // chosen instead.
        Instanz.SelectedValue = IniParser.GetString("Instance", "");
        if (Instanz.SelectedIndex < 0 && Instanz.Items.Count > 0)
            Instanz.SelectedIndex = 0;

        StartButton.IsEnabled = Instanz.Items.Count > 0;
    }

    private async void Starten_Click(object sender, RoutedEventArgs e)
    {
        if (Instanz.SelectedValue == null)
            return;

        IniParser.SetValue("Instance", Instanz.SelectedValue);
        IniParser.SaveIniFile();

        // The driver here only lists instances, so it is shut down before the dialog returns.
        await _databaseDriver!.Shutdown(this);

        DialogResult = true;
        Close();
    }

    /// <summary>
    /// Logging callback handed to the driver; messages go to the console.
    /// </summary>
    public void LogMessage(string message)
    {
        Console.WriteLine(message);
    }
}
