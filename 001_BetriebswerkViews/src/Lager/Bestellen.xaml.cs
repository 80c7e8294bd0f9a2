/*
 * Lists parts that need ordering and keeps their reserved quantities up to date. MengenUpdaten
 * sums each part's material amounts over all InstandhaltungAuftrag records and writes the total as
 * Vorgemerkt on the part's workshop Einlagerung, creating that Einlagerung when it is missing.
 * GetRecords picks parts with an Einlagerung whose Menge is below its Vorgemerkt. It builds one
 * row per part, summing Menge, Vorgemerkt and Bestellt across all of that part's Einlagerungen.
 * Double-clicking a row adds an ordered amount to the workshop Einlagerung and reloads the grid.
 */
using Shared;
using Shared.Database;
using Shared.Views;
using Shared.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Betriebswerk.Views.Lager
{
    public partial class Bestellen : DataGridWindowBase<BestellenViewModel, Bestellen>
    {
        public static void Show(Window owner)
        {
            new Bestellen(owner).Show();
        }

        private Bestellen(Window owner) : base(owner)
        {
            InitializeComponent();

            DataRows = [];

            // MengenUpdaten is async void, so the constructor starts it and returns without
            // waiting for it to finish.
            MengenUpdaten();
            
        }

        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Beschreibung", Binding = new Binding("Beschreibung"), Width = 335 });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Bestand", Binding = new Binding("Menge"), Width = 60, ElementStyle = GetElementStyleRight() });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Vorgemerkt", Binding = new Binding("Vorgemerkt"), Width = 80, ElementStyle = GetElementStyleRight() });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Bestellt", Binding = new Binding("Bestellt"), Width = 50, ElementStyle = GetElementStyleRight() });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = "Bedarf", Binding = new Binding("Bedarf"), Width = 50, ElementStyle = GetElementStyleRight() });
            dataGrid.Items.SortDescriptions.Add(new(propertyName: "Beschreibung", direction: ListSortDirection.Ascending));
        }

        protected override async Task<Dictionary<string, Record>> GetRecords()
        {
            List<string> gegegnstandids = [];
            var einlagerungen = await Shared.Database.Database.LoadRecords("Einlagerung");
            foreach (var tmp in einlagerungen.Values)
            {
                // Each Einlagerung is compared on its own, not against the part's total, so one
                // Einlagerung with Menge 1 and Vorgemerkt 3 is enough to list the part. A part
                // with two such Einlagerungen is added twice, and its row is built twice under the
                // same key.
                if (tmp.GetNumberValue("Menge", 0) < tmp.GetNumberValue("Vorgemerkt", 0))
                {
                    gegegnstandids.Add(tmp.GetTextValue("Gegenstand", ""));
                }
            }

            Dictionary<string, Record> ret = [];
            foreach (var gegenstandid in gegegnstandids)
            {
                var gegenstand = await Shared.Database.Database.LoadRecord("Gegenstand", gegenstandid);
                // The row is a new, unsaved record holding only the description, the three sums
                // and the Einlagerung-* references copied from the part.
                Record recordTmp = new("Gegenstand");
                recordTmp.SetValue("Beschreibung", gegenstand.GetTextValue("Beschreibung", ""));
                foreach (var tmp in gegenstand.Values)
                {
                    if (tmp.Key.StartsWith("Einlagerung-"))
                    {
                        var einlagerung = await Shared.Database.Database.LoadRecord("Einlagerung", tmp.Value.ToString());
                        recordTmp.SetValue("Menge", recordTmp.GetNumberValue("Menge", 0) + einlagerung.GetNumberValue("Menge", 0));
                        recordTmp.SetValue("Vorgemerkt", recordTmp.GetNumberValue("Vorgemerkt", 0) + einlagerung.GetNumberValue("Vorgemerkt", 0));
                        recordTmp.SetValue("Bestellt", recordTmp.GetNumberValue("Bestellt", 0) + einlagerung.GetNumberValue("Bestellt", 0));
                        // Keeping each Einlagerung-* key with its id on the row lets
                        // DataGrid_MouseDoubleClick read the Einlagerung-Werkstatt id without
                        // reloading the part.
                        recordTmp.SetValue(tmp.Key, einlagerung.Id);
                    }
                }
                ret[gegenstandid] = recordTmp;
            }

            return ret;
        }

        protected override string GetDatabaseType()
        {
            return "Einlagerung";
        }

        protected override string GetItemName(BestellenViewModel viewModel)
        {
            return viewModel.Beschreibung;
        }

        protected override void SaveAll()
        {
           
        }

        private async void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem == null)
            {
                return;
            }
            var gegenstandViewModel = (BestellenViewModel)dataGrid.SelectedItem;
            
            // The prompt's result is nullable, so a null or non-positive result fails the check
            // below and nothing is saved.
            var menge = Shared.Form.Prompts.Number.ShowDialog(this, "Bestellte Menge erfassen", "Wieviele Einheiten wurden bestellt?", 0);
            if (menge > 0)
            {
                var einlagerung = await Shared.Database.Database.LoadRecord("Einlagerung", gegenstandViewModel.Record.GetTextValue("Einlagerung-Werkstatt", ""));
                // The amount is added only to the Bestellt of the workshop Einlagerung, so 4
                // already ordered plus 3 gives 7. The reload then rebuilds the sums.
                einlagerung.SetValue("Bestellt", einlagerung.GetNumberValue("Bestellt", 0) + (int)menge.Value);
                await Shared.Database.Database.SaveRecord(einlagerung);
                await LoadData();
            }
        }

        private async void MengenUpdaten()
        {
            Dictionary<string, Record> material = [];
            // Parts under both parents, Instandhaltung and Ersatzteil, are merged into one map
            // keyed by id.
            foreach (var tmp in (await Shared.Database.Database.LoadRecordsForParent("Gegenstand", "Instandhaltung")).Values)
            {
                material[tmp.Id] = tmp;
            }
            foreach (var tmp in (await Shared.Database.Database.LoadRecordsForParent("Gegenstand", "Ersatzteil")).Values)
            {
                material[tmp.Id] = tmp;
            }

            // Parts with a workshop Einlagerung start at 0, so Vorgemerkt is reset for parts that
            // no longer appear on any order. Other parts get an entry only with a positive quantity.
            Dictionary<string, int> mengen = [];
            foreach (var materialid in material.Keys)
            {
                if (material[materialid].GetTextValue("Einlagerung-Werkstatt", "") != "")
                {
                    mengen[materialid] = 0;
                }
            }
            foreach (var auftrag in (await Shared.Database.Database.LoadRecords("InstandhaltungAuftrag")).Values)
            {
                foreach (var materialid in material.Keys)
                {
                    // Each order stores its material as fields named material_ plus the part id,
                    // and only positive amounts count. Two orders needing 2 and 3 give a reserved
                    // total of 5.
                    if (auftrag.GetNumberValue("material_" + materialid, 0) > 0)
                    {
                        if (!mengen.ContainsKey(materialid))
                        {
                            mengen[materialid] = 0;
                        }
                        mengen[materialid] += auftrag.GetNumberValue("material_" + materialid, 0);
                    }
                }
            }

            foreach (var materialid in mengen.Keys)
            {
                Record einlagerung;
                if (material[materialid].GetTextValue("Einlagerung-Werkstatt", "") == "")
                {
                    // A part with no workshop Einlagerung gets a new one linked to the part and to
                    // the Werkstatt shelf. The new Einlagerung is saved and then recorded on the
                    // part, so later runs and the double-click handler find it under
                    // Einlagerung-Werkstatt.
                    einlagerung = new("Einlagerung");
                    einlagerung.SetValue("Gegenstand", new LazyRecord("Gegenstand", materialid));
                    einlagerung.SetValue("Lagerort", new LazyRecord("Regal", "Werkstatt"));
                    await Shared.Database.Database.SaveRecord(einlagerung);
                    material[materialid].SetValue("Einlagerung-Werkstatt", einlagerung);
                    await Shared.Database.Database.SaveRecord(material[materialid]);
                } else
                {
                    einlagerung = await Shared.Database.Database.LoadRecord("Einlagerung", material[materialid].GetTextValue("Einlagerung-Werkstatt", ""));
                }

                // Vorgemerkt is overwritten with the current total rather than added to, so
                // repeated runs do not pile up.
                einlagerung.SetValue("Vorgemerkt", mengen[materialid]);
                await Shared.Database.Database.SaveRecord(einlagerung);
            }
        }
    }
}
