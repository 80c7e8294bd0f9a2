/*
 * Shows the records of one database type in an editable WPF DataGrid and writes changes back to
 * the database. Setup waits for ContentRendered: the window looks up the grid and the status text
 * by name, lets the subclass add columns, binds the grid to DataRows and fills it through
 * GetRecords and CreateViewModel. A committed cell edit saves that one row later on the
 * dispatcher. Closing the window commits any open edit, saves every row and reloads. Subclasses
 * supply the columns, the database type string and a display name for each row, and predefined
 * rows cannot be edited or deleted.
 */
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shared.Views
{
    // TViewModel muss von AbstractViewModel erben
    public abstract class DataGridWindowBase<TViewModel, TWindow> : BaseWindow
        where TViewModel : AbstractViewModel
        where TWindow : DataGridWindowBase<TViewModel, TWindow>
    {
        /// <summary>
        /// Set by looking up x:Name 'dataGrid' in OnContentRendered, so it is null until the window
        /// has rendered its content.
        /// </summary>
        protected DataGrid DataGrid;
        /// <summary>
        /// Optional status line named 'statusText'; every write to it checks for null, so windows
        /// without one still work.
        /// </summary>
        protected TextBlock StatusText;

        // ObservableCollection wird aus der Datenbank geladen
        public ObservableCollection<TViewModel> DataRows { get; set; }

        /// <summary>
        /// Being a static field in a generic class, there is one slot for each closed TWindow type;
        /// OnClosing resets it to null.
        /// </summary>
        public static TWindow instance;

        /// <summary>
        /// Becomes true only after the first LoadData in OnContentRendered has completed.
        /// </summary>
        protected bool Initialized = false;

        /// <summary>
        /// Raised with the edited row, only after its SaveRecord call has completed without an
        /// exception.
        /// </summary>
        public event EventHandler<TViewModel> RowSaved;
        /// <summary>
        /// Raised once the columns are built, the grid is bound and the first load has finished.
        /// </summary>
        public event EventHandler ContentInitialized;

        protected DataGridWindowBase(Window owner = null) : base(owner)
        {
            // Setup is deferred to ContentRendered because derived constructors, such as Main's,
            // call InitializeComponent only after this base constructor returns, so named elements
            // cannot be found here yet.
            ContentRendered += OnContentRendered;
            Closing += OnClosing;
        }

        protected virtual void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // SaveAll commits any open cell or row edit, then saves every row and reloads.
            SaveAll();
            instance = null;
        }

        protected virtual async void OnContentRendered(object? sender, EventArgs e)
        {
            // Finde die DataGrid Control
            DataGrid = (DataGrid)FindName("dataGrid");
            
            // Event-Handler registrieren
            DataGrid.BeginningEdit += DataGrid_BeginningEdit;
            // Hooks the per-row save, which acts only on committed edits.
            DataGrid.CellEditEnding += Datagrid_SaveRow;

            StatusText = (TextBlock)FindName("statusText");

            if (DataGrid == null)
            {
                throw new InvalidOperationException("DataGrid 'dataGrid' nicht gefunden. Stellen Sie sicher, dass x:Name='dataGrid' in der XAML gesetzt ist.");
            }

            // Spalten programmatisch hinzufügen (muss von abgeleiteten Klassen implementiert werden)
            InitializeColumns();

            // ObservableCollection initialisieren
            DataRows = new ObservableCollection<TViewModel>();
            // The grid is bound to this collection only once; LoadData clears and refills the same
            // instance, so the binding stays valid.
            DataGrid.ItemsSource = DataRows;            

            // Daten laden
            await LoadData();

            Initialized = true;
            ContentInitialized?.Invoke(this, EventArgs.Empty);
        }

        // Speichern der aktuellen Zeile bei Änderungen
        private void Datagrid_SaveRow(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits, for example with Escape, are not saved.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                if (e.Row.Item is TViewModel viewModel)
                {
                    // Queued at Background priority because CellEditEnding fires before the edited
                    // value is pushed into the bound view model; when the queued action runs,
                    // GetRecord already sees the new value.
                    this.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // SaveRecord is awaited, so OnRowSaved runs only after the write has
                        // finished.
                        try
                        {
                            await Database.Database.SaveRecord(GetRecord(viewModel));

                            OnRowSaved(viewModel);
                        }
                        catch (Exception ex)
                        {
                            // A failed save is reported only in the status line, and the grid
                            // keeps showing the edited value.
                            if (StatusText != null)
                                StatusText.Text = $"Fehler beim Speichern: {ex.Message}";
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Overrides should call base, or RowSaved is no longer raised.
        /// </summary>
        protected virtual void OnRowSaved(TViewModel viewModel)
        {
            RowSaved?.Invoke(this, viewModel);
        }

        // Records verwenden
        protected virtual TViewModel CreateViewModel(Record record)
        {
            // The default factory needs TViewModel to have a public constructor that takes a
            // Record; without one, Activator.CreateInstance throws MissingMethodException.
            return (TViewModel)Activator.CreateInstance(typeof(TViewModel), record);
        }
        protected virtual Record GetRecord(TViewModel viewModel)
        {
            return viewModel.GetRecord();
        }

        /// <summary>
        /// Only the dictionary's Values are used by LoadData, so rows appear in the dictionary's
        /// enumeration order.
        /// </summary>
        protected virtual async Task<Dictionary<string, Record>> GetRecords()
        {
            return await Database.Database.LoadRecords(GetDatabaseType());
        }

        /// <summary>
        /// Public so other windows can trigger a refresh, as the Zentrale editor does through
        /// Main.Instance after saving.
        /// </summary>
        public virtual async Task LoadData()
        {
            try
            {
                if (StatusText != null)
                    StatusText.Text = "Lade Daten ...";

                // DataRows leeren (behalten die gleiche ObservableCollection)
                DataRows.Clear();

                // Lade Records aus der Datenbank
                var records = await GetRecords();                

                // Erstelle ViewModels und füge sie zu DataRows hinzu
                foreach (var record in records.Values)
                {
                    DataRows.Add(CreateViewModel(record));
                }

                UpdateDatensaetzeCount();
            }
            catch (Exception ex)
            {
                // On failure, rows added before the error stay in the grid and only a generic
                // message is shown.
                if (StatusText != null)
                    StatusText.Text = "Fehler beim Laden";
            }
        }

        // Hilfsmethode zum Aktualisieren des Zählers
        protected void UpdateDatensaetzeCount()
        {
            if (StatusText != null)
                StatusText.Text = $"Daten geladen: {DataRows.Count} Datensätze";
        }

        // Event-Handler-Methoden
        protected virtual async void SaveAll()
        {
            // Beende aktuelle Bearbeitung
            DataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            // The cell is committed first so its value reaches the view model, then the row edit
            // is ended before the save loop reads the rows.
            DataGrid.CommitEdit(DataGridEditingUnit.Row, true);

            // Alle Daten speichern
            foreach (var row in DataRows)
            {
                // Every row is saved, changed or not, and each SaveRecord is awaited before the
                // reload starts.
                await Database.Database.SaveRecord(GetRecord(row));
            }

            // The reload replaces every view model with a fresh one built from the stored records.
            await LoadData();
        }

        /// <summary>
        /// Adds an unsaved placeholder row that reaches the database only through a later committed
        /// cell edit or the SaveAll on close.
        /// </summary>
        protected virtual async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Neue Zeile erstellen (Platzhalter-Record)
                var newRow = CreateViewModel(new Record(GetDatabaseType()));

                // Zu den Daten hinzufügen (sofort sichtbar)
                DataRows.Add(newRow);

                // Neue Zeile in die Ansicht scrollen und auswählen
                DataGrid.SelectedItem = newRow;
                // The row is selected before it is scrolled to, so the newly visible row is also
                // the current selection.
                DataGrid.ScrollIntoView(newRow);

                if (StatusText != null)
                    StatusText.Text = "Neuer Datensatz hinzugefügt";
            }
            catch (Exception ex)
            {
            }
        }

        protected async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The predefined check runs first, so a predefined selection never reaches the
                // delete confirmation.
                if (DataGrid.SelectedItem is AbstractViewModel p && p.IsPreDefined)
                {
                    MessageBox.Show("Datensatz kann nicht gelöscht werden!", "Vordefinierter Datensatz", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (DataGrid.SelectedItem is TViewModel selectedRow)
                {
                    var result = MessageBox.Show($"'{GetItemName(selectedRow)}' wirklich löschen?",
                                               "Löschen bestätigen",
                                               MessageBoxButton.YesNo,
                                               MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        // The row is not removed locally; the grid is rebuilt by reloading after
                        // the delete.
                        await Database.Database.DeleteRecord(GetRecord(selectedRow));

                        if (StatusText != null)
                            StatusText.Text = "Datensatz gelöscht";

                        // Daten neu laden
                        await LoadData();
                    }
                }
                else
                {
                    MessageBox.Show("Bitte wählen Sie eine Zeile zum Löschen aus.", "Keine Auswahl",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Errors from either the delete or the reload that follows are shown here.
                MessageBox.Show(ex.Message, "Fehler beim Löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called during setup before the rows are bound; implementations add their columns to
        /// DataGrid.
        /// </summary>
        protected abstract void InitializeColumns();
        /// <summary>
        /// This type string is passed to LoadRecords and to each new placeholder Record.
        /// </summary>
        protected abstract string GetDatabaseType();
        /// <summary>
        /// Used as the row's display name in the delete confirmation.
        /// </summary>
        protected abstract string GetItemName(TViewModel viewModel);


        protected virtual void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Row.Item is AbstractViewModel row)
            {
                if (row.IsPreDefined)
                {
                    MessageBox.Show("Datensatz kann nicht editiert werden!", "Vordefinierter Datensatz", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Cancelling keeps the cell out of edit mode, so no CellEditEnding and no save
                    // happen for predefined rows.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Builds a new right-aligned TextBlock style on each call, for use as a column's element
        /// style.
        /// </summary>
        protected Style GetElementStyleRight()
        {
            Style elementStyle = new(typeof(TextBlock));
            elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            elementStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right));

            return elementStyle;
        }
    }
}
