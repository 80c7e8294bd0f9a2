/*
 * Lists the Funktion records in a non-modal grid window with three editable text columns. The
 * generic base does the loading and saving, and this class names the columns, the record type and
 * the name shown for a row. Every Show call opens a new window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// The function types ("Funktion": Name, Beschreibung, Hinweis) that the function-key mapping
    /// of a vehicle offers.
    /// </summary>
    public partial class Funktionen : DataGridWindowBase<FunktionenViewModel, Funktionen>
    {
        private Funktionen(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static void Show(Window owner)
        {
            new Funktionen(owner).Show();
        }

        protected override void InitializeColumns()
        {
            // Each binding path must match a FunktionenViewModel property of the same name, so
            // renaming a property means changing its binding here too.
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new Binding("Name"), Width = new DataGridLength(200)});
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Beschreibung", Binding = new Binding("Beschreibung"), Width = new DataGridLength(250)});
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Hinweis", Binding = new Binding("Hinweis"), Width = new DataGridLength(250)});
            // Rows are sorted by Name ascending, not by Beschreibung.
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override string GetDatabaseType()
        {
            return "Funktion";
        }

        protected override string GetItemName(FunktionenViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
