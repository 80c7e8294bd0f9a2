/*
 * Modal picker for attaching items ("Gegenstand" records) to one maintenance order held in
 * Auftrag. Records are merged from the groups chosen by _filterGruppe, sorted by description and
 * narrowed by the search box. Double-clicking an item adds a "material_<Id>" field to the order,
 * saves it and refreshes the Edit window's material list. The caller must use ShowDialog so that
 * Auftrag and Owner are set before the user can pick anything.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Shared.Database;
using Shared.Form.Prompts;
using Shared.Views;

namespace Betriebswerk.Views.Instandhaltung

{
    public partial class MaterialHinzufuegen : DataGridWindowBase<MaterialHinzufuegenViewModel, Betriebswerk.Views.Instandhaltung.MaterialHinzufuegen>
    {
        private Record Auftrag;
        /// <summary>
        /// Starts empty, which matches neither branch in GetRecords, so the list has no rows until
        /// a group radio button sets "Alles", "Material" or "Ersatzteil".
        /// </summary>
        private string _filterGruppe = "";

        /// <summary>
        /// Passes no owner to the base class. ShowDialog sets Owner afterwards.
        /// </summary>
        private MaterialHinzufuegen() : base(null)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;      
        }

        public static void ShowDialog(Edit owner, Record auftrag)
        {
            var wnd = new MaterialHinzufuegen();
            wnd.Auftrag = auftrag;
            wnd.Owner = owner;
            wnd.ShowDialog();
        }
        
        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Beschreibung",
                Binding = new System.Windows.Data.Binding("Beschreibung"),
                Width = new DataGridLength(400)
            });
        }

        protected override string GetDatabaseType()
        {
            return "Gegenstand";
        }

        protected override async Task<Dictionary<string, Record>> GetRecords()
        {
            Dictionary<string, Record> ret = new Dictionary<string, Record>();

            if (_filterGruppe == "Alles" || _filterGruppe == "Material")
            {
                // "Material" means records whose parent is "Instandhaltung", and "Ersatzteil"
                // means records whose parent is "Ersatzteil". When both load under "Alles", a key
                // present in both keeps the value from the second load.
                foreach (var item in await Database.LoadRecordsForParent("Gegenstand", "Instandhaltung"))
                {
                    ret[item.Key] = item.Value;
                }
            }

            if (_filterGruppe == "Alles" || _filterGruppe == "Ersatzteil")
            {
                foreach (var item in await Database.LoadRecordsForParent("Gegenstand", "Ersatzteil"))
                {
                    ret[item.Key] = item.Value;
                }
            }
            
            ret = Database.ReturnSorted(ret, "Beschreibung", Database.ASC, Database.Text);

            // The search is case-insensitive. For example, "rohr" keeps "Bremsrohr" because both
            // sides are lowered first. An empty search box keeps every row, since every string
            // contains "".
            foreach (var item in ret.Keys)
            {
                if (!ret[item].GetTextValue("Beschreibung").ToLower().Contains(InputSuche.Text.ToLower()))
                {
                    ret.Remove(item);
                }
            }

            return ret;
        }

        protected override string GetItemName(MaterialHinzufuegenViewModel viewModel)
        {
            return viewModel.Beschreibung;
        }
        

        private void OnLoadedLocal(object sender, System.EventArgs e)
        {
            InputSuche.Focus();
        }
        
        /// <summary>
        /// Any key other than Escape reloads at once, so the list is filtered again on each
        /// keystroke. Escape clears the search instead.
        /// </summary>
        private async void KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                await Reset();
            } 
            else
            {
                await LoadData();
            }
        }

        private async Task Reset()
        {
            InputSuche.Text = "";
            InputSuche.Focus();
            await LoadData();
        }

        private void BtnResetSuche_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }
        
        private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem == null)
            {
                return;
            }

            var item = dataGrid.SelectedItem as MaterialHinzufuegenViewModel;

            // -1 is the default for a missing field, so an item already on the order is left
            // alone. Double-clicking it twice adds it only once.
            if (Auftrag.GetNumberValue("material_" + item.Id, -1) == -1)
            {
                // The new field starts at 0. After saving, Edit.Instance must be the open Edit
                // window for InitMaterial to refresh it.
                Auftrag.SetValue("material_" + item.Id, 0);
                await Database.SaveRecord(Auftrag);
                Edit.Instance.InitMaterial();
                this.Reset();
            }
        }

        private async void BtnAddErsatzteil_Click(object sender, RoutedEventArgs e)
        {
            // The prompt is owned by the Edit window, not by this picker. An empty answer creates
            // nothing.
            string neuerItem = Text.ShowDialog(Owner, "Neues Ersatzteil", "Bitte Bezeichnung eingeben");
            if (neuerItem != "")
            {
                var rec = new Record("Gegenstand");
                // The parent "Ersatzteil" puts the new record into the spare-part group of
                // GetRecords.
                rec.ParentId = "Ersatzteil";
                rec.SetValue("Beschreibung", neuerItem);
                await Database.SaveRecord(rec);
                // Putting the name into the search box and selecting the "Ersatzteile" option lets
                // the list show the new part.
                InputSuche.Text = neuerItem;
                (FindName("Ersatzteile") as RadioButton).IsChecked = true;
            }
        }

        private async void FilterSet(object sender, RoutedEventArgs e)
        {
            _filterGruppe = ((RadioButton)sender).Tag.ToString();
            await LoadData();
        }
    }
}
