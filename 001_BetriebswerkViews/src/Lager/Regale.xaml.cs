using Betriebswerk.Views.Einstellungen;
using Shared.Views;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Betriebswerk.Views.Lager
{
    /// <summary>
    /// The shelves ("Regal" records): number (the record Id, as in the label "Regal#Id") and a name,
    /// edited in place; a shelf's label is printed with its compartments chosen in EtikettDrucken.
    /// </summary>
    public partial class Regale : DataGridWindowBase<NameViewModel, Regale>
    {
        public static void Show(Window owner)
        {
            new Regale(owner).Show();
        }

        private Regale(Window owner) : base(owner)
        {
            InitializeComponent();
            // A new row gets its number when it is first saved, so the list is reloaded to show it.
            RowSaved += async (sender, viewModel) => await LoadData();
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Nummer", Binding = new Binding("Id"), Width = 60, IsReadOnly = true });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Name", Binding = new Binding("Name"), Width = 300 });
            dataGrid.Items.SortDescriptions.Add(new(propertyName: "Name", direction: ListSortDirection.Ascending));
        }

        protected override string GetDatabaseType()
        {
            return "Regal";
        }

        protected override string GetItemName(NameViewModel viewModel)
        {
            return viewModel.Name;
        }

        private void BtnEtikettenDrucken_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedItem is NameViewModel { Id: not "" } selected)
            {
                EtikettDrucken.ShowDialog(this, "Regal", selected.Id);
            }
            else
            {
                MessageBox.Show(this, "Ein gespeichertes Regal muss gewählt werden");
            }
        }
    }
}
