using System.Windows;
using Shared.Settings;
using Shared.Views.ApplicationLoader;
using Shared.Views.Setup;

namespace Shared
{
    /// <summary>
    /// Root of the App.xaml of Betriebswerk, DBAdmin and ESTW. Before WPF opens the StartupUri
    /// window it selects the program's ini section (its namespace), runs the first-run setup,
    /// OnBeforeDatabaseLoad and the ApplicationLoader with the database; on exit the database is shut
    /// down.
    /// </summary>
    public class BaseApplication : Application, IApplicationLogger
    {
        private readonly Database.Database _database = new();
        private bool _databaseLoaded;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The dialogs below close before the StartupUri window opens; none of them may end the
            // program by being the last window closed.
            ShutdownMode shutdownMode = ShutdownMode;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            IniParser.Init(GetType().Namespace);
            base.OnStartup(e);

            // The setup modules (database driver, path, instance) live in Shared.
            if (!IniParser.GetBool("SetupCompleted"))
                SetupDialog.GetInstance(nameof(Shared)).ShowDialog();

            // Without a finished setup or when the program refuses, it ends here; Environment.Exit
            // keeps WPF from opening the StartupUri window, which needs the database.
            if (!IniParser.GetBool("SetupCompleted") || !OnBeforeDatabaseLoad())
                Environment.Exit(0);

            ApplicationLoader.ShowDialog(new IOnStartupInitializationComponent[] { _database });
            _databaseLoaded = true;
            ShutdownMode = shutdownMode;
        }

        /// <summary>
        /// Runs after the setup and before the database is loaded; false ends the program.
        /// </summary>
        protected virtual bool OnBeforeDatabaseLoad()
        {
            return true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Run off the UI thread so a driver awaiting on it cannot deadlock the exit.
            if (_databaseLoaded)
                Task.Run(() => _database.Shutdown(this)).Wait();
            base.OnExit(e);
        }

        public void LogMessage(string message)
        {
            Console.WriteLine(message);
        }
    }
}
