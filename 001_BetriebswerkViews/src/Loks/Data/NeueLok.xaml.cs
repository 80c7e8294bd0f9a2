/*
 * Collects a group and a name and saves a new Lok record whose Id is a free address taken from
 * that group. ShowDialog awaits Init before showing the modal, so the group list is filled and any
 * preselected group is set first. After the user confirms the address, the Lok is saved. The user
 * may then print a QR label and may create an "Inbetriebsetzung" maintenance order, which opens in
 * the Instandhaltung editor. Finally any open Loks list is refreshed and only the name is cleared,
 * so several Loks can be entered for the same group.
 */
using Betriebswerk.Views.Instandhaltung;
using Betriebswerk.Views.Lager;
using Shared;
using Shared.Database;
using System.Windows;
using System.Windows.Controls;


namespace Betriebswerk.Views.Loks.Data;


/// <summary>
///     The NeueLok class represents a window for adding a new locomotive (Lok) to the application.
///     With this window, a new Lok can be registered with details such as type, address, and group.
///     Neue Lok hinzufügen. Ermöglicht das Hinzufügen einer neuen Lok.
///     Mit diesem Fenster kann eine neue Lok registriert werden, wobei verschiedene Details wie Typ, Adresse und Gruppe
///     angegeben werden können.
/// </summary>
public partial class NeueLok : FormWindow
{
    /// <summary>
    /// Group Id handed in by the caller (the Loks window passes its current group); Init uses it
    /// only to preselect the matching entry.
    /// </summary>
    private string? _preselectedGruppe;

    private NeueLok(Window owner) : base(owner)
    {
        InitializeComponent();
    }

    public static async void ShowDialog(Window owner, string? gruppe = null)
    {
        var instance = new NeueLok(owner);
        await instance.Init(gruppe);
        instance.ShowDialog();
    }

    private async Task Init(string? gruppe = null)
    {
        _preselectedGruppe = gruppe;
        // Loads all groups sorted numerically ascending by their Start field; each one becomes a
        // ComboBoxItem whose Tag holds the group Id.
        var gruppeRecords = await Shared.Database.Database.LoadRecords("Gruppe", null, "Start", Shared.Database.Database.ASC,
            Shared.Database.Database.Numeric);
        foreach (var gruppeRecord in gruppeRecords.Values)
        {
            Gruppe.Items.Add(new ComboBoxItem
                { Content = gruppeRecord.GetTextValue("Name"), Tag = gruppeRecord.Id });
            // The item just added is the last one, so Items[Count - 1] selects the group whose Id
            // matches the preselected one.
            if (_preselectedGruppe == gruppeRecord.Id) Gruppe.SelectedItem = Gruppe.Items[Gruppe.Items.Count - 1];
        }

        // With a group already chosen, the cursor goes straight to Name.
        if (_preselectedGruppe != null) Name.Focus();
    }

    /// <summary>
    /// resetGruppe true clears both inputs; false, used after a save, keeps the group and refocuses
    /// Name for the next entry.
    /// </summary>
    private void Reset(bool resetGruppe = true)
    {
        if (resetGruppe) Gruppe.SelectedItem = null;
        Name.Text = "";
        if (!resetGruppe) Name.Focus();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        Reset();
    }

    private async Task Continue()
    {
        // Without a group nothing happens; an empty name only moves focus to Name.
        if (Gruppe.SelectedItem == null) return;

        if (Name.Text == "")
        {
            Name.Focus();
            return;
        }

        var gruppe = await Shared.Database.Database.LoadRecord("Gruppe",
            ((ComboBoxItem)Gruppe.SelectedItem).Tag.ToString()!, true);
        // The free address depends on the chosen group and becomes the new Lok's Id; answering No
        // at the next prompt stops before anything is stored.
        var adresse = await Helper.GetFreieAdresse(gruppe);

        if (MessageBox.Show(this, "Lok mit Adresse " + adresse + " speichern?", "Bestätigung", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.No) return;

        var lok = new Record("Lok", adresse.ToString());
        // The group is stored on the Lok as a record reference, not as a name.
        lok.SetValue("Gruppe", gruppe);
        lok.SetValue("Name", Name.Text);
        await Shared.Database.Database.SaveRecord(lok);

        // The label and order prompts come after the save, so declining either one still leaves
        // the new Lok stored.
        if (MessageBox.Show(this, $"Etikett für Lok {adresse} drucken?", "Bestätigung", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            PrintService.PrintQrCode("Lok", adresse, 1);

        if (MessageBox.Show(this, "Soll für das Fahrzeug ein Arbeitsauftrag erstellt werden?", "Frage",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            var auftrag = new Record("InstandhaltungAuftrag");
            auftrag.SetValue("Lok", lok);
            auftrag.SetValue("KurzBeschreibung", "Inbetriebsetzung");
            // The order is saved before the editor opens so that its Id can be passed to
            // Instandhaltung.Edit.
            await Shared.Database.Database.SaveRecord(auftrag);
            Instandhaltung.Edit.ShowDialog(this, auftrag.Id);
        }


        // Instance is null when no Loks window is open, and then nothing is refreshed.
        Data.Loks.Instance?.LoadData();
        Reset(false);
    }

    private async void Continue_Click(object sender, RoutedEventArgs e)
    {
        await Continue();
    }
}
