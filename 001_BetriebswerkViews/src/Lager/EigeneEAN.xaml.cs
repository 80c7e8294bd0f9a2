/*
 * A window for in-house EAN codes. It lists Gegenstand records whose EAN starts with "2", narrowed
 * by a search box that reloads from the database on every key release, while Escape or the reset
 * button clears the search. Adding a row saves a new record first, then derives an EAN-13 from its
 * numeric Id and saves again. The label button prints a chosen number of barcode labels for the
 * selected row.
 */
using Shared.Database;
using Shared.Form;
using Shared.Settings;
using Shared.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Betriebswerk.Views.Lager
{
    /// <summary>
    /// Interaktionslogik für EigeneEAN.xaml
    /// </summary>
    public partial class EigeneEAN : DataGridWindowBase<EigeneEANViewModel, EigeneEAN>
    {
        private EigeneEAN(Window owner) : base(owner)
        {
            InitializeComponent();
        }
        public static void Show(Window owner)
        {
            new EigeneEAN(owner).Show();
        }
        protected override async Task<Dictionary<string, Record>> GetRecords()
        {
            // Both sides are lowercased for a case-insensitive substring match. An empty search
            // matches every description, because IndexOf("") is 0, so only the EAN prefix filters.
            string suchwort = InputSuche.Text.ToLower();
            // Records with no EAN count as empty and are excluded.
            return await Database.LoadRecords("Gegenstand", record => record.GetTextValue("EAN", "").StartsWith("2") && record.GetTextValue("Beschreibung", "").ToLower().IndexOf(suchwort) >= 0);
        }
        /// <summary>
        /// Relies on the base handler leaving the new row selected. The first save is what gives
        /// the record the Id that int.Parse and GenerateEan13 need, and the second save stores the
        /// resulting EAN.
        /// </summary>
        protected override async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            base.BtnAdd_Click(sender, e);
            EigeneEANViewModel tmp = (EigeneEANViewModel)dataGrid.SelectedItem;
            await Database.SaveRecord(tmp.Record);
            tmp.EAN = Helper.GenerateEan13(int.Parse(tmp.Record.Id));
            tmp.Record.SetValue("EAN", tmp.EAN);
            await Database.SaveRecord(tmp.Record);
        }

        protected override void InitializeColumns()
        {
            // The Id column is added only when the developer setting is on.
            if (SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev, false))
            {
                dataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = "Id",
                    Binding = new System.Windows.Data.Binding("Id"),
                    Width = new DataGridLength(100),
                    IsReadOnly = true
                });
            }
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "EAN",
                Binding = new System.Windows.Data.Binding("EAN"),
                Width = new DataGridLength(100),
                IsReadOnly = true
            });
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Beschreibung",
                Binding = new System.Windows.Data.Binding("Beschreibung"),
                Width = new DataGridLength(470)
            });
        }

        /// <summary>
        /// No batch save is needed; Add saves its own record.
        /// </summary>
        protected override void SaveAll()
        {
        }

        protected override string GetDatabaseType()
        {
            return "Gegenstand";
        }

        protected override string GetItemName(EigeneEANViewModel viewModel)
        {
            return viewModel.Beschreibung;
        }

        /// <summary>
        /// Clears the search, refocuses the box and reloads, which shows every record with a "2"
        /// EAN.
        /// </summary>
        private async Task Reset()
        {
            InputSuche.Text = "";
            InputSuche.Focus();
            await LoadData();
        }
        private async void BtnResetSuche_Click(object sender, RoutedEventArgs e)
        {
            await Reset();
        }

        /// <summary>
        /// Each key release triggers a full database query with the current text.
        /// </summary>
        private async void KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                await Reset();
            }
            else
            {
                await LoadData();
            }
        }
        private void BtnEtikettenDrucken_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedItem is EigeneEANViewModel)
            {
                EigeneEANViewModel eigeneEANViewModel = (EigeneEANViewModel)dataGrid.SelectedItem;
                // The prompt suggests 1, and its result is turned into an int through ToString and
                // int.Parse.
                int count = int.Parse(Shared.Form.Prompts.Number.ShowDialog(this, "Anzahl", "Wieviele Etiketten?", 1).ToString());
                // The EAN fills the Barcode field of the EANEtikett.lbx template, and count copies
                // are requested.
                PrintService.Print(eigeneEANViewModel.Record.GetTextValue("EAN", ""), "EANEtikett.lbx", new Dictionary<string, string>
                {
                    ["Barcode"] = eigeneEANViewModel.Record.GetTextValue("EAN", "")
                }, count);
            }
        }
        /// <summary>
        /// Puts the second column of the selected row into edit mode; the count check guards the
        /// index.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid.SelectedItem is not null && dataGrid.Columns.Count > 1)
            {
                dataGrid.CurrentCell = new DataGridCellInfo(dataGrid.SelectedItem, dataGrid.Columns[1]);
                dataGrid.BeginEdit();
            }
        }
    }
}
