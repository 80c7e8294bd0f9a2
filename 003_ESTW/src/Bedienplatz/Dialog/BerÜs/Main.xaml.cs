/*
 * Shows and edits the BerÜ records in a grid window with Name and Kürzel columns.
 * BerÜLupeViewModel wraps one Record and writes grid edits straight into its fields. Main exists
 * once at a time through GetInstance, and after its first render it builds its columns and loads
 * the records. Save writes every row back. It runs from the save and edit buttons and again when
 * the window closes, after which EditClosed is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Shared.Database;
using ESTW;
using Tool = ESTW.Tool;

namespace ESTW.Bedienplatz.Dialog.BerÜs
{
    public class BerÜLupeViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// This is the same instance that getRecord returns, so Save writes whatever the grid has
        /// edited.
        /// </summary>
        private Record Record;

        public BerÜLupeViewModel(Record record)
        {
            Record = record;
        }

        public string Name
        {
            // A missing field reads as an empty string.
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
        public ObservableCollection<BerÜLupeViewModel> DataRows { get; set; }

        /// <summary>
        /// Raised from Lupen_Closing after every row has been saved, so listeners see the stored
        /// state.
        /// </summary>
        public event EventHandler? EditClosed;

        /// <summary>
        /// One dialog at a time. The owner from its first call stays for later calls.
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

                Dictionary<string, Record> lupen = await Database.LoadRecords("BerÜ");
                // Each value of the returned dictionary becomes one row; the keys are not used.
                foreach (Record lupe in lupen.Values)
                {
                    DataRows.Add(new BerÜLupeViewModel(lupe));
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
            foreach (BerÜLupeViewModel lupe in DataRows)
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
            BerÜLupeViewModel newRow = new BerÜLupeViewModel(new Record("BerÜ"));
            // The new row is not stored until Save runs, at the latest when the window closes.
            DataRows.Add(newRow);

            dataGrid.SelectedItem = newRow;
            dataGrid.ScrollIntoView(newRow);
            statusText.Text = "Neue Zeile hinzugefügt";
        }

        private void ShowLupe(Record lupe, string? type = null)
        {
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            Tool.Debug.WriteLine("Save Lupen - overwrite sth. we have!");

            // All rows are saved before the selection is checked, so the save happens even when
            // nothing is selected.
            Save();

            if (dataGrid.SelectedItem is BerÜLupeViewModel selectedRow)
            {
                ShowLupe(selectedRow.getRecord(), typeof(View.Lupe.Bearbeiten).FullName);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, the button does nothing.
            if (dataGrid.SelectedItem is BerÜLupeViewModel selectedRow)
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
