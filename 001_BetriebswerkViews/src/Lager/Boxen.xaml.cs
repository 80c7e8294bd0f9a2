/*
 * Manages numbered storage boxes in a grid sorted by Nummer, with an optional status filter chosen
 * by radio buttons. A new box gets the number after the last row and is saved with that number as
 * both its id and its Nummer. Its labels are printed as a QR code of the number. LoadData reloads
 * through the base class and then drops rows whose Status does not match the filter, so every
 * reload follows the current filter, including the one after a new box.
 */
using Shared;
using Shared.Database;
using Shared.Form;
using Shared.Form.Prompts;
using Shared.Views;
using Shared.Views;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Betriebswerk.Views.Lager
{
    public partial class Boxen : DataGridWindowBase<BoxenViewModel, Boxen>
    {
        public static Boxen Instance;

        /// <summary>
        /// -1 means no filter, and any non-negative value keeps only rows whose Status equals it.
        /// </summary>
        private int _filter = -1;
#pragma warning disable S2223 // Non-constant static fields should not be visible
        /// <summary>
        /// This method keeps at most one window in Instance, closing any existing one before
        /// creating and storing the new window.
        /// </summary>
        public static Boxen GetInstance(Window owner)
        {
            if (Instance != null)
            {
                Instance.Close();
            }
            Instance = new Boxen(owner);
            return Instance;
        }
#pragma warning restore S2223 // Non-constant static fields should not be visible

        private Boxen(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Nummer", Binding = new Binding("Nummer"), Width = 50 });
            dataGrid.Items.SortDescriptions.Add(new(propertyName: "Nummer", direction: ListSortDirection.Ascending));
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Inhaltstyp", Binding = new Binding("Inhaltstyp"), Width = 200 });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Beschreibung", Binding = new Binding("Beschreibung"), Width = 280 });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Status", Binding = new Binding("Status"), Width = 50 });
        }

        protected override string GetDatabaseType()
        {
            return "Box";
        }

        protected override string GetItemName(BoxenViewModel viewModel)
        {
            return viewModel.Inhaltstyp;
        }

        private void BtnErfassen_Click(object sender, RoutedEventArgs e)
        {
            Erfassen.ShowDialog(this, "");
        }

        /// <summary>
        /// The new number is one more than the Nummer of the last grid row, which is the highest
        /// number only while the grid is sorted ascending by Nummer and shows every box. With a
        /// status filter active, the last visible row may not be the highest, so a number can
        /// repeat and the new box, saved under its number as id, replaces the box of that number.
        /// With an empty grid the first box gets number 1.
        /// </summary>
        private async void BtnNeueBox_Click(object sender, RoutedEventArgs e)
        {
            int number = 0;
            if (dataGrid.Items.Count > 0)
            {
                number = ((BoxenViewModel)dataGrid.Items[dataGrid.Items.Count - 1]).Nummer;
            }

            var tmp = new Record("Box", (number + 1).ToString());
            tmp.SetValue("Nummer", number + 1);
            await Shared.Database.Database.SaveRecord(tmp);
            await LoadData();
            
            var result = MessageBox.Show(this, "Box angelegt, Etiketten drucken?", "Abfrage", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                PrintBoxLabels(tmp);
            }
        }

        private void PrintBoxLabels(Record box)
        {
           // The box's Nummer, read as text, becomes the QR code content under the Box label type.
           PrintService.PrintQrCode("Box", box.GetTextValue("Nummer", ""));
        }

        private void DataGrid_OpenRecordClick(object sender, MouseButtonEventArgs e)
        {
            var selected = dataGrid.SelectedItem as BoxenViewModel;
            // The selected box number is passed to Erfassen as text, while the Erfassen button
            // passes empty text instead.
            if (selected != null) Erfassen.ShowDialog(this, selected.Nummer.ToString());
        }

        private void BtnEtikettenDrucken_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedItem != null)
            {
                var selected = (BoxenViewModel)dataGrid.SelectedItem;
                PrintBoxLabels(selected.GetRecord());
            }
            else
            {
                MessageBox.Show(this, "Ein Darenstaz muss gewählt werden");
            }
        }

        public override async Task LoadData()
        {
            await base.LoadData();

            if (_filter >= 0)
            {
                // Rows are removed from the end backward, so RemoveAt does not shift rows that are
                // still to be checked.
                for (int i = DataRows.Count - 1; i >= 0; i--)
                {
                    if (DataRows[i].Status != _filter)
                    {
                        DataRows.RemoveAt(i);
                    }
                }
            }
        }

        private async void StatusFilter(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag carries the status number. A missing or non-numeric tag
            // leaves the filter and data unchanged, and a negative tag such as -1 shows all boxes
            // again.
            if (sender is RadioButton radioButton && radioButton.Tag != null && int.TryParse(radioButton.Tag.ToString(), out var newFilter))
            {
                _filter = newFilter;
                await LoadData();
            }
        }
    }
}
