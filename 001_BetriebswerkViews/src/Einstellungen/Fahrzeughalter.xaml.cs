/*
 * Lists the Fahrzeughalter records in a non-modal grid window. The generic base loads and saves
 * the rows, while this class supplies only the column, the record type and each row's name. Every
 * Show call opens a new window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// The "Fahrzeughalter" records: a grid of names, edited in place.
    /// </summary>
    public partial class Fahrzeughalter : DataGridWindowBase<NameViewModel, Fahrzeughalter>
    {
        private Fahrzeughalter(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static void Show(Window owner)
        {
            new Fahrzeughalter(owner).Show();
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(400)});
            // Rows appear in ascending order of Name.
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override string GetDatabaseType()
        {
            return "Fahrzeughalter";
        }

        protected override string GetItemName(NameViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
