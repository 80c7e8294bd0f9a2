/*
 * Lists maintenance orders ("InstandhaltungAuftrag") with status filter radio buttons, and opens
 * the Edit dialog to create or change one. The constructor labels four radio buttons with Edit's
 * status strings. The chosen button's Tag is copied into _statusFilter, which GetRecords reads on
 * each call to choose which records to keep. Show closes any earlier window before it stores the
 * new one in Instance.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Instandhaltung

{
    public partial class Main : DataGridWindowBase<InstandhaltungAuftraegeViewModel, Main>
    {
        public static Main Instance;
        /// <summary>
        /// "Alle" turns the status filter off. Any other value must match a record's Status text
        /// exactly.
        /// </summary>
        private string _statusFilter = "Alle";
        
        private Main(Window owner) : base(owner)
        {
            InitializeComponent();
            // These must run after InitializeComponent, because the buttons Filter1 to Filter4
            // only exist once the XAML has loaded.
            InitFilterRadio(1, Edit.Unbearbeitet);
            InitFilterRadio(2, Edit.Offen);
            InitFilterRadio(3, Edit.InArbeit);
            InitFilterRadio(4, Edit.Erledigt);
        }

        public static void Show(Window owner)
        {
            // Closing the old window first means at most one Main stays referenced through
            // Instance.
            Instance?.Close();
            Instance = new Main(owner);
            Instance.Show();
        }

        private void InitFilterRadio(int Nummer, string Value)
        {
            // A missing FilterN name makes FindName return null, and the next line then throws.
            var filter = (RadioButton)FindName($"Filter{Nummer}");
            filter.Content = Value;
            // Content and Tag hold the same status string, and FilterStatus later reads Tag as the
            // filter value.
            filter.Tag = Value;
        }
        
        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn
                {Header = "#", Binding = new System.Windows.Data.Binding("Id"), Width = new DataGridLength(50)});
            dataGrid.Columns.Add(new DataGridTextColumn
                {Header = "Fahrzeug", Binding = new System.Windows.Data.Binding("Lok"), Width = new DataGridLength(80)});
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Beschreibung",
                Binding = new System.Windows.Data.Binding("KurzBeschreibung"),
                Width = new DataGridLength(270)
            });
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Status",
                Binding = new System.Windows.Data.Binding("Status"),
                Width = new DataGridLength(80)
            });
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Letzte aktualisierung", Binding = new System.Windows.Data.Binding("LastUpdate"),
                Width = new DataGridLength(120)
            });
        }

        protected override async Task<System.Collections.Generic.Dictionary<string, Record>> GetRecords()
        {
            System.Console.WriteLine("_statusFilter: " +  _statusFilter);
            // With the filter set to Edit.Offen, only records whose "Status" text equals that
            // string pass the predicate. With "Alle", the first condition lets every record
            // through.
            return await Database.LoadRecords("InstandhaltungAuftrag",
                tmpRecord => _statusFilter == "Alle" || tmpRecord.GetTextValue("Status") == _statusFilter, "Id", Database.ASC, "Numeric");
        }

        protected override string GetDatabaseType()
        {
            return "InstandhaltungAuftrag";
        }

        protected override string GetItemName(InstandhaltungAuftraegeViewModel viewModel)
        {
            return viewModel.KurzBeschreibung;
        }
        
        protected override void SaveAll()
        {

        }
        
        private async Task ShowRecord(Record auftrag)
        {
            await Edit.ShowDialog(this, auftrag.Id);
        }

        protected override async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new order is saved before the dialog opens, so Edit.ShowDialog gets the Id of a
            // record that is already stored.
            var tmp = new Record("InstandhaltungAuftrag"); 
            await Database.SaveRecord(tmp);
            await ShowRecord(tmp);
        }
        
        private async void DataGrid_OpenRecordClick(object sender, MouseButtonEventArgs e)
        {
            var item = dataGrid.SelectedItem as InstandhaltungAuftraegeViewModel;
            // A double-click with no row selected does nothing.
            if (item == null)
            {
                return;
            }
            await ShowRecord(item.Record);
        }

        private async void FilterStatus(object sender, RoutedEventArgs e)
        {
            // While Initialized is false the radio event is ignored, so the filter and the list
            // stay as they are.
            if (Initialized)
            {
                _statusFilter = ((RadioButton)sender).Tag.ToString();
                await LoadData();
            }
        }
    }
}
