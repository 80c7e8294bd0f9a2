using Shared.Database;
using Shared.Form;
using Shared.Print;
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
            string suchwort = InputSuche.Text.ToLower();
            // In-house barcodes are those starting with "2"; the search is a case-insensitive
            // substring match, and an empty search lists all of them.
            return await Database.LoadRecords("Gegenstand", record => record.GetTextValue("EAN", "").StartsWith("2") && record.GetTextValue("Beschreibung", "").ToLower().IndexOf(suchwort) >= 0);
        }
        protected override async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The base adds and selects the new row; the record is saved first so that it gets the
            // Id the barcode is built from.
            base.BtnAdd_Click(sender, e);
            EigeneEANViewModel tmp = (EigeneEANViewModel)dataGrid.SelectedItem;
            await Database.SaveRecord(tmp.Record);
            // int.Parse needs a numeric record Id; the barcode is then stored and saved a second
            // time.
            tmp.EAN = GenerateEan13(int.Parse(tmp.Record.Id));
            tmp.Record.SetValue("EAN", tmp.EAN);
            await Database.SaveRecord(tmp.Record);
        }

        protected override void InitializeColumns()
        {
            // The Id column appears only in developer mode.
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
        /// Every key reloads the list; Escape clears the search first.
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
                // The prompt result goes through ToString and int.Parse, so it must format as a
                // plain integer.
                int count = int.Parse(Prompts.Number.ShowDialog(this, "Anzahl", "Wieviele Etiketten?", 1).ToString());
                PrintService.Print(eigeneEANViewModel.Record.GetTextValue("EAN", ""), "EANEtikett.lbx", new Dictionary<string, string>
                {
                    ["Barcode"] = eigeneEANViewModel.Record.GetTextValue("EAN", "")
                }, count);
            }
        }
        /// <summary>
        /// Builds a 13-digit code: "2", the value padded to 11 digits, then the check digit.
        /// Example: 688 → "200000006880" + "9". Values with more than 11 digits would give a
        /// longer, invalid code.
        /// </summary>
        private string GenerateEan13(int value)
        {
            string sixtyBit = value.ToString();
            // 1. Base 12 digits → 2 + 11 digits (filled up with zeros+) = 12 digits (last digit is checksum)
            string ean12 = "2" + sixtyBit.PadLeft(11, '0');

            // 2. Checksum
            int checksum = CalculateEan13Checksum(ean12);

            return ean12 + checksum.ToString();
        }
        /// <summary>
        /// Weights digits 1,3,1,3… from the left and returns the digit that lifts the sum to a
        /// multiple of 10. For "200000006880": 2+0+0+0+0+0+0+18+8+24+8+0 = 60? No: sum 41, result
        /// 9.
        /// </summary>
        private int CalculateEan13Checksum(string ean12)
        {
            int sum = 0;
            for (int i = 0; i < 12; i++)
            {
                int digit = int.Parse(ean12[i].ToString());
                sum += (i % 2 == 0) ? digit : digit * 3; // even → ×1, odd → ×3
            }
            return (10 - (sum % 10)) % 10; // modulo 10
        }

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
