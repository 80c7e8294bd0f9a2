/*
 * Provides one shared debug window with a timestamped log and two combo boxes, one for a monitor
 * record and one for a Lupe view type. Both choices are remembered in the "Debug" section of the
 * INI settings. Once the monitor records have loaded, the window fills the monitor box first and
 * then the Lupe box. Choosing a Lupe while a monitor is selected opens a Bildschirm window for
 * that monitor with the chosen view. The static logging methods forward to the single instance on
 * the application dispatcher, so they can be called from any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ESTW.Bedienplatz;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Settings;

namespace ESTW.Tool
{

    /// <summary>
    /// Interaktionslogik für Debug.xaml
    /// </summary>
    public partial class Debug : Window
    {

        /// <summary>
        /// Created lazily by GetInstance. The static WriteLine and Clear read this field directly,
        /// so GetInstance must have run before either is called.
        /// </summary>
        private static Debug? _instance = null;

        private Debug()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {

            // The screen-based bottom-right placement is overwritten at once by the fixed position
            // 1024/400 below.
            Left = System.Windows.Forms.Screen.AllScreens[0].Bounds.Width - Width;
            Top = System.Windows.Forms.Screen.AllScreens[0].Bounds.Height - Height;

            Left = 1024;
            Top = 400;

            // Both boxes are filled only after the monitor records have loaded. The monitor box is
            // filled first because setting its selection raises SelectMonitorChanged. That handler
            // sets the monitor field, which SelectLupeChanged needs when the Lupe box gets its
            // initial selection.
            await MonitorManager.GetInstance().MonitoreGeladen;
            InitMonitoreComboBox();
            InitLupeComboBox();
        }

        public static Debug GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Debug();
            }
            
            return _instance;
        }

        private void InitMonitoreComboBox()
        {


            // Index 0 is the empty choice with a null Tag. Selecting it makes SelectMonitorChanged
            // clear the monitor and store an empty id.
            SelectMonitor.Items.Add(
                new ComboBoxItem
                {
                    Content = "Kein Monitor gewählt",
                    Tag = null
                }
            );
            foreach (var monitor in MonitorManager.GetInstance().GetMonitore())
            {
                SelectMonitor.Items.Add(
                    new ComboBoxItem
                    {
                        Content = monitor.GetTextValue("Name"),
                        Tag = monitor
                    }
                );

                // Checked for every monitor, so if several ids match the saved value, the last
                // match stays selected.
                if (IniParser.GetString("DefaultMonitor", "", "Debug") == monitor.Id)
                {
                    SelectMonitor.SelectedItem = SelectMonitor.Items[SelectMonitor.Items.Count - 1];
                }
            }
            if (SelectMonitor.SelectedItem == null)
            {
                SelectMonitor.SelectedItem = SelectMonitor.Items[0];
            }
        }

        private void InitLupeComboBox()
        {

            SelectLupe.Items.Add(
            new ComboBoxItem
            {
                Content = "Nichts gewählt",
                Tag = ""
            }
            );


            // Each entry's Tag holds the full type name. The first entry has an empty Tag and
            // stands for no view, which makes SelectLupeChanged stop early.
            Type[] lupen =
            {
                typeof(Bearbeiten),
                typeof(DWege),
                typeof(Fahrstrassen),
                typeof(Rangierstrassen),
                typeof(BelegtMelden)
            };
            foreach (var lupe in lupen)
            {
                SelectLupe.Items.Add(
                    new ComboBoxItem
                    {
                        Content = lupe.Name,
                        Tag = lupe.FullName,
                    }
                );
                if (IniParser.GetString("DefaultLupe", "", "Debug") == lupe.FullName)
                {
                    SelectLupe.SelectedItem = SelectLupe.Items[SelectLupe.Items.Count - 1];
                }
            }

            if (SelectLupe.SelectedItem == null)
            {
                SelectLupe.SelectedItem = SelectLupe.Items[0];
            }

        }

        /// <summary>
        /// Writes through GetInstance rather than this. The timestamp format gives lines such as
        /// "[14:05:09] text".
        /// </summary>
        private void _WriteLine(string message)
        {

            string time = DateTime.Now.ToString("HH:mm:ss");
            GetInstance().LoggerBox.AppendText($"[{time}] {message}{Environment.NewLine}");
            GetInstance().LoggerBox.ScrollToEnd();
        }

        private void _Clear()
        {
            GetInstance().LoggerBox.Clear();
        }

        public static void Clear()
        {

            // Invoke blocks the caller until the UI thread has run the action. When the caller is
            // already on the UI thread, the action runs inline.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _instance._Clear();
            });
        }

        public static void WriteLine(string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _instance._WriteLine(message);
            });
        }

        public static void WriteLine(string message, Shared.Database.Record record)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Calls the plain overload, which invokes on the dispatcher again from the UI
                // thread and so runs at once. For example, a record with Typ "Signal" and Id "7"
                // gives "[Signal7] message".
                WriteLine($"[{record.Typ}{record.Id}] {message}");
            });
        }

        public static void WriteLine(string message, string area)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WriteLine($"[{area}] {message}");
            });
        }

        private void Beenden_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void DialogOeffnen_Click(object sender, RoutedEventArgs e)
        {
            Bedienplatz.Dialogmonitor.GetInstance().Show();
        }

        private void SelectMonitorChanged(object sender, SelectionChangedEventArgs e)
        {

            WriteLine("SelectMonitorChanged");
            var item = (ComboBoxItem)SelectMonitor.SelectedItem;

            // The empty choice yields a null monitor and stores an empty id.
            monitor = (Shared.Database.Record)item.Tag;
            IniParser.SetValue("DefaultMonitor", monitor?.Id ?? "", "Debug");
        }

        public static void Reset()
        {
            GetInstance().LoggerBox.Text = "";
        }
        private Shared.Database.Record? monitor = null;
        private Bedienplatz.Bildschirm? bildschirm = null;
        private async void SelectLupeChanged(object sender, SelectionChangedEventArgs e)
        {

            WriteLine("SelectLupeChanged");

            // The selection is saved before any check, so even the empty choice replaces the
            // stored default.
            IniParser.SetValue("DefaultLupe", ((ComboBoxItem)SelectLupe.SelectedItem).Tag.ToString(), "Debug");

            // Reads back the value just stored, so this returns for the "Nichts gewählt" entry,
            // whose Tag is empty.
            if (IniParser.GetString("DefaultLupe", ((ComboBoxItem)SelectLupe.SelectedItem).Tag.ToString(), "Debug") == "") return;

          
            // A view opens only once a monitor has been chosen.
            if (monitor == null) return;


            // Schliesse wenn vorhanden den Bildschirm
            if (bildschirm != null)
            {
                // Only one Bildschirm exists at a time: the previous window is closed before a new
                // one is built for the current monitor.
                bildschirm.Close();
                bildschirm = null;
            }

            // Erzeuge neuen Bildschirm
            bildschirm = new Bedienplatz.Bildschirm(monitor);
            bildschirm.CreateViews(IniParser.GetString("DefaultLupe", ((ComboBoxItem)SelectLupe.SelectedItem).Tag.ToString(), "Debug"));
            bildschirm.Top = 0;
            bildschirm.Left = 0;
            bildschirm.Show();
            // The record shown is always "Lupe1", whichever view type was passed to CreateViews.
            bildschirm.ShowOnBildSchirm(await Shared.Database.Database.LoadRecord("Lupe","Lupe1",false));


        }


    }
}
