/*
 * Edits one Zugverband record on two tabs: Name and Anmerkung text fields, and a grid of the Loks
 * referenced by its Fahrzeug_ fields. ShowDialog stores the window in the static _instance before
 * showing it, so VerbandAddFahrzeug can call LoadFahrzeuge after adding a vehicle. Saving writes
 * the record and reloads the open Verbaende list.
 */
using Shared;
using Shared.Database;
using Shared.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Betriebswerk.Views.Loks.Data;


public partial class VerbandEdit : EditWindow
{
    public static VerbandEdit? _instance;

    private VerbandEdit(Window owner) : base(owner)
    {
        InitializeComponent();
    }

    public static void ShowDialog(Window owner, Record verband)
    {
        _instance = new VerbandEdit(owner);
        _instance.Init(verband);
        _instance.ShowDialog();
    }

    private void Init(Record verband)
    {
        record = verband;
        // A record without a Tab value gets 0.
        if (record.GetTextValue("Tab") == "") record.SetValue("Tab", 0);
        Title = "Verband '" + record.GetTextValue("Name") + "'";
        InitBaseTab();
        InitFahrzeugeTab();
    }

    private void InitBaseTab()
    {
        Shared.Form.Helper.GetInstance().AddTextField(generalPanel, "Name", "Name");
        Shared.Form.Helper.GetInstance().AddTextField(generalPanel, "Anmerkung", "Anmerkung", true, 100);
    }

    private void InitFahrzeugeTab()
    {
        dataGrid.Columns.Add(new DataGridTextColumn
        { Header = "Adresse", Binding = new Binding("Id"), Width = new DataGridLength(80) });
        dataGrid.Columns.Add(new DataGridTextColumn
            { Header = "Name", Binding = new Binding("Name"), Width = new DataGridLength(200) });
        LoadFahrzeuge();
    }

    public async void LoadFahrzeuge()
    {
        // Rebuilds the grid from scratch. Each field whose key starts with "Fahrzeug_" is read as
        // a Lok Id and loaded, so there is one database call per vehicle.
        dataGrid.Items.Clear();
        foreach (var cell in record.Values)
            if (cell.Key.StartsWith("Fahrzeug_"))
            {
                var fahrzeug = await Shared.Database.Database.LoadRecord("Lok", cell.Value.ToString()!);
                dataGrid.Items.Add(new VerbaendFahrzeugViewModel(fahrzeug));
            }
    }

    protected override async Task Save()
    {
        await Shared.Database.Database.SaveRecord(record);
        await Verbaende.Instance?.LoadData()!;
    }

    private void Speichern_Click(object sender, RoutedEventArgs e)
    {
        Save();
    }

    private void SpeichernSchliessen_Click(object sender, RoutedEventArgs e)
    {
        Save();
        Close();
    }

    private void FahrzeugAdd_Click(object sender, RoutedEventArgs e)
    {
        VerbandAddFahrzeug.ShowDialog(this, record);
    }

    private async void FahrzeugDelete_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = dataGrid.SelectedItem as VerbaendFahrzeugViewModel;
        if (viewModel != null)
        {
            // Removing a vehicle saves right away, unlike Name and Anmerkung, which are stored
            // only by Save.
            record.RemoveValue("Fahrzeug_" + viewModel.Id);
            await Shared.Database.Database.SaveRecord(record);
            LoadFahrzeuge();
        }
    }
}
