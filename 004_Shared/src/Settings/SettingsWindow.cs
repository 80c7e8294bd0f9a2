/*
 * Builds a settings dialog with one tab per settings module that ModuleHelper finds under the
 * namespace prefix. GetInstance hands out one shared window until it closes, and closing clears
 * the static reference so the next call creates a fresh window. On load, each module is
 * instantiated, given a tab with a scrollable panel and asked to add its own controls. The tab
 * whose Tag matches the requested name is then selected. The three save buttons each write the INI
 * file and raise OnSaveSettings, then stay open, close, or restart the application.
 */
namespace Shared.Settings
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Reflection;
	using Shared.Form;
	using Shared.Forms;
	using System.ComponentModel;

	/// <summary>
	/// Interaktionslogik für SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow 
			: FormWindow
			, ISettingsManager
	{
		public event EventHandler<SettingsSavedEventArgs> OnSaveSettings;
		private static SettingsWindow _instance;
		public SettingsStore Settings { get; set; } = new SettingsStore();
		private string _namespacePrefix;
		public string Tab;

		protected SettingsWindow(Window owner, string namespacePrefix, string tab = null) 
			: base(owner)
		{
			Tab = tab;
			_namespacePrefix = namespacePrefix;
			InitializeComponent();
			Loaded += OnLoadedLocal;
			Closing += OnClosing;
		}

		public static SettingsWindow GetInstance(Window owner, string namespacePrefix, string tab = null)
		{
			// Later calls return the existing window and ignore their owner, prefix and tab
			// arguments.
			if (_instance == null)
			{
				_instance = new SettingsWindow(owner, namespacePrefix, tab);
			}
			return _instance;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			_instance = null;
		}

		protected void OnLoadedLocal(object sender, EventArgs e)
		{
			InitModules();

			// Falls back to the first tab when Tab is null or matches no tab's Tag.
			Tabs.SelectedItem = Tabs.Items[0];

			if(Tab != null)
			{
				foreach(TabItem item in Tabs.Items)
				{
					if((string)item.Tag == Tab)
					{
						Tabs.SelectedItem = item;
						return;
					}
				}
			}
		}

		public void InitModules()
		{
			foreach (string module in ModuleHelper.GetModules(typeof(IModuleSettingsBase).FullName, _namespacePrefix))
			{
				InitTab(module);
			}
		}

		private void InitTab(string module)
		{
			Type typeDynamicModule = ModuleHelper.GetModuleInstance(_namespacePrefix, module);
			IModuleSettingsBase moduleInstance = (IModuleSettingsBase)Activator.CreateInstance(typeDynamicModule);
			TabItem tab = new TabItem { Header = moduleInstance?.GetModuleTitle() };
			StackPanel panel = new StackPanel { Orientation = Orientation.Vertical };
			panel.Margin = new Thickness(0);
			panel.Children.Add(new TextBlock { Margin = new Thickness(5) });
			var scrollView = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel };
			tab.Content = scrollView;
			// The tag holds the module type's name, which OnLoadedLocal compares against Tab.
			tab.Tag = typeDynamicModule.Name;
			Tabs.Items.Add(tab);

			if (moduleInstance != null)
			{
				moduleInstance.AddSettingsForm(this, panel);
			}
		}

		private void Speichern_Click(object sender, RoutedEventArgs e)
		{
			IniParser.SaveIniFile();
			OnSaveSettings?.Invoke(this, new SettingsSavedEventArgs());
		}

		private void SpeichernScliesen_Click(object sender, RoutedEventArgs e)
		{
			IniParser.SaveIniFile();
			OnSaveSettings?.Invoke(this, new SettingsSavedEventArgs());

			Close();
		}

		private void SpeichernReboot_Click(object sender, RoutedEventArgs e)
		{
			IniParser.SaveIniFile();
			OnSaveSettings?.Invoke(this, new SettingsSavedEventArgs());

			ApplicationHelper.Restart(false);
		}
	}
}
