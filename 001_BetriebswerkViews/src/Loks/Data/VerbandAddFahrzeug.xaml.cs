/*
 * Lets the user pick one Lok, from all Lok records sorted numerically by Id, and adds it to the
 * given Zugverband as a field named "Fahrzeug_" plus the Lok's Id. Each addition saves the Verband
 * at once, reloads the vehicle grid of the open VerbandEdit, and clears the selection for the next
 * pick.
 */
using Shared;
using Shared.Database;
using System.Windows;
using System.Windows.Controls;


namespace Betriebswerk.Views.Loks.Data;


/// <summary>
///     Fahrzeug zu Verband hinzufügen
/// </summary>
public partial class VerbandAddFahrzeug : FormWindow
{
    private VerbandAddFahrzeug(Window owner) : base(owner)
    {
        InitializeComponent();
    }

    public static async void ShowDialog(Window owner, Record verband)
    {
        var instance = new VerbandAddFahrzeug(owner);
        await instance.Init(verband);
        instance.ShowDialog();
    }

    private async Task Init(Record verband)
    {
        // The Verband passed in is the very object VerbandEdit holds, so added fields show up
        // there without reloading.
        record = verband;
        var records = await Shared.Database.Database.LoadRecords("Lok", null, "Id", Shared.Database.Database.ASC,
            "Numeric");
        foreach (var lok in records.Values) Fahrzeug.Items.Add(new ComboBoxItem
        {
            Content = lok.Id + " - " + lok.GetTextValue("Name"),
            Tag = lok.Id
        });
    }

    private void Reset()
    {
        Fahrzeug.SelectedItem = null;
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        Reset();
    }

    private async void Continue()
    {
        if (Fahrzeug.SelectedItem == null) return;

        var fahrzeugAdresse = ((ComboBoxItem)Fahrzeug.SelectedItem).Tag.ToString()!;
        // For example, Lok 42 is stored under "Fahrzeug_42", so the same Lok always maps to the
        // same field name.
        record.SetValue("Fahrzeug_" + fahrzeugAdresse, new LazyRecord("Lok", fahrzeugAdresse, ""));

        await Shared.Database.Database.SaveRecord(record);
        // VerbandEdit sets _instance before it opens this dialog, so that is the grid reloaded
        // here.
        VerbandEdit._instance.LoadFahrzeuge();

        Reset();
    }

    private void Continue_Click(object sender, RoutedEventArgs e)
    {
        Continue();
    }
}
