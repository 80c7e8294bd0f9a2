/*
 * Lists the HerstellerModell records in a non-modal grid window; the generic base loads and saves
 * the rows. These names are the entries that the manufacturer dropdown of the Baureihe editor
 * offers, sorted by Name there as well. Every Show call opens a new window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// The "HerstellerModell" records: a grid of names, edited in place.
    /// </summary>
    public partial class HerstellerModell : DataGridWindowBase<NameViewModel, HerstellerModell>
    {
        private HerstellerModell(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static void Show(Window owner)
        {
            new HerstellerModell(owner).Show();
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(400)});
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override string GetDatabaseType()
        {
            return "HerstellerModell";
        }

        protected override string GetItemName(NameViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
