/*
 * Shows and edits the Bereich records from the database in a grid window. BereichViewModel wraps
 * one Record and reads and writes its Name, Kennung and Nummer fields directly, so an edit in the
 * grid changes the record in place. Main exists once at a time through GetInstance. After its
 * first render it builds the columns, binds DataRows to the grid and loads the records into it.
 * Saving writes every row back and then reloads, adding appends a row around a new empty Bereich
 * record, and deleting removes the record from the database and its row from the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Shared.Database;
using ESTW;
using Tool = ESTW.Tool;

namespace ESTW.Bedienplatz.Dialog.Bereiche
{
    public class BereichViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped record. Every property reads and writes it, and getRecord hands this same
        /// instance to the database calls.
        /// </summary>
        private Record Record;

        public BereichViewModel(Record record)
        {
            Record = record;
        }

        public string Name
        {
            // A missing field reads as an empty string, so a new record shows blank cells.
            get => Record.GetTextValue("Name", "");
            set
            {
                // The field is written, and PropertyChanged raised, only when the value really
                // changes.
                if (Record.GetTextValue("Name", "") != value)
                {
                    Record.SetValue("Name", value);
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Kennung
        {
            get => Record.GetTextValue("Kennung", "");
            set
            {
                if (Record.GetTextValue("Kennung", "") != value)
                {
                    Record.SetValue("Kennung", value);
                    OnPropertyChanged(nameof(Kennung));
                }
            }
        }

        public string Nummer
        {
            get => Record.GetTextValue("Nummer", "");
            set
            {
                if (Record.GetTextValue("Nummer", "") != value)
                {
                    Record.SetValue("Nummer", value);
                    OnPropertyChanged(nameof(Nummer));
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
        /// Null until OnContentRendered creates it, so LoadData and the buttons rely on the first
        /// render having happened.
        /// </summary>
        public ObservableCollection<BereichViewModel> DataRows { get; set; }

        /// <summary>
        /// One dialog at a time. The owner from its first call is kept.
        /// </summary>
        private static Main? _instance;

        private Main(Window owner)
        {
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            // Columns and data are not set up here but after the first render.
            this.ContentRendered += OnContentRendered;
            this.Closing += Lupen_Closing;
        }

        private void OnContentRendered(object? sender, EventArgs e)
        {
            InitializeColumns();
            DataRows = [];
            // The grid is bound to this same collection, so rows that LoadData adds later appear
            // through its change notifications.
            dataGrid.ItemsSource = DataRows;

            LoadData();
        }

        private void Lupen_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            Tool.Debug.WriteLine("Lupen_Closing");
            // A closed window cannot be shown again: the next GetInstance makes a new one.
            _instance = null;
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
                Width = new System.Windows.Controls.DataGridLength(200)
            });

            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Kennung",
                Binding = new System.Windows.Data.Binding("Kennung"),
                Width = new System.Windows.Controls.DataGridLength(200)
            });

            // The column titled Bereich shows the record's Nummer field.
            dataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = "Bereich",
                Binding = new System.Windows.Data.Binding("Nummer"),
                Width = new System.Windows.Controls.DataGridLength(200)
            });
        }

        /// <summary>
        /// Callers do not wait for this method. They carry on once it reaches the await, and the
        /// grid fills when the records arrive.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                statusText.Text = "Lade Daten...";
                // The grid is emptied before the load. If the load throws, it stays empty and only
                // the status line reports the error.
                DataRows.Clear();

                Dictionary<string, Record> lupen = await Database.LoadRecords("Bereich");
                // Only the dictionary's values are used, one row per record. For example, three
                // Bereich records give three rows and the status line "Daten geladen: 3
                // Datensätze".
                foreach (Record lupe in lupen.Values)
                {
                    DataRows.Add(new BereichViewModel(lupe));
                }

                statusText.Text = $"Daten geladen: {DataRows.Count} Datensätze";
            }
            catch (Exception ex)
            {
                statusText.Text = "Fehler beim Laden";
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every row is written whether it changed or not, then LoadData rebuilds all rows from
            // the database.
            foreach (BereichViewModel model in DataRows) { Database.SaveRecord(model.getRecord()); }
            LoadData();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Neuen DataObject erstellen und am Ende der Tabelle einfügen
            BereichViewModel newRow = new BereichViewModel(new Record("Bereich"));
            // The new row exists only in the grid until the save button writes its record.
            DataRows.Add(newRow);

            dataGrid.SelectedItem = newRow;
            dataGrid.ScrollIntoView(newRow);
            statusText.Text = "Neue Zeile hinzugefügt";
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row, only an information box appears.
            if (dataGrid.SelectedItem is BereichViewModel selectedRow)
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
            else { MessageBox.Show("Bitte wählen Sie eine Zeile zum Löschen aus.", "Keine Auswahl", MessageBoxButton.OK, MessageBoxImage.Information); }
        }
    }
}
