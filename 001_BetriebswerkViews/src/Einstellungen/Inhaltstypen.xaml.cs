using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// The "Inhaltstyp" records: a grid of names, edited in place.
    /// </summary>
    public partial class Inhaltstypen : DataGridWindowBase<NameViewModel, Inhaltstypen>
    {
        private Inhaltstypen(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// One window at a time: an open one is returned again.
        /// </summary>
        public static Inhaltstypen GetInstance(Window owner)
        {
            return instance ??= new Inhaltstypen(owner);
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(400)});
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override string GetDatabaseType()
        {
            return "Inhaltstyp";
        }

        protected override string GetItemName(NameViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
