/*
 * Shows a list window for records of database type "InstandhaltungArbeitsschritt", each row giving
 * one step's name. The shared grid base class is given the columns, the type string and each row's
 * display name through the overrides below. Show is the only way to open it, because the
 * constructor is private.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen

{
    public partial class Arbeitsschritte : DataGridWindowBase<ArbeitsschritteViewModel, Arbeitsschritte>
    {
        private Arbeitsschritte(Window owner) : base(owner)
        {
            InitializeComponent();
        }
        
        public static void Show(Window owner)
        {
            new Arbeitsschritte(owner).Show();
        }
        
        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn {Header = "Name", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(500)});
            // The sort description keeps rows in ascending name order whatever order the records
            // arrive in.
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override string GetDatabaseType()
        {
            return "InstandhaltungArbeitsschritt";
        }

        protected override string GetItemName(ArbeitsschritteViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
