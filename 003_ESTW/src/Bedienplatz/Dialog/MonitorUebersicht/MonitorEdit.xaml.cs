/*
 * Edits the "Monitor" records of one physical screen in a data grid, through a single reused
 * window. GetInstance stores the screen and loads its records into DataRows, or one default row
 * sized to the screen when none exist. New rows copy the last row's values under the next number,
 * and delete removes only the last row after confirmation. Save and close writes every row with
 * PositionX set to the running sum of the widths before it, and closing raises EditClosed so the
 * overview can redraw.
 */
using Shared.Database;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WF=System.Windows.Forms;

namespace ESTW.Bedienplatz.Dialog.MonitorUebersicht
{
    /// <summary>
    /// Interaktionslogik für MonitorEdit.xaml
    /// </summary>
    public partial class MonitorEdit : Window
    {
        /// <summary>
        /// Shared instance. OnClosing clears it.
        /// </summary>
        private static MonitorEdit? _instance;
        /// <summary>
        /// Raised from OnClosing, so it fires for Save-and-close as well as for any other way the
        /// window is closed.
        /// </summary>
        public event EventHandler EditClosed;
        private WF.Screen _screen;

        public ObservableCollection<MonitorViewModel> DataRows { get; set; }
        
        /// <summary>
        /// Init runs on every call, so reopening the window for another screen replaces the rows.
        /// </summary>
        public static MonitorEdit GetInstance(Window owner, WF.Screen screen, int index)
        {
            if (_instance == null)
            {
                _instance = new MonitorEdit();
            }
            _instance.Owner = owner;
            _instance.Init(screen, index);
            _instance.Show();
            return _instance;
        }
        private string _display = "";
        private MonitorEdit()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            ContentRendered += OnLoaded;
            Closing += OnClosing;
        }
        /// <summary>
        /// Columns are created after the first render, when dataGrid exists.
        /// </summary>
        private void OnLoaded(object? sender, EventArgs e)
        {
            InitializeColumns();
            InvalidateVisual();
            UpdateLayout();
        }

        private void Init(WF.Screen screen, int index)
        {
            _screen = screen;
            _display = screen.DeviceName;
            // A fresh collection on each Init, rebound to the grid so rows from a previous screen
            // disappear.
            DataRows = new ObservableCollection<MonitorViewModel>();
            dataGrid.ItemsSource = DataRows;
            LoadData();
        }
        private void InitializeColumns()
        {
            // Spalten für alle Eigenschaften erstellen
            dataGrid.Columns.Clear();

            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Name",
                Binding = new System.Windows.Data.Binding("Name"),
                Width = 100
            });
            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Width",
                Binding = new System.Windows.Data.Binding("Width"),
                Width = 75
            });
            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Height",
                Binding = new System.Windows.Data.Binding("Height"),
                Width = 75
            });
        }
        /// <summary>
        /// Notifies listeners before clearing the instance. Nothing is saved here, so closing
        /// without Save keeps unsaved edits out of the database, except deletions.
        /// </summary>
        private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            if(EditClosed != null)
            {
                EditClosed(this, System.EventArgs.Empty);
            }
            _instance = null;
        }
        /// <summary>
        /// Lays the rows side by side in grid order: widths 1920 and 1280 give PositionX 0 and
        /// 1920.
        /// </summary>
        private void Save()
        {
            int x = 0;
            foreach (var view in DataRows)
            {
                view.PositionX = x;
                Shared.Database.Database.SaveRecord(view.getRecord());
                x += view.Width;
            }
        }

        // Tabellendaten laden
        private async void LoadData()
        {
            // Any exception during loading only shows an error status text. The default row for an
            // empty screen gets suffix 1, the screen's device name and its pixel size, and it is
            // not written until Save.
            try
            {
                statusText.Text = "Lade Daten...";
                DataRows.Clear();
                foreach (var record in (await Database.LoadRecordsForParent("Monitor", MonitorManager.getParentName(_screen))).Values)
                {
                    DataRows.Add(new MonitorViewModel(record));
                }

                if (DataRows.Count == 0)
                {
                    // Suffix 1 is the name Main checks when colouring the screen green.
                    var rec = new Record("Monitor", CreateRecordName(_screen,1));
                    MonitorViewModel m = new MonitorViewModel(rec);
                    m.Display = _display;
                    m.Name = "Monitor 1";
                    m.Width = _screen.Bounds.Width;
                    m.Height = _screen.Bounds.Height;
                    DataRows.Add(m);
                }
                statusText.Text = $"Daten geladen: {DataRows.Count} Datensätze";
            }
            catch (Exception)
            {
                statusText.Text = $"Fehler beim Laden";
            }
        }



        private void BtnNeu_Click(object sender, RoutedEventArgs e)
        {
            if (DataRows.Count == 0)
            {
                statusText.Text = "Keine Zeile als Vorlage vorhanden.";
                return;
            }

            MonitorViewModel last = DataRows.Last();
            // Takes the second underscore-separated segment of the last row's record Id and adds
            // one. An Id of the form parent_3 makes the new row number 4.
            int id = int.Parse(last.getRecord().Id.Split('_')[1]) + 1;

            MonitorViewModel lupeView = new MonitorViewModel(new Record("Monitor", CreateRecordName(_screen,id)));
            lupeView.Name = "Monitor "+id;
            lupeView.Display = last.Display;
            lupeView.Width = last.Width;
            lupeView.Height = last.Height;
            DataRows.Add(lupeView);

            dataGrid.SelectedItem = lupeView;
            dataGrid.ScrollIntoView(lupeView);
            statusText.Text = $"Neue Zeile hinzugefügt";

        }

        /// <summary>
        /// The record name is the screen's parent name plus "_" and the number. Main uses it to
        /// look up record 1.
        /// </summary>
        public static string CreateRecordName(WF.Screen screen, int Monitor)
        {
            return MonitorManager.getParentName(screen) + "_" + Monitor;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DataRows.Count == 0)
            {
                statusText.Text = $"Keine Zeile zum Löschen vorhanden.";
                return;
            }

            MonitorViewModel lastRow = DataRows.Last();

            var result = MessageBox.Show($"Monitor '{lastRow.Name}' wirklich löschen?",
                "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // The database deletion happens immediately and is not deferred to Save.
                Shared.Database.Database.DeleteRecord(lastRow.getRecord());
                DataRows.Remove(lastRow);
                statusText.Text = $"Letzte Zeile gelöscht";
            }
        }

        private void BtnSaveClose_Click(object sender, RoutedEventArgs e)
        {
            // Save runs before Close, so the writes are issued before OnClosing raises EditClosed
            // and the overview reloads.
            Save();
            Close();
        }

    }
}
