/*
 * Setup window that assembles its contents from modules. On load it asks ModuleHelper for module
 * names matching IModuleSetup and the namespace prefix, creates each one through reflection and
 * lets it add its own form to the panel, passing this dialog as the settings manager. Saving marks
 * setup as completed in the ini file, writes the file, raises OnSaveSettings and closes the
 * window.
 */
using Shared.Settings;
using System.Windows;
using System.Windows.Controls;

namespace Shared.Views.Setup
{
    /// <summary>
    /// Interaktionslogik für SetupDialog.xaml
    /// </summary>
    public partial class SetupDialog : FormWindow, ISettingsManager
    {
        public SettingsStore Settings { get; set; } = new SettingsStore();

        public event System.EventHandler<SettingsSavedEventArgs> OnSaveSettings;
        private readonly string _namespacePrefix;

        private SetupDialog(string namespacePrefix) : base(null)
        {
            InitializeComponent();
            this._namespacePrefix = namespacePrefix;
            Loaded += OnLoadedLocal;
        }

        /// <summary>
        /// A new dialog is created on every call; no instance is kept.
        /// </summary>
        public static SetupDialog GetInstance(string namespacePrefix)
        {
            return new SetupDialog(namespacePrefix);
        }

        protected void OnLoadedLocal(object sender, System.EventArgs e)
        {
            InitModules();
        }

        public void InitModules()
        {
            // Clearing first lets InitModules be called again without duplicating forms.
            sPanel.Children.Clear();
            List<string> modulenames = ModuleHelper.GetModules(typeof(IModuleSetup).FullName, _namespacePrefix);
            foreach (string modulename in modulenames)
            {
                InitModuleSetup(modulename);
            }
        }

        private void InitModuleSetup(string module)
        {
            ((IModuleSetup)System.Activator.CreateInstance(ModuleHelper.GetModuleInstance(_namespacePrefix, module))).AddSetupForm(this, sPanel);
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // The completion flag is stored in the program's own section, as the database keys the
            // setup writes, so each application using this library keeps its own first-run state.
            IniParser.SetValue("SetupCompleted", true, "");
            IniParser.SaveIniFile();
            // Subscribers are notified only after the ini file has been written.
            OnSaveSettings?.Invoke(this, new SettingsSavedEventArgs());
            Close();
        }
    }
}
