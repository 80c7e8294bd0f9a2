/*
 * Opens a modal editor for one Baureihe record. ShowDialog builds the window, awaits Init to load
 * or create the record and add its form fields, and only then shows the dialog. Both save buttons
 * write the record through Save, which also reloads an open Baureihe list so that it shows the
 * change.
 */
using Shared;
using Shared.Database;
using Shared.TrainControl.RollingStock;
using System.Windows;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// Edits one class ("Baureihe"): name, manufacturer/model and the class data a vehicle reads
    /// (top speed, length over buffers). An empty id starts a new record.
    /// </summary>
    public partial class BaureiheEdit : EditWindow
    {
        private BaureiheEdit(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static async void ShowDialog(Window owner, string id)
        {
            var instance = new BaureiheEdit(owner);
            await instance.Init(id);
            instance.ShowDialog();
        }

        private async Task Init(string id)
        {
            // An empty id creates an unsaved Baureihe record, and any other id loads the stored
            // one; for a new record the title therefore reads "Baureihe ''".
            record = id == "" ? new Record("Baureihe") : await Database.LoadRecord("Baureihe", id);
            Title = "Baureihe '" + record.GetTextValue("Name", "") + "'";
            Shared.Form.Helper.GetInstance().AddTextField(generalPanel, "Name", "Name");
            Shared.Form.Helper.GetInstance().AddDropdownFieldFromDatabase(generalPanel, "Hersteller (Modell)", "HerstellerModell",
                await Database.LoadRecords("HerstellerModell", null, "Name", Database.ASC, Database.Text), "Name");
            Shared.Form.Helper.GetInstance().AddNumberField(generalPanel, "Höchstgeschwindigkeit (km/h)", Locomotive.Hoechstgeschwindigkeit);
            Shared.Form.Helper.GetInstance().AddNumberField(generalPanel, "Länge über Puffer (mm)", Locomotive.LOA);
        }

        protected override async Task Save()
        {
            await Database.SaveRecord(record);
            // The list is reloaded only when a Baureihe list window currently exists.
            if (Baureihe.Instance != null) await Baureihe.Instance.LoadData();
        }

        private async void Speichern_Click(object sender, RoutedEventArgs e)
        {
            await Save();
        }

        private async void SpeichernSchliessen_Click(object sender, RoutedEventArgs e)
        {
            // Close waits for the save, so the window stays open until the record is written.
            await Save();
            Close();
        }
    }
}
