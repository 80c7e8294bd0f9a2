/*
 * Buffers log lines in memory and appends them to one file per run, named by the start time, while
 * echoing each line to the console at once. The static constructor takes the directory from the
 * "LogPath" setting and creates it. It hooks process exit, unhandled exceptions and Ctrl+C, and
 * starts a 30-second timer, each of which calls FlushLogs. WriteLog and FlushLogs share LogBuffer
 * under LockObject, so a line reaches the file only at the next tick or hooked event.
 */
using Shared.Settings;

namespace Shared
{
    public static class Logger
    {
        /// <summary>
        /// Set once in the static constructor; because the name holds the start time to the second,
        /// each process run writes a new file.
        /// </summary>
        private static readonly string LogFilePath;
        private static readonly object LockObject = new();

        private static readonly List<string> LogBuffer = new();

        /// <summary>
        /// Kept in a static field so the timer object stays reachable for the life of the process.
        /// </summary>
        private static readonly Timer FlushTimer;

        static Logger()
        {
            // With no "LogPath" setting the directory is a "Logs" folder under the application
            // base directory; CreateDirectory does nothing when it already exists.
            string logDir = IniParser.GetString("LogPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"));
            Directory.CreateDirectory(logDir);

            // Local start time as year-month-day_hour-minute-second, with dashes instead of colons
            // so the name is valid as a file name.
            string logFileName = $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log";

            LogFilePath = Path.Combine(logDir, logFileName);

            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Console.CancelKeyPress += OnCancelKeyPress;

            // First flush 30 seconds after the first use of Logger, then every 30 seconds on a
            // thread-pool thread, which is why FlushLogs takes the lock.
            FlushTimer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        private static void TimerCallback(object state)
        {
            FlushLogs();
        }


        private static void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            FlushLogs();
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            FlushLogs();
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            FlushLogs();
        }

        /// <summary>
        /// The lock is held during the file write, so concurrent WriteLog calls wait rather than
        /// add to a list being written; Clear runs only after AppendAllLines returns, so a failed
        /// write leaves the lines buffered.
        /// </summary>
        private static void FlushLogs()
        {
            lock (LockObject)
            {
                if (LogBuffer.Count > 0)
                {
                    File.AppendAllLines(LogFilePath, LogBuffer);
                    LogBuffer.Clear();
                }
            }
        }

        private static void WriteLog(object obj, string message, string caller = null)
        {
            // A Type argument logs that type's name, as with typeof(SensorenManager); any other
            // object logs its runtime type name, and a null obj throws here.
            string classname = obj is Type t ? t.Name : obj.GetType().Name;

            // Example: "14:03:07.125 [SensorenManager.SensorMeldung] Sensor S1: FREI"; without a
            // caller the brackets hold only the class name.
            string line = $"{DateTime.Now:HH:mm:ss.fff} [{classname}{(caller != null ? "." + caller : "")}] {message}";

            // The console write happens outside the lock, so console order across threads can
            // differ from file order.
            Console.WriteLine(line);
            lock (LockObject)
            {
                LogBuffer.Add(line);
            }
        }


        public static void LogInfo(object obj, string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            WriteLog(obj, message, caller);
        }

        public static void LogError(object obj, string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            WriteLog(obj, message, caller);
        }

        public static void LogDebug(object obj, string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            // The setting is read on every call, so a change to "Debug" takes effect for the next
            // message.
            if (SettingsStore.GetBoolValue("Debug"))
            {
                WriteLog(obj, message, caller);
            }
        }

        public static void LogException(object obj, Exception exception)
        {
            // No caller is passed, so the brackets hold only the class name.
            WriteLog(obj, exception.Message);
        }


        public static void LogException(object obj, string message)
        {
            WriteLog(obj, message);
        }

        public static void AddSeparator(object obj, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            WriteLog(obj, "============================================================================================================================", caller);
        }
    }
}
