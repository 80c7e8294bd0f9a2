/*
 * Shows and edits the Lupe records in a grid window and opens a selected Lupe on a screen window
 * for editing. LupeViewModel wraps one Record, so grid edits go straight into its Name and Kuerzel
 * fields. Main exists once at a time through GetInstance and fills its grid after its first
 * render. Every row is saved by the save button, by the edit button before it opens the Lupe, and
 * when the window closes. The close then raises EditClosed.
 */
using ESTW.Bedienplatz.Element.Lupe.Signal;
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ESTW.Bedienplatz.Element.Status;
using Tool = ESTW.Tool;

namespace ESTW.Bedienplatz.Dialog.Lupen
{
    public class LupeViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// This is the same instance that getRecord returns, so Save writes whatever the grid has
        /// edited.
        /// </summary>
        private Record Record;

        public LupeViewModel(Record record)
        {
            Record = record;
        }

        public string Name
        {
            // A missing field reads as an empty string, so a new record shows blank cells.
            get => Record.GetTextValue("Name", "");
            set
            {
                // The field is written, and PropertyChanged raised, only on a real change.
                if (Record.GetTextValue("Name", "") != value)
                {
                    Record.SetValue("Name", value);
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Kuerzel
        {
            get => Record.GetTextValue("Kuerzel", "");
            set
            {
                if (Record.GetTextValue("Kuerzel", "") != value)
                {
                    Record.SetValue("Kuerzel", value);
                    OnPropertyChanged(nameof(Kuerzel));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public Record getRecord() { return Record; }
    }

    public partial class Main : Window
    {
        /// <summary>
        /// Null until OnContentRendered creates it and binds the grid to it.
        /// </summary>
        public ObservableCollection<LupeViewModel> DataRows { get; set; }

        /// <summary>
        /// Raised from Lupen_Closing after every row has been saved, so listeners see the stored
        /// state.
        /// </summary>
        public event EventHandler? EditClosed;

        /// <summary>
        /// Only one dialog at a time. The owner passed on its first call stays the owner for every
        /// later call while it is open.
        /// </summary>
        private static Main? _instance;

        private Main(Window owner)
        {
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            this.ContentRendered += OnContentRendered;
            this.Closing += Lupen_Closing;
        }

        private void OnContentRendered(object? sender, EventArgs e)
        {
            InitializeColumns();
            DataRows = [];
            dataGrid.ItemsSource = DataRows;

            LoadData();
        }

        private void Lupen_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            Tool.Debug.WriteLine("Lupen_Closing");
            // A closed window cannot be shown again: the next GetInstance makes a new one.
            _instance = null;
            // Every row is saved on close, so grid edits reach the database even without pressing
            // the save button.
            Save();
            EditClosed?.Invoke(this, EventArgs.Empty);
        }

        public static Main GetInstance(Window owner)
        {
            _instance ??= new Main(owner);
            return _instance;
        }

        private void InitializeColumns()
        {
            dataGrid.Columns.Clear();

            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Name",
                Binding = new System.Windows.Data.Binding("Name"),
                Width = new System.Windows.Controls.DataGridLength(100)
            });

            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Kürzel",
                Binding = new System.Windows.Data.Binding("Kuerzel"),
                Width = new System.Windows.Controls.DataGridLength(100)
            });
        }

        /// <summary>
        /// Callers carry on once this reaches the await. The grid fills when the records arrive,
        /// and on failure it stays cleared with an error in the status line.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                statusText.Text = "Lade Daten...";
                DataRows.Clear();

                Dictionary<string, Record> lupen = await Database.LoadRecords("Lupe");
                // Each value of the returned dictionary becomes one row; the keys are not used.
                foreach (Record lupe in lupen.Values)
                {
                    DataRows.Add(new LupeViewModel(lupe));
                }

                statusText.Text = $"Daten geladen: {DataRows.Count} Datensätze";
            }
            catch (Exception ex)
            {
                statusText.Text = "Fehler beim Laden";
            }
        }

        private void Save()
        {
            foreach(LupeViewModel lupe in DataRows)
            {
                Database.SaveRecord(lupe.getRecord());
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The reload replaces every row with a fresh wrapper around the stored records.
            Save();
            LoadData();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Neuen DataObject erstellen und am Ende der Tabelle einfügen
            LupeViewModel newRow = new LupeViewModel(new Record("Lupe"));
            // The new row is not stored until Save runs, at the latest when the window closes.
            DataRows.Add(newRow);

            dataGrid.SelectedItem = newRow;
            dataGrid.ScrollIntoView(newRow);
            statusText.Text = "Neue Zeile hinzugefügt";
        }

        /// <summary>
        /// Each call opens a new Bildschirm window. The type string goes to CreateViews, and the
        /// edit button passes the full name of the Bearbeiten view type.
        /// </summary>
        private void ShowLupe(Record lupe, string? type = null)
        {
            // Like the Debug window's preview: a Bildschirm on the first monitor shows the Lupe.
            Record? monitor = MonitorManager.GetInstance().GetMonitore().FirstOrDefault();
            // If MonitorManager returns no monitor, nothing opens and no message is shown.
            if (monitor == null) return;

            Bildschirm bildschirm = new Bildschirm(monitor);
            // Views are created before the window is shown, and the Lupe record is handed over
            // only after Show.
            bildschirm.CreateViews(type);
            // The window is placed at the top left, at 0,0.
            bildschirm.Top = 0;
            bildschirm.Left = 0;
            bildschirm.Show();
            bildschirm.ShowOnBildSchirm(lupe);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            Tool.Debug.WriteLine("Save Lupen - overwrite sth. we have!");

            // All rows are saved before the selection is checked, so the save happens even when
            // nothing is selected.
            Save();

            if (dataGrid.SelectedItem is LupeViewModel selectedRow)
            {
                ShowLupe(selectedRow.getRecord(), typeof(View.Lupe.Bearbeiten).FullName);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, the button does nothing.
            if (dataGrid.SelectedItem is LupeViewModel selectedRow)
            {
                if (MessageBox.Show($"Lupe '{selectedRow.Name}' wirklich löschen?", "Löschen bestätigen",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Database.DeleteRecord(selectedRow.getRecord());
                    statusText.Text = "Datensatz gelöscht";
                    // Only the deleted row leaves the grid; a reload would drop unsaved rows and edits.
                    DataRows.Remove(selectedRow);
                }
            }
        }
    }
}
