using System.Windows;
using System.Windows.Threading;

namespace Updater;

/// <summary>
/// Logs every unhandled exception to updater-crash.log beside the executable. Runs before the ini
/// file is loaded, so it needs no settings.
/// </summary>
public static class CrashReporter
{
    private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater-crash.log");

    public static void Initialize()
    {
        Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (s, e) => Log("AppDomain unhandled exception", e.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            Log("Unobserved Task exception", e.Exception);
            e.SetObserved();
        };
    }

    /// <summary>
    /// A cancellation is logged and survived; anything else ends the Updater with exit code -1.
    /// </summary>
    private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Log("Dispatcher unhandled exception", e.Exception);
        e.Handled = true;
        if (e.Exception is not OperationCanceledException)
            Application.Current.Shutdown(-1);
    }

    private static void Log(string message, Exception exception)
    {
        try
        {
            File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}: {exception}{Environment.NewLine}");
        }
        catch
        {
            // Nothing left to report to.
        }
    }
}
