using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// The vehicle groups ("Gruppe": Name, Start, Ende). A vehicle's address is its record Id and
    /// falls into the range of its group; the Flotte menu lists one entry per group.
    /// </summary>
    public partial class Gruppen : DataGridWindowBase<GruppenViewModel, Gruppen>
    {
        private Gruppen(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// One window at a time: an open one is returned again.
        /// </summary>
        public static Gruppen GetInstance(Window owner)
        {
            return instance ??= new Gruppen(owner);
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new Binding("Name"), Width = new DataGridLength(200)});
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Start", Binding = new Binding("Start"), Width = new DataGridLength(80), ElementStyle = GetElementStyleRight()});
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Ende", Binding = new Binding("Ende"), Width = new DataGridLength(80), ElementStyle = GetElementStyleRight()});
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Start", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Runs after every delete and when the window closes (after saving all rows), so the
        /// Flotte menu follows the changed groups.
        /// </summary>
        public override async Task LoadData()
        {
            await base.LoadData();
            if (MainWindow.Instance != null) await MainWindow.Instance.InitMenu();
        }

        protected override string GetDatabaseType()
        {
            return "Gruppe";
        }

        protected override string GetItemName(GruppenViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
