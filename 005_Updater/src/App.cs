/*
 * Keeps the updater to one running instance across the machine: startup claims a named global
 * mutex, warns and shuts down if another process already holds it, and exit releases it.
 */
using System.Windows;

namespace Updater;

/// <summary>
/// Interaktionslogik für "App.xaml"
/// </summary>
public partial class App : Application
{
    private static Mutex? _mutex;

    public App() : base() { CrashReporter.Initialize(); }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Requesting initial ownership makes createdNew false when another process already created
        // this name; the Global prefix makes the name visible across user sessions.
        _mutex = new Mutex(true, "Global\\UpdaterSingleInstance_8A7F3D91-E2B4-4C9A-9F1D-3E6A8B9C2D4F", out bool createdNew);
        if (!createdNew)
        {
            MessageBox.Show(
                "Der Updater läuft bereits in einer anderen Instanz.",
                "Updater bereits gestartet",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            _mutex.Dispose();
            _mutex = null;
            Current.Shutdown();
            return;
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _mutex?.ReleaseMutex();
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
