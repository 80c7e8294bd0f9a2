/*
 * Lets the user choose a database instance and stores the choice as the INI setting 'Instance'. On
 * load the window gets a driver from Helper, initializes it with itself as logger and fills the
 * Instanz list from the driver, then preselects the stored setting. Saving writes the setting,
 * calls InitModules on the settings manager, shuts the driver down and closes the window. Adding
 * opens CreateInstance and then rebuilds the list.
 */
using Shared.Database.Driver;
using Shared.Settings;
using Shared.Views;
using Shared.Views.ApplicationLoader;
using Shared.Views.Setup;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Shared.Views.Setup
{
    public partial class ChooseInstance : FormWindow, IApplicationLogger
    {
        private IDatabaseDriver? _databaseDriver = null;
        private readonly ISettingsManager _manager;

        /// <summary>
        /// The owner is the settings manager cast to Window, so a manager that is not a Window
        /// makes this cast throw InvalidCastException.
        /// </summary>
        private ChooseInstance(ISettingsManager manager) : base((Window)manager)
        {
            InitializeComponent();
            _manager = manager;

            Loaded += OnLoadedLocal;
        }

        public static void Show(ISettingsManager manager)
        {
            new ChooseInstance(manager).Show();
        }

        protected async void OnLoadedLocal(object sender, EventArgs e)
        {
            _databaseDriver = Helper.GetDriverInstance();

            // The driver logs through this window's LogMessage, which writes to the console.
            await _databaseDriver.Init(this);
            await ReloadInstances();
        }

        public async Task ReloadInstances()
        {
            Instanz.Items.Clear();

            // Relies on _databaseDriver, which is set only in OnLoadedLocal.
            foreach (string n in await _databaseDriver.GetInstances())
            {
                Instanz.Items.Add(n);
            }

            // If the stored name is not in the list, nothing is selected.
            Instanz.SelectedValue = IniParser.GetString("Instance");
        }

        private async void Speichern_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SetValue("Instance", Instanz.SelectedValue);

            // The new setting is written before the modules are initialized and before the driver
            // is shut down.
            _manager.InitModules();
            await _databaseDriver.Shutdown(this);
            Close();
        }

        public void LogMessage(string message)
        {
            Console.WriteLine(message);
        }
        private async void Add_Click(object sender, RoutedEventArgs e)
        {
            CreateInstance.Show(this, _databaseDriver);
            await ReloadInstances();
        }
    }
}
