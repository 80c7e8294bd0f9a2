/*
 * A window that lists Gegenstand records whose Beschreibung still holds an "EAN:" placeholder,
 * such as those Einlagern creates for unknown codes. The lookup button walks these rows and asks
 * three product-name providers in turn. A hit replaces the placeholder, so the row drops out of
 * the list on the next reload. A miss leaves a per-provider timestamp so that provider is skipped
 * on later runs. Every row also gets a LastQuery time. The list reloads after each saved row and
 * after the whole batch.
 */
using Betriebswerk.Views.Lager.EANProvider;
using Shared.Database;
using Shared.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Betriebswerk.Views.Lager
{
    public partial class EANUnbekannt : DataGridWindowBase<EANUnbekanntViewModel, EANUnbekannt>
    {
        private EANUnbekannt(Window owner) : base(owner)
        {
            InitializeComponent();
            // Starts with an empty row collection until data is loaded.
            DataRows = [];
            // Reloading after a saved row re-applies the "EAN:" filter, so a row whose description
            // was edited away from the placeholder disappears.
            RowSaved += async (sender, viewModel) => await LoadData();
        }
        public static void Show(Window owner)
        {
            new EANUnbekannt(owner).Show();
        }

        #region BaseClass
        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Beschreibung",
                Binding = new System.Windows.Data.Binding("Beschreibung"),
                Width = new DataGridLength(400)
            });
            // LastQuery is set by the lookup button, not typed by the user.
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Zuletzte geprüft",
                Binding = new System.Windows.Data.Binding("LastQuery"),
                Width = new DataGridLength(120),
                IsReadOnly = true
            });
        }
        protected override async Task<Dictionary<string, Record>> GetRecords()
        {
            // The prefix test is case-sensitive, and a record without Beschreibung counts as empty
            // and is left out.
            return await Database.LoadRecords("Gegenstand", record => record.GetTextValue("Beschreibung", "").StartsWith("EAN:"));
        }
        protected override string GetDatabaseType()
        {
            return "Gegenstand";
        }

        protected override string GetItemName(EANUnbekanntViewModel viewModel)
        {
            return viewModel.Beschreibung;
        }

        /// <summary>
        /// Nothing is collected for a batch save here; rows are saved when their edit ends and
        /// during the lookup.
        /// </summary>
        protected override void SaveAll()
        {
        }
        #endregion

        private async void BtnEANUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled for the whole run so a second click cannot start an
            // overlapping batch; it is enabled again only after the final reload.
            btnEAN.IsEnabled = false;
            // Providers are asked in this order, and the first non-null name ends the search for
            // that row.
            var providers = new List<EANProviderInterface>
            {
                new Seyfried(),
                new ElriwaEANProvider(),
                new EANSearchProvider()
            };
            int queryed = 0, found = 0;
            foreach (EANUnbekanntViewModel viewModel in DataRows)
            {
                queryed++;
                foreach (var provider in providers)
                {
                    // For example, the key is "Queried-Seyfried". Any non-empty value means that
                    // provider already returned nothing for this row, so it is skipped.
                    string providerKey = "Queried-" + provider.GetType().Name;
                    if (viewModel.Record.GetTextValue(providerKey, "") != "")
                    {
                        continue;
                    }
                    // Substring(4) drops the "EAN:" prefix, so "EAN:4012345678901" queries
                    // 4012345678901; the GetRecords filter ensures the prefix is there.
                    string query = viewModel.Record.GetTextValue("Beschreibung", "").Substring(4);
                    statusText.Text = "Suchen nach " + query + " bei " + provider.GetType().Name;
                    // Waits 1.25 seconds before each request to space out calls to the external
                    // services.
                    await Task.Delay(1250);
                    string? result = await provider.GetProductName(query);
                    if (result == null)
                    {
                        // A miss is stamped and saved at once, so the skip marker persists even
                        // for rows where a later provider succeeds.
                        viewModel.Record.SetValue(providerKey, DateTime.Now);
                        await Database.SaveRecord(viewModel.Record);
                    }
                    else
                    {
                        // A hit keeps the code in EAN and overwrites the placeholder description.
                        viewModel.Record.SetValue("EAN", query);
                        viewModel.Record.SetValue("Beschreibung", result);
                        found++;
                        break;
                    }
                }
                // Every row gets LastQuery, including rows where all providers were skipped
                // because they had already been asked.
                viewModel.Record.SetValue("LastQuery", DateTime.Now);
                await Database.SaveRecord(viewModel.Record);
            }
            MessageBox.Show(this, $"Abfragte: {queryed} - Gefunden: {found}");
            await LoadData();
            btnEAN.IsEnabled = true;
        }

        /// <summary>
        /// Moves the current cell to the second column of the selected row and starts editing; the
        /// count check avoids indexing a missing column.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid.SelectedItem is not null && dataGrid.Columns.Count > 1)
            {
                dataGrid.CurrentCell = new DataGridCellInfo(dataGrid.SelectedItem, dataGrid.Columns[1]);
                dataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Saves the row's Record directly when a grid row edit ends.
        /// </summary>
        private async void dataGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.Row.Item is EANUnbekanntViewModel viewModel)
            {
                await Database.SaveRecord(viewModel.Record);
            }
        }
    }
}
