/*
 * Lists "Baureihe" records in a read-only grid with name and maker-model columns. Grid editing is
 * cancelled, and SaveAll does nothing, so changes go through BaureiheEdit. A double-click opens
 * that dialog for the selected row. Each call to Show replaces the static Instance with a fresh
 * window.
 */
using Shared.Database;
using Shared.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Betriebswerk.Views.Einstellungen
{
    public partial class Baureihe : DataGridWindowBase<BaureiheViewModel, Baureihe>
    {
        public static Baureihe Instance;

        private Baureihe(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static void Show(Window owner)
        {
            // Instance is overwritten on every call, so it points only to the most recently opened
            // window.
            Instance = new Baureihe(owner);
            Instance.Show();
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new Binding("Name"), Width = new DataGridLength(200)});
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "Hersteller (Modell)",  Binding = new Binding("HerstellerModellName"), Width = new DataGridLength(200) });
        
            dataGrid.MouseDoubleClick += OpenEdit_Click;
        }
        
        private void OpenEdit_Click(object sender, MouseButtonEventArgs e)
        {
            // The as-cast gives null when nothing is selected, which the null check below catches.
            var item = dataGrid.SelectedItem as BaureiheViewModel;
            // Predefined entries never open the editor, so a double-click on them does nothing.
            if (item != null && !item.IsPreDefined)
            {
                BaureiheEdit.ShowDialog(this, item.Record.Id);  
            }
        }

        protected override string GetDatabaseType()
        {
            return "Baureihe";
        }

        protected override Record GetRecord(BaureiheViewModel viewModel)
        {
            // Hands the work to the view model's GetRecord and does not read the base Record
            // property.
            return (viewModel).GetRecord();
        }

        protected override string GetItemName(BaureiheViewModel viewModel)
        {
            return viewModel.Name;
        }
        
        protected override void SaveAll()
        {

        }

        protected override void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Cancelling every edit keeps the grid read-only, so SaveAll has nothing to store.
            e.Cancel = true;
        }        
    }
}
