/*
 * Sets up logging to daily rolling files at startup and sends unhandled exceptions from the UI
 * dispatcher, the AppDomain and unobserved tasks into that log. OnStartup both creates the logger
 * and attaches the three handlers, so none of them is active before it runs. The dispatcher
 * handler logs OperationCanceledException as a warning and keeps the app running. Any other
 * dispatcher exception is logged as fatal, the log is flushed and the application shuts down with
 * exit code -1. The AppDomain handler only logs and flushes, and the task handler logs and marks
 * the exception observed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ESTW.UZ;
using Serilog;
using Shared;

namespace ESTW;

public partial class App : BaseApplication
{
    /// <summary>
    /// The standard font family used for UI, see [DIN 1451](https://de.wikipedia.org/wiki/DIN_1451)
    /// </summary>
    public static readonly FontFamily? FontFamily = new(new Uri("pack://application:,,,/"), "./Fonts/#DIN 1451 Mittelschrift");

    /// <summary>
    /// The global Serilog logger is built first so every later Log call, including those in the
    /// handlers, has a sink. With a daily rolling interval a date is inserted into "app-.log" for
    /// each file, at most 10 files are kept, and each is capped at 1024*1024*1024 bytes (1 GiB).
    /// </summary>
    private void OnStartup(object sender, StartupEventArgs e)
    {
        // 1) Logging
        Log.Logger = new LoggerConfiguration()
                        .MinimumLevel.Debug()
                        .WriteTo.File(
                            "app-.log",
                            outputTemplate:
                            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            rollingInterval: RollingInterval.Day,
                            retainedFileCountLimit: 10,
                            fileSizeLimitBytes: 1024 * 1024 * 1024)
                        .CreateLogger();

        Log.Information("WPF startet… .NET={DotNet} | OS={OS}",
            Environment.Version,
            RuntimeInformation.OSDescription);

        // 2) Fatalen Handler anhängen (UI-Thread)
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        // Raised for exceptions that escape non-UI threads; this handler does not stop
        // termination, it only logs and flushes.
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    /// <summary>
    /// Static guard set the first time the catch block below is entered, so the work in that block
    /// runs at most once per process.
    /// </summary>
    private static bool _handlingFatal;

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        try
        {
            // OperationCanceledException nicht als fatal behandeln, nur loggen
            if (e.Exception is OperationCanceledException)
            {
                Log.Warning(e.Exception, "Dispatcher exception (OperationCanceled)");
                // Marking it handled keeps WPF from treating it as a crash; the finally block also
                // skips shutdown for this exception type.
                e.Handled = true; // hier: nicht das ganze Fenster/Anwendung abschießen
                return;
            }

            Log.Fatal(e.Exception, "Dispatcher unhandled exception → App wird beendet");
            // Handled is set here, and the shutdown itself happens in finally so that it also runs
            // if logging throws.
            e.Handled = true;
        }
        catch (Exception) // alles schlucken – wir sind im Fatal-Pfad
        {
            if (!_handlingFatal)
            {
                _handlingFatal = true;
                    
                try
                {
                }
                catch
                {
                    /* niemals erneut werfen */
                }
            }
        }
        finally
        {
            // Same type test as the early return, so only non-cancellation exceptions reach the
            // flush and the shutdown.
            if (e.Exception is not OperationCanceledException)
            {
                try
                {
                    // Flushing before Shutdown writes any buffered events to the file, including
                    // the fatal entry.
                    Log.CloseAndFlush();
                }
                catch
                {
                    /* ignore */
                }

                Current.Shutdown(-1);
            }
        }
    }

    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        try
        {
            // ExceptionObject need not be an Exception; the as-cast then yields null and only the
            // message and IsTerminating are logged.
            Log.Fatal(e.ExceptionObject as Exception,
                "AppDomain unhandled exception (IsTerminating={Term})", e.IsTerminating);
        }
        catch
        {
            /* ignore */
        }
        finally
        {
            try
            {
                Log.CloseAndFlush();
            }
            catch
            {
                /* ignore */
            }
        }
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        // Schlucken, damit der Prozess nicht mitgenommen wird (sofern nicht kritisch)
        try
        {
            Log.Error(e.Exception, "Unobserved Task exception");
            // SetObserved stops the task exception from escalating further once it has been
            // logged.
            e.SetObserved();
        }
        catch
        {
            /* ignore */
        }
    }
}
