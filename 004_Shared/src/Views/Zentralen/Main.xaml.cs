/*
 * Lists all 'Zentrale' records in the shared data grid window, with a single Name column.
 * GetInstance closes any previous list window and stores the new one in Instance, which the editor
 * uses to refresh the list after saving. Rows are not added inline: both the add button and
 * opening a row show the Control editor, for a new record or for the selected row's record.
 */
using Shared.Database;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shared.Views.Zentralen
{
    public partial class Main : DataGridWindowBase<ZentralenViewModel, Main>
    {
        /// <summary>
        /// This field is separate from the base class's instance field; it is set by GetInstance
        /// and read by the editor.
        /// </summary>
        public static Main Instance;


        private Main(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only passes through to the base setup; the base method is async void, so this override
        /// returns before the load has finished.
        /// </summary>
        protected override void OnContentRendered(object? sender, EventArgs e)
        {
            base.OnContentRendered(sender, e);
        }

        public static Main GetInstance(Window owner)
        {
            if (Instance != null)
                Instance.Close();

            // The window is created but not shown; callers call Show on the returned window.
            Instance = new Main(owner);
            return Instance;
        }

        // Datagrid
        protected override void InitializeColumns()
        {
            // Anzeigeänderungen für Spalten
            var columns = dataGrid.Columns;

            // Zentralename Spalte
            columns.Add(new DataGridTextColumn
            {
                Header = "Name",
                Binding = new System.Windows.Data.Binding("Name"),
                Width = new DataGridLength(300)
            });
        }

        /// <summary>
        /// The database type that LoadData loads and that new editor records use.
        /// </summary>
        protected override string GetDatabaseType()
        {
            return "Zentrale";
        }

        /// <summary>
        /// Builds the view model directly instead of using the base class's reflection factory.
        /// </summary>
        protected override ZentralenViewModel CreateViewModel(Record record)
        {
            return new ZentralenViewModel(record);
        }
        protected override Record GetRecord(ZentralenViewModel viewModel)
        {
            return viewModel.GetRecord();
        }

        protected override string GetItemName(ZentralenViewModel viewModel)
        {
            return viewModel.Name;
        }

        // Datensatz bearbeiten
        private void AddNew()
        {
        }
        /// <summary>
        /// Replaces the base placeholder row with the editor on a new, empty 'Zentrale' record.
        /// </summary>
        protected override void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            Control.GetInstance(this, new Record("Zentrale")).Show();
        }

        /// <summary>
        /// Does nothing unless the selection is a ZentralenViewModel; otherwise it opens the record
        /// behind the selected row.
        /// </summary>
        private void OpenZentrale_Click(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem is ZentralenViewModel p)
            { 
                Control.GetInstance(this, p.GetRecord()).Show();
            }
        }
    }
}
